/*
 * Loads, lists, adds, updates and deletes transactions of one type through an EF Core DbContext,
 * rebuilding each loaded transaction by applying its JournalEntry rows with Apply. Update and
 * delete also queue a DeletedTransaction row that holds a JSON snapshot of the transaction as
 * stored before the change. No method here except SaveChangesAsync writes to the database, so
 * callers must call it after AddAsync, UpdateAsync or DeleteAsync.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using ProjectLegolas.Journal.Data;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.XAdapter.Journal.Entities;

namespace ProjectLegolas.XAdapter.Journal.Data.Repositories;
public partial class TransactionRepository<TTransaction> : ITransactionRepository<TTransaction>
    where TTransaction : Transaction
{
    /// <summary>
    /// Shared with derived repositories; every query and pending change in this class goes through
    /// this one context.
    /// </summary>
    protected readonly DbContext DbContext;

    public TransactionRepository(
        DbContext dbContext)
    {
        DbContext = dbContext;
    }

    async Task<TTransaction?> ITransactionRepository<TTransaction>.FindAsync(TransactionId id, CancellationToken cancellationToken)
    {
        // FindAsync looks up by primary key, checking entities the context already tracks before
        // querying.
        var transaction = await DbContext.Set<TTransaction>().FindAsync([id], cancellationToken);

        if (transaction is null)
            return null;

        // Entries are loaded in a separate query and applied one by one, so the returned
        // transaction carries its journal state.
        var entries = await DbContext.Set<JournalEntry>()
            .Where(x => x.TransactionId == id)
            .ToArrayAsync(cancellationToken);

        foreach (var entry in entries)
        {
            transaction.Apply(entry);
        }

        return transaction;
    }

    async Task<TTransaction[]> ITransactionRepository<TTransaction>.GetAsync<TQuery>(
        TQuery query,
        CancellationToken cancellationToken)
    {
        // Ids wins when present; otherwise Limit is used only within 1..100, so a Limit of 0 or
        // 500 falls back to 25.
        var take = query.Ids is not null ? query.Ids.Length : query.Limit is > 0 and <= 100 ? query.Limit : 25;
        
        // Take limits transactions before the join, so a transaction with many entries still
        // counts once.
        var transactionsQuery = GetQueryable(query)
            .OrderBy(x => x.Id)
            .Take(take);

        var journalEntriesQuery = DbContext.Set<JournalEntry>();

        // The inner join drops transactions that have no journal entries, so they never appear in
        // the result.
        var bundlesQuery = transactionsQuery.Join(
            journalEntriesQuery,
            transaction => transaction.Id,
            entry => entry.TransactionId,
            (transaction, entry) => new { Transaction = transaction, Entry = entry });

        var bundles = await bundlesQuery.ToArrayAsync(cancellationToken);

        if (bundles.Length < 1)
            return [];

        // Each joined row repeats its transaction, so rows are grouped by Id and the first
        // instance is the one entries are applied to.
        var transactionsDictionary = bundles
            .Select(x => x.Transaction)
            .GroupBy(x => x.Id)
            .ToDictionary(x => x.Key, x => x.First());

        foreach (var bundle in bundles)
        {
            transactionsDictionary[bundle.Entry.TransactionId].Apply(bundle.Entry);
        }

        return transactionsDictionary.Values.ToArray();
    }

    public IQueryable<TTransaction> GetQueryable()
    {
        return DbContext.Set<TTransaction>().AsQueryable();
    }

    public virtual Task<int> SaveChangesAsync(
        CancellationToken cancellationToken = new())
    {
        return DbContext.SaveChangesAsync(cancellationToken);
    }

    public virtual async Task UpdateAsync(
        TTransaction transaction,
        CancellationToken cancellationToken = new())
    {
        // Update marks the entity modified in the context, and it stays marked even if the stored
        // row below is missing.
        DbContext.Set<TTransaction>().Update(transaction);

        var id = transaction.Id;

        // AsNoTracking reads the database copy rather than the modified tracked instance, giving
        // the pre-update state to snapshot.
        var beforeUpdate = await DbContext.Set<TTransaction>()
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == transaction.Id, cancellationToken);
        
        if (beforeUpdate is null)
            return;

        var entries = await DbContext.Set<JournalEntry>()
            .Where(x => x.TransactionId == id)
            .ToArrayAsync(cancellationToken);

        foreach (var entry in entries)
        {
            beforeUpdate.Apply(entry);
        }

        DbContext.Set<DeletedTransaction>().Add(new DeletedTransaction
        {
            Id = DeletedTransactionId.From(Ulid.NewUlid()),
            TransactionId = transaction.Id,
            Original = JsonSerializer.SerializeToDocument(beforeUpdate, JsonOptions),
            Type = transaction.GetType().Name
        });
    }

    public virtual Task DeleteAsync(
        TTransaction transaction,
        CancellationToken cancellationToken = new())
    {
        // Entries must already be loaded, since they are removed and serialized along with the
        // transaction.
        if (transaction.JournalEntries.Count < 1)
        {
            throw new InvalidOperationException(
                "Load journal entries before deleting transaction.");
        }
        
        DbContext.Set<TTransaction>().Remove(transaction);
        DbContext.Set<JournalEntry>().RemoveRange(transaction.JournalEntries);
        
        DbContext.Set<DeletedTransaction>().Add(new DeletedTransaction
        {
            Id = DeletedTransactionId.From(Ulid.NewUlid()),
            TransactionId = transaction.Id,
            Original = JsonSerializer.SerializeToDocument(transaction, JsonOptions),
            Type = transaction.GetType().Name
        });
        
        return Task.CompletedTask;
    }

    public virtual Task AddAsync(
        TTransaction transaction,
        CancellationToken cancellationToken)
    {
        DbContext.Add(transaction);
        return Task.CompletedTask;
    }

    /// <summary>
    /// IgnoreCycles writes null for reference cycles instead of throwing, WhenWritingNull then
    /// omits null properties, and enums are written as names.
    /// </summary>
    protected static readonly JsonSerializerOptions JsonOptions = new()
    {
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false,
        Converters = { new JsonStringEnumConverter() }
    };
}
