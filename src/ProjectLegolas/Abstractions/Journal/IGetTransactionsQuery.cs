/*
 * Optional lower and upper creation-time bounds for selecting transactions.
 */
namespace ProjectLegolas.Abstractions.Journal;

public interface IGetTransactionsQuery
{
    DateTimeOffset? CreatedAtGTE { get; set; }
    DateTimeOffset? CreatedAtLTE { get; set; }
}
