/*
 * Contract for storing and reading accounts of one type, each operation offered in a blocking and
 * a Task-based form, including reading the highest stored account number.
 */
using ProjectLegolas.Abstractions.Accounts;

namespace ProjectLegolas.XAdapter.Data;

public interface IAccountRepository<TAccount> where TAccount : class, IAccount
{
    void Add(TAccount account);
    Task AddAsync(TAccount account);
    TAccount? Find(Guid id);
    Task<TAccount?> FindAsync(Guid id);
    TAccount[] Get(IGetAccountsQuery<TAccount> query);
    Task<TAccount[]> GetAsync(IGetAccountsQuery<TAccount> query);
    TAccount[] Get(IEnumerable<Guid> ids);
    Task<TAccount[]> GetAsync(IEnumerable<Guid> ids);
    void Update(TAccount account);
    Task UpdateAsync(TAccount account);
    void UpdateRange(IEnumerable<TAccount> accounts);
    Task UpdateRangeAsync(IEnumerable<TAccount> accounts);
    string? GetMaxNumber();
    Task<string?> GetMaxNumberAsync();
}
