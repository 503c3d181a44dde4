/*
 * Exercises ChartOfAccounts against the shared PostgreSQL test database: adding accounts with
 * generated numbers, finding and querying them, updating them and posting journal entries to their
 * balances. Each test builds its chart through Chart, which wires one AccountRepositoryFactory
 * over the test's context into both the number generator and the chart. Results are checked
 * through Reload, which reads from a fresh context so only what reached the database is seen. The
 * database is not reset between tests, so tests either clear the accounts table first or narrow
 * their lookups by the per-test business id or by ids.
 */
using Microsoft.EntityFrameworkCore;
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.Implementation.Journal;
using ProjectLegolas.Implementation.Monetary;
using ProjectLegolas.XAdapter.Data;
using ProjectLegolas.XAdapter.DTOs;
using ProjectLegolas.XAdapter.Entities;
using ProjectLegolas.XAdapter.Models;
using ProjectLegolas.XAdapter.Serivces;
using PlainAccount = ProjectLegolas.Implementation.Accounts.Account;

namespace ProjectLegolas.XAdapter.Tests;

/// <summary>
/// Adds nothing to the plain account type; it only serves as an extra type argument for the
/// ApplyEntries overloads that take several account types.
/// </summary>
public class OtherAccount : PlainAccount;

/// <summary>
/// The PostgreSQL collection hands every test the same TestDatabase, and xUnit runs the tests of
/// one collection one at a time, so these tests do not run concurrently against the shared tables.
/// </summary>
[Collection("PostgreSQL")]
public class ChartOfAccountsTests(TestDatabase database)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own context and its own
    /// business id to scope queries by.
    /// </summary>
    private readonly TestDbContext _db = database.Create();
    private readonly Guid _business = Guid.NewGuid();

    /// <summary>
    /// The generator and the chart share one repository factory over _db, so numbers are worked out
    /// from the same context the chart saves into; a null config is passed on to the generator as
    /// is.
    /// </summary>
    private ChartOfAccounts Chart(out SerializedAccountNumberGenerator generator, SerializedAccountNumberGeneratorConfig? config = null)
    {
        var factory = new AccountRepositoryFactory(_db);
        generator = new SerializedAccountNumberGenerator(factory, config);
        return new ChartOfAccounts(factory, generator);
    }

    /// <summary>
    /// Saves one account under the test's business through a freshly built chart and returns what
    /// Add gives back, so setup takes one line per account.
    /// </summary>
    private Account Open(string name, Guid? parentId = null, string? externalId = null)
    {
        var chart = Chart(out var generator);
        return chart.Add(new Account(generator, new AddAccountRequest { BusinessId = _business, Name = name, ParentId = parentId, ExternalId = externalId }));
    }

    private static JournalEntry Entry(Guid accountId, IJournalEntry.JournalEntryType type, string currency, decimal amount) => new()
    {
        Id = Guid.NewGuid(),
        TransactionId = Guid.NewGuid(),
        AccountId = accountId,
        Type = type,
        Money = new Money(currency, amount),
        Timestamp = DateTimeOffset.UtcNow,
        CreatedAt = DateTimeOffset.UtcNow,
    };

    /// <summary>
    /// Reads through a new context so values come from the database, not from entities tracked by
    /// _db; no generator is passed, so this chart is meant only for lookups.
    /// </summary>
    private Account Reload(Guid id) => new ChartOfAccounts(new AccountRepositoryFactory(database.Create()), null!).Find<Account>(id)!;

    [Fact]
    public async Task OpenAccounts_StoresEachWithTheNextNumber()
    {
        // Clearing every stored account makes numbering start from the default, so the two
        // accounts get 1001 and 1002.
        _db.Set<AccountEntity>().ExecuteDelete();
        var chart = Chart(out var generator);

        var cash = chart.Add(new Account(generator, new AddAccountRequest { BusinessId = _business, Name = "Cash" }));
        var bank = await chart.AddAsync(new Account(generator, new AddAccountRequest { BusinessId = _business, Name = "Bank" }));

        Assert.Equal(("1001", "1002"), (cash.Number, bank.Number));
        var stored = Reload(bank.Id);
        Assert.Equal(("Bank", "1002", _business), (stored.Name, stored.Number, stored.BusinessId));
        // Serials grow in insertion order, so the account added second has the greater one.
        Assert.True(stored.Serial > Reload(cash.Id).Serial);
    }

    [Fact]
    public async Task NumberAccounts_FollowsTheHighestStoredNumber_ElseTheConfiguredStart()
    {
        // With an empty table and Start 5000, the first number is 5001, the start plus one.
        _db.Set<AccountEntity>().ExecuteDelete();
        var chart = Chart(out var generator, new SerializedAccountNumberGeneratorConfig { Start = 5000 });

        Assert.Equal("5001", generator.Generate<Account>());
        var account = chart.Add(new Account(generator, new AddAccountRequest { BusinessId = _business, Name = "Cash" }));
        // Once the highest stored number is 9999, the next one is 10000, one past it.
        account.Number = "9999";
        chart.Update(account);
        Assert.Equal("10000", await generator.GenerateAsync<Account>());

        // With the only stored number not numeric, the generator gives the bare start, 5000, not
        // the 5001 it gave for an empty table.
        account.Number = "NOT-A-NUMBER";
        chart.Update(account);
        Assert.Equal("5000", generator.Generate<Account>());
    }

    [Fact]
    public async Task LookUpAccounts_ByIdAndByIds_EachOnce()
    {
        var cash = Open("Cash");
        var bank = Open("Bank");
        var chart = Chart(out _);

        Assert.Equal("Cash", chart.Find<Account>(cash.Id)!.Name);
        Assert.Equal("Bank", (await chart.FindAsync<Account>(bank.Id))!.Name);
        // An unknown id gives null rather than throwing.
        Assert.Null(chart.Find<Account>(Guid.NewGuid()));

        // cash.Id appears twice and one id is unknown; the result is keyed by id, so the duplicate
        // collapses and the unknown id is dropped, leaving two entries, and keys are sorted
        // because dictionary order is not asserted.
        var ids = new[] { cash.Id, bank.Id, cash.Id, Guid.NewGuid() };
        Assert.Equal(new[] { cash.Id, bank.Id }.Order(), chart.GetAccounts<Account>(ids).Keys.Order());
        Assert.Equal(2, (await chart.GetAccountsAsync<Account>(ids)).Count);
    }

    [Fact]
    public async Task LookUpAccounts_WithAQuery_FiltersByEachField()
    {
        var assets = Open("Assets");
        var cash = Open("Petty Cash", assets.Id, "ext-cash");
        Open("Bank", assets.Id);
        var chart = Chart(out _);
        // Names keeps the chart's result order, so each assertion also checks that accounts come
        // back in the order they were opened.
        string[] Names(GetAccountsQuery<AccountEntity, Account> query) => chart.Get(query).Select(x => x.Name).ToArray();

        Assert.Equal(["Assets", "Petty Cash", "Bank"], Names(new() { BusinessId = _business }));
        Assert.Equal(["Petty Cash", "Bank"], Names(new() { BusinessId = _business, ParentId = assets.Id }));
        // The text query ignores case: CASH matches Petty Cash.
        Assert.Equal(["Petty Cash"], Names(new() { BusinessId = _business, Query = "CASH" }));
        Assert.Equal(["Petty Cash"], Names(new() { BusinessId = _business, Number = cash.Number }));
        // Ids and ExternalIds filter without any business id.
        Assert.Equal(["Petty Cash"], Names(new() { Ids = [cash.Id] }));
        Assert.Equal(["Petty Cash"], Names(new() { ExternalIds = ["ext-cash"] }));
        var serial = Reload(cash.Id).Serial;
        // A serial range whose bounds are equal selects exactly that one account.
        Assert.Equal(["Petty Cash"], Names(new() { BusinessId = _business, SerialGTE = serial, SerialLTE = serial }));
        // After renumbering to PC-7, the query pc-7 matches on the number, again ignoring case.
        cash.Number = "PC-7";
        chart.Update(cash);
        Assert.Equal(["Petty Cash"], Names(new() { BusinessId = _business, Query = "pc-7" }));
        // A creation-time lower bound one minute ahead matches nothing.
        Assert.Empty(await chart.GetAsync(new GetAccountsQuery<AccountEntity, Account> { BusinessId = _business, CreatedAtGTE = DateTimeOffset.UtcNow.AddMinutes(1) }));
    }

    [Fact]
    public void LookUpAccounts_PagesWithOffsetAsTheLastSerialSeen()
    {
        foreach (var name in new[] { "A", "B", "C" })
            Open(name);
        var chart = Chart(out _);

        // Offset is not a row count: the second page passes the serial of the last account on the
        // first page and gets only the account after it, C.
        var first = chart.Get(new GetAccountsQuery<AccountEntity, Account> { BusinessId = _business, Limit = 2 });
        var second = chart.Get(new GetAccountsQuery<AccountEntity, Account> { BusinessId = _business, Limit = 2, Offset = (int)first[^1].Serial });

        Assert.Equal(["A", "B"], first.Select(x => x.Name));
        Assert.Equal(["C"], second.Select(x => x.Name));
    }

    [Fact]
    public async Task ChangeAccounts_StoresTheChange()
    {
        var cash = Open("Cash");
        var bank = Open("Bank");
        var chart = Chart(out _);

        // The serial is read before the update to show that Update leaves it unchanged.
        var serial = Reload(cash.Id).Serial;
        cash.Name = "Main Cash";
        chart.Update(cash);
        bank.Note = "renamed";
        await chart.UpdateAsync(bank);
        Assert.Equal(("Main Cash", serial, "renamed"), (Reload(cash.Id).Name, Reload(cash.Id).Serial, Reload(bank.Id).Note));

        cash.Note = "one";
        bank.Note = "two";
        chart.UpdateRange([cash, bank]);
        Assert.Equal(("one", "two"), (Reload(cash.Id).Note, Reload(bank.Id).Note));
        cash.Note = "three";
        await chart.UpdateRangeAsync([cash]);
        Assert.Equal("three", Reload(cash.Id).Note);
    }

    [Fact]
    public async Task PostEntries_AddsEachEntryOnceToItsAccount()
    {
        var cash = Open("Cash");
        var sales = Open("Sales");
        var chart = Chart(out _);
        var debit = IJournalEntry.JournalEntryType.Debit;
        var credit = IJournalEntry.JournalEntryType.Credit;

        // Amounts add up per currency and per side: cash debits become USD 100 + 5 + 10 = 115 and
        // IQD 1000, sales credits USD 100 + 10 = 110 and IQD 7. The overloads with several type
        // arguments still update these accounts, opened as Account.
        chart.ApplyEntries<Account>([Entry(cash.Id, debit, "USD", 100), Entry(sales.Id, credit, "USD", 100), Entry(cash.Id, debit, "USD", 5)]);
        await chart.ApplyEntriesAsync<Account>([Entry(cash.Id, debit, "IQD", 1000)]);
        await chart.ApplyEntriesAsync<Account, OtherAccount>([Entry(cash.Id, debit, "USD", 10), Entry(sales.Id, credit, "USD", 10)]);
        chart.ApplyEntries<OtherAccount, PlainAccount, Account>([Entry(sales.Id, credit, "IQD", 7)]);

        Assert.Equal(new Dictionary<string, decimal> { ["USD"] = 115, ["IQD"] = 1000 }, Reload(cash.Id).Debits);
        Assert.Equal(new Dictionary<string, decimal> { ["USD"] = 110, ["IQD"] = 7 }, Reload(sales.Id).Credits);
        Assert.Empty(Reload(cash.Id).Credits);
    }

    [Fact]
    public async Task PostEntries_FailsWithE002_WhenTheAccountDoesNotExist()
    {
        var cash = Open("Cash");
        var chart = Chart(out _);
        // The second entry names an account that does not exist.
        var entries = new[] { Entry(cash.Id, IJournalEntry.JournalEntryType.Debit, "USD", 1), Entry(Guid.NewGuid(), IJournalEntry.JournalEntryType.Credit, "USD", 1) };

        Assert.Equal("E002: Account not found", Assert.ThrowsAny<Exception>(() => chart.ApplyEntries<Account>(entries)).Message);
        Assert.Equal("E002: Account not found", (await Assert.ThrowsAnyAsync<Exception>(() => chart.ApplyEntriesAsync<Account, OtherAccount>(entries))).Message);
        // Cash keeps no debits, so the failure also stops the first entry, which names a real
        // account, from being stored.
        Assert.Empty(Reload(cash.Id).Debits);
    }
}
