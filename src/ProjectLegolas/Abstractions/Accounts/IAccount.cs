/*
 * Contract for an account: identity, owning business, optional parent, number, and credit and
 * debit totals keyed by currency, with Append taking a journal entry.
 */
using ProjectLegolas.Abstractions.Journal;

namespace ProjectLegolas.Abstractions.Accounts;

public interface IAccount
{
    Guid Id { get; set; }
    Guid BusinessId { get; set; }
    string Name { get; set; }
    string? ExternalId { get; set; }
    Guid? ParentId { get; set; }
    Dictionary<string, decimal> Credits { get; set; }
    Dictionary<string, decimal> Debits { get; set; }
    DateTimeOffset CreatedAt { get; set; }
    string Number { get; set; }
    string? Note { get; set; }

    void Append(IJournalEntry entry);
}
