/*
 * Fields for listing accounts: optional creation-time bounds, an optional text query, and an
 * offset and a limit.
 */
namespace ProjectLegolas.Abstractions.Accounts;

public interface IGetAccountsQuery<TAccount> where TAccount : class, IAccount
{
    DateTimeOffset? CreatedAtGTE { get; set; }
    DateTimeOffset? CreatedAtLTE { get; set; }
    string? Query { get; set; }
    int Offset { get; set; }
    int Limit { get; set; }
}
