/*
 * Stores and reads accounts through the AccountEntity set, converting with FromModel on insert,
 * ToModel on read and Map on update. Every write calls SaveChanges at once, so each call is its
 * own save. Listing casts the query to BaseQuery, which filters, sorts and pages. Updates load the
 * matching rows and copy the model values onto those tracked entities before saving. The highest
 * account number is found by ordering on length and then on text.
 */
using Microsoft.EntityFrameworkCore;
using Morabaa.X.Common.Core.DTOs.Queries;
using ProjectLegolas.Abstractions.Accounts;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.Data;

public class AccountRepository<TAccount> : IAccountRepository<TAccount> where TAccount : class, IAccount
{
    protected readonly DbContext DbContext;

    public AccountRepository(DbContext dbContext)
    {
        DbContext = dbContext;
    }

    protected DbSet<AccountEntity> Accounts => DbContext.Set<AccountEntity>();

    public void Add(TAccount account)
    {
        Accounts.Add(AccountEntity.FromModel(account));
        DbContext.SaveChanges();
    }
    public async Task AddAsync(TAccount account)
    {
        Accounts.Add(AccountEntity.FromModel(account));
        await DbContext.SaveChangesAsync().ConfigureAwait(false);
    }

    public TAccount? Find(Guid id)
        => Accounts.FirstOrDefault(x => x.Id == id)?.ToModel<TAccount>();
    public async Task<TAccount?> FindAsync(Guid id)
        => (await Accounts.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false))?.ToModel<TAccount>();

    public TAccount[] Get(IGetAccountsQuery<TAccount> query)
        => Query(query).AsEnumerable().Select(x => x.ToModel<TAccount>()).ToArray();
    public async Task<TAccount[]> GetAsync(IGetAccountsQuery<TAccount> query)
        => (await Query(query).ToArrayAsync().ConfigureAwait(false)).Select(x => x.ToModel<TAccount>()).ToArray();

    public TAccount[] Get(IEnumerable<Guid> ids)
        => WithIds(ids).AsEnumerable().Select(x => x.ToModel<TAccount>()).ToArray();
    public async Task<TAccount[]> GetAsync(IEnumerable<Guid> ids)
        => (await WithIds(ids).ToArrayAsync().ConfigureAwait(false)).Select(x => x.ToModel<TAccount>()).ToArray();

    public void Update(TAccount account) => UpdateRange([account]);
    public Task UpdateAsync(TAccount account) => UpdateRangeAsync([account]);

    public void UpdateRange(IEnumerable<TAccount> accounts)
    {
        // ToDictionary throws if two accounts share an Id; accounts with no stored row match no
        // entity and are skipped without error.
        var models = accounts.ToDictionary(x => x.Id);
        foreach (var entity in WithIds(models.Keys).AsEnumerable())
            entity.Map(models[entity.Id]);
        DbContext.SaveChanges();
    }
    public async Task UpdateRangeAsync(IEnumerable<TAccount> accounts)
    {
        var models = accounts.ToDictionary(x => x.Id);
        foreach (var entity in await WithIds(models.Keys).ToArrayAsync().ConfigureAwait(false))
            entity.Map(models[entity.Id]);
        await DbContext.SaveChangesAsync().ConfigureAwait(false);
    }

    public string? GetMaxNumber()
        => ByNumberDescending().FirstOrDefault();
    public Task<string?> GetMaxNumberAsync()
        => ByNumberDescending().FirstOrDefaultAsync();

    protected virtual IQueryable<AccountEntity> Query(IGetAccountsQuery<TAccount> query)
    {
        // The cast throws unless the query object is a BaseQuery over AccountEntity with Guid
        // keys; filtering runs before sorting, and sorting runs before skipping.
        var baseQuery = (BaseQuery<AccountEntity, Guid>)query;
        return baseQuery.GetSkipped(baseQuery.GetSorted(baseQuery.GetFiltered(Accounts)));
    }

    private IQueryable<AccountEntity> WithIds(IEnumerable<Guid> ids)
    {
        // Duplicate ids are removed before the array becomes the Contains list of the query.
        var distinctIds = ids.Distinct().ToArray();
        return Accounts.Where(x => distinctIds.Contains(x.Id));
    }

    private IQueryable<string?> ByNumberDescending()
        => Accounts.OrderByDescending(x => x.Number.Length).ThenByDescending(x => x.Number).Select(x => (string?)x.Number);
}
