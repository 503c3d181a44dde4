/*
 * Plain account model whose Append adds an entry's amount to the Credits or Debits total for that
 * entry's currency.
 */
using ProjectLegolas.Abstractions.Accounts;
using ProjectLegolas.Abstractions.Journal;

namespace ProjectLegolas.Implementation.Accounts;

public class Account : IAccount
{
    public Guid Id { get; set; }
    public Guid BusinessId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ExternalId { get; set; }
    public Guid? ParentId { get; set; }
    public Dictionary<string, decimal> Credits { get; set; } = new();
    public Dictionary<string, decimal> Debits { get; set; } = new();
    public DateTimeOffset CreatedAt { get; set; }
    public string Number { get; set; } = string.Empty;
    public string? Note { get; set; }

    public virtual void Append(IJournalEntry entry)
    {
        // Any type other than Credit, so Debit, lands in Debits.
        var balances = entry.Type == IJournalEntry.JournalEntryType.Credit ? Credits : Debits;
        // A missing currency starts at 0. Crediting IQD 25000 to empty Credits gives {IQD: 25000},
        // and a second such credit gives 50000.
        balances[entry.Money.Currency] = balances.GetValueOrDefault(entry.Money.Currency) + entry.Money.Amount;
    }
}
