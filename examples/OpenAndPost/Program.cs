/*
 * Opens a PostgreSQL context from the environment variable, or a localhost default when it is
 * unset, and creates the schema if it is absent. It builds a chart of accounts over one repository
 * factory and number generator, and adds a Cash and a Sales account under a fresh business id. It
 * then posts one transaction: a debit and a credit of 25000 IQD. Last, it prints each account's
 * number, name and per-currency credit and debit totals.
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

var connectionString = Environment.GetEnvironmentVariable("XADAPTER_CONNECTION_STRING")
    ?? "Host=localhost;Database=xadapter;Username=postgres;Password=postgres";
using var db = new XAdapterDbContext(new DbContextOptionsBuilder().UseNpgsql(connectionString).Options);
db.Database.EnsureCreated();

var factory = new AccountRepositoryFactory(db);
var generator = new SerializedAccountNumberGenerator(factory);
var chart = new ChartOfAccounts(factory, generator);

var business = Guid.NewGuid();
var cash = chart.Add(new Account(generator, new AddAccountRequest { BusinessId = business, Name = "Cash" }));
var sales = chart.Add(new Account(generator, new AddAccountRequest { BusinessId = business, Name = "Sales" }));

var transactionId = Guid.NewGuid();
// The local function captures transactionId, so both entries share one transaction while each gets
// its own Id.
JournalEntry Entry(Account account, IJournalEntry.JournalEntryType type) => new()
{
    Id = Guid.NewGuid(),
    TransactionId = transactionId,
    AccountId = account.Id,
    Type = type,
    Money = new Money("IQD", 25000),
    Timestamp = DateTimeOffset.UtcNow,
    CreatedAt = DateTimeOffset.UtcNow,
};
chart.ApplyEntries<Account>([Entry(cash, IJournalEntry.JournalEntryType.Debit), Entry(sales, IJournalEntry.JournalEntryType.Credit)]);

// Joins currency and amount pairs, so {"IQD": 25000} prints as "IQD 25000" and an empty dictionary
// prints as an empty string.
string Format(Dictionary<string, decimal> balances) => string.Join(", ", balances.Select(x => $"{x.Key} {x.Value}"));
foreach (var account in chart.Get(new GetAccountsQuery<AccountEntity, Account> { BusinessId = business }))
    Console.WriteLine($"{account.Number} {account.Name}: credits [{Format(account.Credits)}], debits [{Format(account.Debits)}]");
