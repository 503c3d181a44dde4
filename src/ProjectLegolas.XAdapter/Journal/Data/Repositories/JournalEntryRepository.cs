/*
 * Reads, stages and sums journal entries of one entry type through an Entity Framework Core
 * DbContext. AddAsync only stages entries in the context, and nothing reaches the database until
 * SaveChangesAsync is called. The interface GetAsync filters, sorts and pages using a
 * caller-supplied query object. Two lookups fetch entries by one or by several transaction ids.
 * Four sum methods each pass a cutoff predicate to GetSumAsync, which narrows rows through
 * GetSumQueryable, then groups by entry type and totals the amounts in the database.
 */
using Microsoft.EntityFrameworkCore;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Data;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;
using System.Collections;
using System.Linq.Expressions;
using System.Threading;

namespace ProjectLegolas.XAdapter.Journal.Data.Repositories;

public class JournalEntryRepository<TJournalEntry>(DbContext dbContext)
    : IJournalEntryRepository<TJournalEntry>
    where TJournalEntry : JournalEntry {
    protected readonly DbContext DbContext = dbContext;

    async Task<TJournalEntry[]> IJournalEntryRepository<TJournalEntry>.GetAsync<TQuery>(TQuery query, CancellationToken ct) {
        // The query's Filter runs first, so sorting and paging below act only on the filtered
        // rows.
        var queryable = query.Filter(DbContext.Set<TJournalEntry>().AsQueryable());

        // Sort keys match case-insensitively: "-id" sorts by Id descending, "id" and "timestamp"
        // sort ascending, and any other value, including null, falls back to newest first by
        // Timestamp.
        var sorted = query.Sort switch {
            var s when string.Equals(s, "-id", StringComparison.OrdinalIgnoreCase) => queryable.OrderByDescending(x => x.Id),
            var s when string.Equals(s, "id", StringComparison.OrdinalIgnoreCase) => queryable.OrderBy(x => x.Id),
            var s when string.Equals(s, "timestamp", StringComparison.OrdinalIgnoreCase) => queryable.OrderBy(x => x.Timestamp),
            _ => queryable.OrderByDescending(x => x.Timestamp)
        };

        // Skip applies before Take, so Skip 20 with Take 10 returns the 21st to 30th rows of the
        // sorted order.
        return await sorted.Skip(query.Skip).Take(query.Take).ToArrayAsync(ct);
    }

    public virtual Task AddAsync(IEnumerable<TJournalEntry> entries, CancellationToken ct = default) {
        // AddRange only marks the entries as added in the context, so the method returns an
        // already completed task.
        DbContext.Set<TJournalEntry>().AddRange(entries);
        return Task.CompletedTask;
    }

    public virtual Task<TJournalEntry[]> GetAsync(TransactionId transactionId, CancellationToken ct = default)
        => DbContext.Set<TJournalEntry>()
            .Where(x => x.TransactionId == transactionId)
            .ToArrayAsync(ct);

    public virtual async Task<Dictionary<TransactionId, TJournalEntry[]>> GetAsync(
        IEnumerable<TransactionId> transactionIds,
        CancellationToken ct = default
    ) {
        var entries = await DbContext.Set<TJournalEntry>()
            .Where(x => transactionIds.Contains(x.TransactionId))
            .ToArrayAsync(ct);
        // Transaction ids with no matching entries get no key at all, so callers must test for
        // presence rather than expect an empty array.
        return entries
            .GroupBy(x => x.TransactionId)
            .ToDictionary(x => x.Key, x => x.ToArray());
    }

    public virtual async Task<int> SaveChangesAsync(CancellationToken ct = default) {
        return await DbContext.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The cutoff is exclusive: an entry whose Id equals idLt is left out of the sum. The other
    /// three sum methods likewise use strict comparisons.
    /// </summary>
    public virtual async Task<Dictionary<JournalEntryType, Amount>> GetSumByTypeBeforeAsync(
        AccountId accountId,
        Currency currency,
        JournalEntryId idLt,
        CancellationToken ct = default
    ) {
        return await GetSumAsync(
            accountId, currency, x => x.Id < idLt
        );
    }

    public virtual async Task<Dictionary<JournalEntryType, Amount>> GetSumByTypeAfterAsync(
        AccountId accountId,
        Currency currency,
        JournalEntryId idGt,
        CancellationToken ct = default
    ) {
        return await GetSumAsync(
            accountId, currency, x => x.Id > idGt
        );
    }

    public virtual async Task<Dictionary<JournalEntryType, Amount>> GetSumByTypeBeforeAsync(
        AccountId accountId,
        Currency currency,
        DateTimeOffset timestamp,
        CancellationToken ct = default
    ) {
        return await GetSumAsync(
            accountId, currency, x => x.Timestamp < timestamp
        );
    }

    public virtual async Task<Dictionary<JournalEntryType, Amount>> GetSumByTypeAfterAsync(
        AccountId accountId,
        Currency currency,
        DateTimeOffset timestamp,
        CancellationToken ct = default
    ) {
        return await GetSumAsync(
            accountId, currency, x => x.Timestamp > timestamp
        );
    }

    public virtual IQueryable<TJournalEntry> GetQueryable()
        => DbContext.Set<TJournalEntry>().AsQueryable();

    protected virtual async Task<Dictionary<JournalEntryType, Amount>> GetSumAsync(
        AccountId accountId,
        Currency currency,
        Expression<Func<TJournalEntry, bool>> predicate
    ) {
        // Grouping and Sum are translated to the database query, with Amount cast to decimal for
        // the provider to add. An entry type with no matching rows is absent from the result
        // rather than mapped to zero.
        var sums = await GetSumQueryable(accountId, currency, predicate)
            .GroupBy(x => x.Type)
            .Select(x => new {
                Type = x.Key,
                Amount = x.Sum(y => (decimal)y.Amount)
            })
            .ToListAsync();
        // Each decimal total is wrapped back into an Amount.
        return sums.ToDictionary(x => x.Type, x => Amount.From(x.Amount));
    }

    protected virtual IQueryable<SumDbResult> GetSumQueryable(
        AccountId accountId,
        Currency currency,
        Expression<Func<TJournalEntry, bool>> predicate
    ) {
        // The cutoff predicate and the account and currency filters combine as AND. The projection
        // keeps only the type and amount needed for grouping.
        return DbContext
            .Set<TJournalEntry>().AsQueryable()
            .Where(predicate)
            .Where(x => x.AccountId == accountId)
            .Where(x => x.Money.Currency == currency)
            .Select(x => new SumDbResult {
                Type = x.Type,
                Amount = x.Money.Amount
            });
    }

    /// <summary>
    /// Both properties are required, so every projection must set Type and Amount.
    /// </summary>
    public sealed class SumDbResult {
        public required JournalEntryType Type { get; set; }
        public required Amount Amount { get; set; }
    }
}
