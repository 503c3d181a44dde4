/*
 * Settable journal entry model behind the read-only interface. Money is required, so every
 * initializer must set it; Serial, the timestamps and the ids default when omitted.
 */
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.Implementation.Monetary;

namespace ProjectLegolas.Implementation.Journal;

public class JournalEntry : IJournalEntry
{
    public Guid Id { get; set; }
    public Guid TransactionId { get; set; }
    public string? ExternalId { get; set; }
    public Guid AccountId { get; set; }
    public required Money Money { get; set; }
    public IJournalEntry.JournalEntryType Type { get; set; }
    public string? Note { get; set; }
    public long Serial { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
