/*
 * Marker interface for a chart of accounts; it declares no members.
 */
namespace ProjectLegolas.Abstractions.Accounts;

public interface IChartOfAccounts
{
}
