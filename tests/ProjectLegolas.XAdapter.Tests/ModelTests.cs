/*
 * Checks the mapping between the Account model and AccountEntity, and how Append adds journal
 * entries to an account's balances. NewAccount fills every field with a non-default value, Serial
 * included, so strict equivalence catches any field a mapping drops.
 */
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.Implementation.Journal;
using ProjectLegolas.Implementation.Monetary;
using ProjectLegolas.XAdapter.Entities;
using ProjectLegolas.XAdapter.Models;

namespace ProjectLegolas.XAdapter.Tests;

public class ModelTests
{
    private static Account NewAccount() => new()
    {
        Id = Guid.NewGuid(),
        BusinessId = Guid.NewGuid(),
        Name = "Cash",
        ExternalId = "ext-1",
        ParentId = Guid.NewGuid(),
        Credits = new() { ["USD"] = 5 },
        Debits = new() { ["IQD"] = 7 },
        CreatedAt = DateTimeOffset.UtcNow,
        Number = "1001",
        Note = "note",
        Serial = 42,
    };

    [Fact]
    public void AccountEntity_MapsEveryField_AndCarriesSerialOnlyForModelsAccount()
    {
        var account = NewAccount();

        var entity = AccountEntity.FromModel(account);
        var back = entity.ToModel<Account>();
        // FromModel then ToModel must reproduce every field, and Map onto a blank entity must
        // match FromModel.
        Assert.Equivalent(account, back, strict: true);

        var mapped = new AccountEntity();
        mapped.Map(account);
        Assert.Equivalent(entity, mapped, strict: true);

        // Mapped to the plain account type the number survives, but mapping that back gives Serial
        // 0, so the serial travels only with this Account model.
        var plain = entity.ToModel<Implementation.Accounts.Account>();
        Assert.Equal(account.Number, plain.Number);
        Assert.Equal(0, AccountEntity.FromModel(plain).Serial);
    }

    [Fact]
    public void Append_AddsCreditsAndDebitsPerCurrency()
    {
        var account = NewAccount();
        void Post(IJournalEntry.JournalEntryType type, string currency, decimal amount)
            => account.Append(new JournalEntry { AccountId = account.Id, Type = type, Money = new Money(currency, amount) });

        // Starting from credits USD 5 and debits IQD 7, credits become USD 5 + 10 = 15 and IQD 3,
        // debits IQD 7 + 1 = 8 and USD 2, so a new currency gets a key of its own.
        Post(IJournalEntry.JournalEntryType.Credit, "USD", 10);
        Post(IJournalEntry.JournalEntryType.Credit, "IQD", 3);
        Post(IJournalEntry.JournalEntryType.Debit, "IQD", 1);
        Post(IJournalEntry.JournalEntryType.Debit, "USD", 2);

        Assert.Equal(new Dictionary<string, decimal> { ["USD"] = 15, ["IQD"] = 3 }, account.Credits);
        Assert.Equal(new Dictionary<string, decimal> { ["IQD"] = 8, ["USD"] = 2 }, account.Debits);
    }
}
