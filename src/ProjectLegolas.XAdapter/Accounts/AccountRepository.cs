/*
 * An Entity Framework Core repository for accounts of a generic type; balances are loaded by
 * separate queries and attached to each account rather than through the account query itself.
 * Write methods only set change-tracker states on the shared context, and nothing reaches the
 * database until SaveChangesAsync runs. Deletes are soft: they stamp DeletedAt and then go through
 * the update path. The balance summary bypasses LINQ and runs a recursive SQL query over the
 * account tree joined to journal entries.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using ProjectLegolas.Accounts.Data;
using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.XAdapter.Accounts;

public class AccountRepository<TAccount> : IAccountRepository<TAccount>
    where TAccount : Account
{
    /// <summary>
    /// Every method reads and tracks through this one context, so states set by the update, add and
    /// delete methods stay pending until SaveChangesAsync is called on the same instance.
    /// </summary>
    protected readonly DbContext DbContext;

    public AccountRepository(DbContext dbContext)
    {
        DbContext = dbContext;
    }

    public IQueryable<TAccount> GetQueryable()
    {
        return DbContext.Set<TAccount>().AsQueryable();
    }

    /// <summary>
    /// Only the query's filter is applied here; its sorting and skipping are left to the caller.
    /// </summary>
    public IQueryable<TAccount> GetQueryable<TQuery>(TQuery query)
        where TQuery : GetAccountsQuery<TAccount>
    {
        var queryable = DbContext.Set<TAccount>().AsQueryable();
        return query.GetFiltered(queryable);
    }

    /// <summary>
    /// A detached account is attached as Modified. Each balance is then marked Modified if its id
    /// already exists in the Balance table, or Added if it does not. For example, balances A
    /// (stored) and B (new) end up as Modified and Added.
    /// </summary>
    public async Task UpdateAsync(TAccount t, CancellationToken ct = default)
    {
        if (DbContext.Entry(t).State == EntityState.Detached)
        {
            DbContext.Entry(t).State = EntityState.Modified;
        }

        // This lazy id sequence is turned into an IN list inside the lookup query, so the lookup
        // costs one round trip.
        var balanceIds = t.Balances.Select(x => x.Id);
        var storedIds = (await DbContext
            .Set<Balance>()
            .Where(x => balanceIds.Contains(x.Id))
            .Select(x => x.Id)
            .ToArrayAsync(ct))
            .ToHashSet();
        foreach (var balance in t.Balances)
        {
            if (storedIds.Contains(balance.Id))
            {
                DbContext.Entry(balance).State = EntityState.Modified;
            }
            else
            {
                DbContext.Entry(balance).State = EntityState.Added;
            }
        }
    }

    /// <summary>
    /// Works like UpdateAsync but uses one lookup query for the balances of every account. The ts
    /// sequence is walked three times (to set states, to build the id list, and in the balance
    /// loop), so it must yield the same accounts on each pass.
    /// </summary>
    public async Task UpdateRangeAsync(IEnumerable<TAccount> ts, CancellationToken ct = default)
    {
        foreach (var t in ts)
        {
            if (DbContext.Entry(t).State == EntityState.Detached)
            {
                DbContext.Entry(t).State = EntityState.Modified;
            }
        }

        var balances = ts.SelectMany(x => x.Balances);
        var balanceIds = balances.Select(x => x.Id);
        var storedIds = (await DbContext
            .Set<Balance>()
            .Where(x => balanceIds.Contains(x.Id))
            .Select(x => x.Id)
            .ToArrayAsync(ct))
            .ToHashSet();
        foreach (var b in balances)
        {
            if (storedIds.Contains(b.Id))
            {
                DbContext.Entry(b).State = EntityState.Modified;
            }
            else
            {
                DbContext.Entry(b).State = EntityState.Added;
            }
        }
    }

    /// <summary>
    /// Ids with no matching row are simply left out of the result, and rows come back in database
    /// order; FindAsync(ids) throws instead.
    /// </summary>
    async Task<TAccount[]> IAccountRepository<TAccount>.GetAsync(IEnumerable<AccountId> ids,
        CancellationToken ct)
    {
        var accounts = await DbContext
            .Set<TAccount>()
            .Where(x => ids.Contains(x.Id))
            .ToArrayAsync(ct);
        await FillBalancesAsync(accounts, ct);
        return accounts;
    }

    /// <summary>
    /// Loads accounts one query per id, keeping the input order, and stops at the first missing id.
    /// Each single FindAsync already loads balances, and FillBalancesAsync then replaces them all
    /// with one batched query.
    /// </summary>
    public async Task<TAccount[]> FindAsync(IEnumerable<AccountId> ids, CancellationToken ct)
    {
        var arr = ids.ToArray();
        var result = new TAccount[arr.Length];
        for (var i = 0; i < arr.Length; i++)
        {
            result[i] = await FindAsync(arr[i], ct) ?? throw new Exception($"Account {arr[i]} not found");
        }

        await FillBalancesAsync(result, ct);
        return result;
    }

    /// <summary>
    /// Filter, sort and skip run in that order, so the skip pages an already ordered set.
    /// </summary>
    async Task<TAccount[]> IAccountRepository<TAccount>.GetAsync<TQuery>(TQuery query, CancellationToken ct)
    {
        var q = DbContext.Set<TAccount>().AsQueryable();
        q = query.GetFiltered(q);
        q = query.GetSorted(q);
        q = query.GetSkipped(q);
        var accounts = await q.ToArrayAsync(ct);
        await FillBalancesAsync(accounts, ct);
        return accounts;
    }

    /// <summary>
    /// additionalFilter is applied after the skip, so it narrows the page that remains rather than
    /// the set being paged. If the skip drops 10 rows, those 10 are never tested against it.
    /// </summary>
    async Task<TAccount[]> IAccountRepository<TAccount>.GetAsync<TQuery>(
        TQuery query,
        Expression<Func<TAccount, bool>> additionalFilter,
        CancellationToken ct)
    {
        var q = DbContext.Set<TAccount>().AsQueryable();
        q = query.GetFiltered(q);
        q = query.GetSorted(q);
        q = query.GetSkipped(q);
        if (additionalFilter != null)
        {
            q = q.Where(additionalFilter);
        }

        var accounts = await q.ToArrayAsync(ct);
        await FillBalancesAsync(accounts, ct);
        return accounts;
    }

    async Task<bool> IAccountRepository<TAccount>.AnyAsync(Expression<Func<TAccount, bool>> predicate,
        CancellationToken ct)
    {
        return await DbContext.Set<TAccount>().AnyAsync(predicate, ct);
    }

    /// <summary>
    /// The caller's queryable is run exactly as given, and balances are then filled in for the rows
    /// it returns.
    /// </summary>
    async Task<TAccount[]> IAccountRepository<TAccount>.GetAsync(IQueryable<TAccount> queryable,
        CancellationToken ct)
    {
        var accounts = await queryable.ToArrayAsync(ct);
        await FillBalancesAsync(accounts, ct);
        return accounts;
    }

    /// <summary>
    /// Only the filter matters for existence, so sorting and skipping are not applied.
    /// </summary>
    async Task<bool> IAccountRepository<TAccount>.AnyAsync<TQuery>(TQuery query, CancellationToken ct)
    {
        var q = DbContext.Set<TAccount>().AsQueryable();
        q = query.GetFiltered(q);
        return await q.AnyAsync(ct);
    }

    async Task<int> IAccountRepository<TAccount>.CountAsync<TQuery>(TQuery query, CancellationToken ct)
    {
        var q = DbContext.Set<TAccount>().AsQueryable();
        q = query.GetFiltered(q);
        return await q.CountAsync(ct);
    }

    /// <summary>
    /// Soft delete by id. An unknown id returns without error, and the account's balances are
    /// re-marked through UpdateAsync.
    /// </summary>
    public virtual async Task DeleteAsync(AccountId accountId, CancellationToken ct = default)
    {
        var account = await FindAsync(accountId, ct);
        if (account == null)
        {
            return;
        }

        account.DeletedAt = DateTimeOffset.UtcNow;
        await UpdateAsync(account, ct);
    }

    /// <summary>
    /// Keyset paging in ascending entry id order, where idGt is an exclusive cursor; pass the last
    /// id of one page to get the next.
    /// </summary>
    public virtual async Task<JournalEntry[]> GetEntriesAsync(
        AccountId accountId,
        JournalEntryId? idGt = null,
        int limit = 25,
        CancellationToken ct = default)
    {
        var entries = DbContext.Set<JournalEntry>().Where(x => x.AccountId == accountId);
        if (idGt != null)
        {
            entries = entries.Where(x => x.Id > idGt);
        }

        // A limit outside 1 to 99 falls back to 25: limit 50 takes 50, while limit 0 or 100 takes
        // 25.
        return await entries
            .OrderBy(x => x.Id)
            .Take(limit is > 0 and < 100 ? limit : 25)
            .ToArrayAsync(ct);
    }

    /// <summary>
    /// Uses two queries, and balances are fetched only when the account exists.
    /// </summary>
    public virtual async Task<TAccount?> FindAsync(AccountId id, CancellationToken ct = default)
    {
        var account = await DbContext
            .Set<TAccount>()
            .Where(x => x.Id == id)
            .FirstOrDefaultAsync(ct);
        if (account == null)
        {
            return account;
        }

        account.Balances = await DbContext
            .Set<Balance>()
            .Where(x => x.AccountId == id)
            .ToArrayAsync(ct);
        return account;
    }

    /// <summary>
    /// Ordering by Id makes the first match deterministic. Balances are not loaded on this path.
    /// </summary>
    public virtual async Task<TAccount?> FindAsync(Expression<Func<TAccount, bool>> predicate,
        CancellationToken ct = default)
    {
        var q = DbContext
            .Set<TAccount>()
            .AsQueryable()
            .Where(predicate)
            .OrderBy(x => x.Id);
        return await q.FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Fetches every balance for the given accounts in one query and groups them by AccountId. An
    /// account with no balances gets an empty array, so Balances is never null afterwards.
    /// </summary>
    protected virtual async Task FillBalancesAsync(TAccount[] accounts, CancellationToken ct = default)
    {
        var accountIds = accounts.Select(x => x.Id);
        var balances = await DbContext
            .Set<Balance>()
            .Where(x => accountIds.Contains(x.AccountId))
            .ToArrayAsync(ct);
        var map = balances
            .GroupBy(x => x.AccountId)
            .ToDictionary(x => x.Key, x => x.ToArray());
        for (var i = 0; i < accounts.Length; i++)
        {
            map.TryGetValue(accounts[i].Id, out var v);
            accounts[i].Balances = v ?? [];
        }
    }

    /// <summary>
    /// Setting the state on the entry affects only this entity, unlike DbSet.Add, which walks the
    /// object graph. Nothing is written until SaveChangesAsync.
    /// </summary>
    public Task AddAsync(TAccount account, CancellationToken ct = default)
    {
        DbContext.Entry(account).State = EntityState.Added;
        return Task.CompletedTask;
    }

    public async Task DeleteAsync(TAccount account, CancellationToken ct = default)
    {
        account.DeletedAt = DateTimeOffset.UtcNow;
        await UpdateAsync(account, ct);
    }

    /// <summary>
    /// All accounts share one timestamp, so a batch delete carries a single DeletedAt value.
    /// </summary>
    public async Task DeleteRangeAsync(IEnumerable<TAccount> account, CancellationToken ct = default)
    {
        var now = DateTimeOffset.UtcNow;
        foreach (var acc in account)
        {
            acc.DeletedAt = now;
        }

        await UpdateRangeAsync(account, ct);
    }

    public async Task<int> SaveChangesAsync(CancellationToken ct = default)
    {
        return await DbContext.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Forwards with no excluded account numbers.
    /// </summary>
    public virtual async Task<BalanceSummaryResponse[]> CalculateBalanceSummaryAsync(
        Guid businessId,
        GetBalanceSummaryQuery query,
        string[]? rootAccountNumbers = null,
        CancellationToken ct = default)
    {
        return await CalculateBalanceSummaryAsync(businessId, query, rootAccountNumbers, null, ct);
    }

    /// <summary>
    /// The anchor picks the top-level rows: the direct children of ParentAccountId when one is
    /// given, or else root accounts whose number is in rootAccountNumbers and not in
    /// excludedAccountNumbers. With neither a parent id nor root numbers, the anchor is empty and
    /// so is the result. The recursive step walks descendants and carries top_level_id, so each
    /// descendant's journal entries roll up to its anchor. Deleted accounts are skipped, which also
    /// prunes their subtrees.
    /// </summary>
    public virtual async Task<BalanceSummaryResponse[]> CalculateBalanceSummaryAsync(
        Guid businessId,
        GetBalanceSummaryQuery query,
        string[]? rootAccountNumbers = null,
        string[]? excludedAccountNumbers = null,
        CancellationToken ct = default)
    {
        // The parent id is compared as its string form against parent_id.
        var pid = query.ParentAccountId is { } p ? $"{p}" : null;
        // Each interpolated value, including the boolean switches such as pid != null, becomes a
        // SQL parameter. An unset optional filter makes its first operand true, which disables
        // that filter: with TimestampGte null, the lower timestamp bound always passes. The inner
        // join means an account tree with no matching entries produces no row. Each row holds
        // credit and debit totals for one top-level account in one currency.
        FormattableString sql = $$"""
            WITH RECURSIVE account_tree AS (
                SELECT id, name, number, parent_id, id AS top_level_id
                FROM accounts
                WHERE
                    business_id = {{businessId}} AND
                    deleted_at IS NULL AND
                    ({{pid != null}} OR ({{pid == null}} AND {{rootAccountNumbers != null}} AND number = ANY({{rootAccountNumbers}}) AND ({{excludedAccountNumbers == null}} OR ({{excludedAccountNumbers != null}} AND number <> ALL({{excludedAccountNumbers}}))))) AND
                    ((({{pid == null}} AND parent_id IS NULL) OR ({{pid != null}} AND parent_id = {{pid}})))
                UNION ALL
                SELECT a.id, a.name, a.number, a.parent_id, at.top_level_id
                FROM accounts a
                JOIN account_tree at ON a.parent_id = at.id
                WHERE a.business_id = {{businessId}}
                AND a.deleted_at IS NULL
            )
            SELECT 
                at.top_level_id AS account_id,
                (SELECT name FROM accounts WHERE id = at.top_level_id) AS name,
                (SELECT number FROM accounts WHERE id = at.top_level_id) AS number,
                (SELECT is_transactional FROM accounts WHERE id = at.top_level_id) AS is_transactional,
                (SELECT nature FROM accounts WHERE id = at.top_level_id) AS nature,
                (SELECT parent_id FROM accounts WHERE id = at.top_level_id) AS parent_id,
                je.money_currency as currency,
                SUM(CASE WHEN je.type = 'Credit' THEN je.money_amount ELSE 0 END) AS credit,
                SUM(CASE WHEN je.type = 'Debit' THEN je.money_amount ELSE 0 END) AS debit
            FROM account_tree at
            JOIN journal_entries je ON at.id = je.account_id
            WHERE
                  ({{!query.TimestampGte.HasValue}} or je.timestamp >= {{query.TimestampGte}}) AND
                  ({{!query.TimestampLte.HasValue}} or je.timestamp <= {{query.TimestampLte}}) AND
                  ({{query.Currency == null}} or je.money_currency = {{query.Currency}}) AND
                  ({{query.ProfitCenterIds == null}} OR je.profit_center_id = ANY({{query.ProfitCenterIds}}))
            GROUP BY at.top_level_id, je.money_currency;
            """;
        // Results are sorted in memory by account number and then by currency, since the SQL has
        // no ORDER BY.
        return (await DbContext.Database
                .SqlQuery<BalanceSummaryResponse>(sql)
                .ToArrayAsync(ct))
            .OrderBy(x => x.Number)
            .ThenBy(x => x.Currency)
            .ToArray();
    }
}
