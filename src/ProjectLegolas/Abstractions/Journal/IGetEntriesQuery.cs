/*
 * Optional lower and upper creation-time bounds for selecting journal entries.
 */
namespace ProjectLegolas.Abstractions.Journal;

public interface IGetEntriesQuery
{
    DateTimeOffset? CreatedAtGTE { get; set; }
    DateTimeOffset? CreatedAtLTE { get; set; }
}
