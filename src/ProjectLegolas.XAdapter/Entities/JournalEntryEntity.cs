/*
 * Storage form of a single journal entry. It flattens the model's Money into separate Currency and
 * Amount columns, and ToModel rebuilds a Money value from them. FromModel and ToModel copy the
 * same set of fields, so an entry round-trips unchanged through the entity. ToModel always
 * produces the Implementation JournalEntry type, whatever concrete IJournalEntry was stored.
 */
using Morabaa.X.Common.Core.Entities;
using ProjectLegolas.Abstractions.Journal;

namespace ProjectLegolas.XAdapter.Entities;

public class JournalEntryEntity : GuidEntity
{
    public Guid TransactionId { get; set; }
    public string? ExternalId { get; set; }
    public Guid AccountId { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// Currency code used when an entity is created without one; FromModel always overwrites it.
    /// </summary>
    public string Currency { get; set; } = "IQD";
    /// <summary>
    /// Debit or credit side, stored with the interface's enum type.
    /// </summary>
    public IJournalEntry.JournalEntryType Type { get; set; }
    public string? Note { get; set; }
    public long Serial { get; set; }
    public DateTimeOffset Timestamp { get; set; }

    public static JournalEntryEntity FromModel(IJournalEntry model)
    {
        return new JournalEntryEntity()
        {
            Id = model.Id,
            TransactionId = model.TransactionId,
            ExternalId = model.ExternalId,
            CreatedAt = model.CreatedAt,
            Timestamp = model.Timestamp,
            AccountId = model.AccountId,
            Currency = model.Money.Currency,
            Amount = model.Money.Amount,
            Type = model.Type,
            Note = model.Note,
            Serial = model.Serial,
        };
    }

    public IJournalEntry ToModel()
    {
        return new Implementation.Journal.JournalEntry()
        {
            AccountId = AccountId,
            ExternalId = ExternalId,
            Id = Id,
            Money = new Implementation.Monetary.Money(Currency, Amount),
            Timestamp = Timestamp,
            CreatedAt = CreatedAt,
            TransactionId = TransactionId,
            Type = Type,
            Note = Note,
            Serial = Serial,
        };
    }
}
