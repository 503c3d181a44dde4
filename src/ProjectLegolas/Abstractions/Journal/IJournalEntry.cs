/*
 * Read-only view of one journal entry: an amount of money posted to one account as a debit or a
 * credit. Entries are tied together by transaction id and carry a serial and two timestamps.
 */
using ProjectLegolas.Implementation.Monetary;

namespace ProjectLegolas.Abstractions.Journal;

public interface IJournalEntry
{
    Guid Id { get; }
    Guid TransactionId { get; }
    string? ExternalId { get; }
    Guid AccountId { get; }
    Money Money { get; }
    JournalEntryType Type { get; }
    string? Note { get; }
    long Serial { get; }
    DateTimeOffset Timestamp { get; }
    DateTimeOffset CreatedAt { get; }

    public enum JournalEntryType
    {
        Debit,
        Credit
    }
}
