/*
 * Settings for SerializedAccountNumberGenerator; Start defaults to 1000.
 */
namespace ProjectLegolas.XAdapter.Models;

public class SerializedAccountNumberGeneratorConfig
{
    public int Start { get; set; } = 1000;
}
