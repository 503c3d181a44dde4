/*
 * Runs the journal-entry and transaction queries against the shared PostgreSQL database, storing
 * rows first and reading them back through a fresh context. Run applies a query's steps in a fixed
 * order: filter, then sort, then GetSkipped. Serials come from the database as rows are saved,
 * which is why tests read them back before using them as page cursors or range bounds.
 */
using Microsoft.EntityFrameworkCore;
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.Implementation.Journal;
using ProjectLegolas.Implementation.Monetary;
using ProjectLegolas.XAdapter.DTOs;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.Tests;

public class TestTransactionsQuery : GetTransactionsQuery<TestTransaction>
{
    /// <summary>
    /// InitialSort is the one member a transactions query must supply; sorting by serial makes
    /// result order follow save order.
    /// </summary>
    protected override IOrderedQueryable<TestTransaction> InitialSort(IQueryable<TestTransaction> queryable)
        => queryable.OrderBy(x => x.Serial);
}

[Collection("PostgreSQL")]
public class QueryTests(TestDatabase database)
{
    private readonly TestDbContext _db = database.Create();

    private static T[] Run<T>(IQueryable<T> source, Morabaa.X.Common.Core.DTOs.Queries.BaseQuery<T, Guid> query)
        where T : Morabaa.X.Common.Core.Entities.IGuidEntity
        => query.GetSkipped(query.GetSorted(query.GetFiltered(source))).ToArray();

    /// <summary>
    /// Saves each entity on its own, so serials are assigned in call order.
    /// </summary>
    private void Store(object entity)
    {
        _db.Add(entity);
        _db.SaveChanges();
    }

    [Fact]
    public void JournalEntries_AreStoredFromModelsAndReadBackWithTheQuery()
    {
        var account = Guid.NewGuid();
        var transaction = Guid.NewGuid();
        // Ticks are cut to a multiple of 10, one microsecond, the finest time PostgreSQL stores,
        // so timestamps read back compare equal to the ones written.
        var start = new DateTimeOffset(DateTimeOffset.UtcNow.Ticks / 10 * 10, TimeSpan.Zero);
        // Three entries in one transaction, with amounts 1, 2 and 3 and timestamps one, two and
        // three days after start.
        var models = Enumerable.Range(1, 3).Select(i => new JournalEntry
        {
            Id = Guid.NewGuid(),
            TransactionId = transaction,
            ExternalId = $"ext-{i}",
            AccountId = account,
            Money = new Money("USD", i),
            Type = IJournalEntry.JournalEntryType.Credit,
            Note = "sale",
            Timestamp = start.AddDays(i),
            CreatedAt = start,
        }).ToArray();
        foreach (var model in models)
            Store(JournalEntryEntity.FromModel(model));
        var entries = database.Create().Set<JournalEntryEntity>();

        // The account id is new, so this query sees only the three entries stored here.
        var all = Run(entries, new GetJournalEntriesQuery { AccountIds = [account] });
        Assert.Equivalent(models.Select(x => x.Id), all.Select(x => x.Id));
        // The serial is set by the database, so it is copied onto the model before the strict
        // comparison.
        models[0].Serial = all[0].Serial;
        Assert.Equivalent(models[0], all[0].ToModel(), strict: true);

        // With the first entry's serial as Offset and Limit 1, the query returns just the entry
        // after it.
        var second = Run(entries, new GetJournalEntriesQuery { TransactionIds = [transaction], Offset = (int)all[0].Serial, Limit = 1 });
        Assert.Equal([models[1].Id], second.Select(x => x.Id));
        Assert.Equal([models[1].Id], Run(entries, new GetJournalEntriesQuery { AccountIds = [account], SerialGTE = all[1].Serial, SerialLTE = all[1].Serial }).Select(x => x.Id));
        // Timestamps fall at days 1, 2 and 3, so a lower bound at 2.5 keeps only the third entry
        // and an upper bound at 1.5 only the first.
        Assert.Equal([models[2].Id], Run(entries, new GetJournalEntriesQuery { AccountIds = [account], TimestampGTE = start.AddDays(2.5) }).Select(x => x.Id));
        Assert.Equal([models[0].Id], Run(entries, new GetJournalEntriesQuery { AccountIds = [account], TimestampLTE = start.AddDays(1.5) }).Select(x => x.Id));
        Assert.Equal([models[0].Id], Run(entries, new GetJournalEntriesQuery { Ids = [models[0].Id] }).Select(x => x.Id));
        Assert.Equal([models[2].Id], Run(entries, new GetJournalEntriesQuery { ExternalIds = ["ext-3"], AccountIds = [account] }).Select(x => x.Id));
    }

    [Fact]
    public void Transactions_PageWithTheCallersEntityType()
    {
        // Clearing the table does not reset the identity column, so the serial bound of 1 still
        // covers every new row.
        _db.Set<TestTransaction>().ExecuteDelete();
        var start = DateTimeOffset.UtcNow;
        for (var i = 0; i < 3; i++)
            Store(new TestTransaction { Id = Guid.NewGuid(), Note = $"t{i}", CreatedAt = start.AddDays(i), Timestamp = start });
        var transactions = database.Create().Set<TestTransaction>();

        // Limit 2 keeps the first two rows in serial order.
        Assert.Equal(["t0", "t1"], Run(transactions, new TestTransactionsQuery { SerialGTE = 1, Limit = 2 }).Select(x => x.Note));
        // Rows are created at days 0, 1 and 2 after start, so a bound at 0.5 days splits t0 from
        // t1 and t2.
        Assert.Equal(["t1", "t2"], Run(transactions, new TestTransactionsQuery { CreatedAtGTE = start.AddDays(0.5) }).Select(x => x.Note));
        Assert.Equal(["t0"], Run(transactions, new TestTransactionsQuery { CreatedAtLTE = start.AddDays(0.5) }).Select(x => x.Note));
    }
}
