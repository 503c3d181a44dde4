/*
 * Adds, finds, updates and posts journal entries to accounts, resolving a repository for the
 * account type on each call through the injected factory. Adding an account assigns its number
 * from the generator before it is stored. Posting loads every referenced account for one to three
 * account types and appends each entry in memory to the account that holds it. Only then are the
 * changed accounts written back, type by type. Synchronous and asynchronous methods follow the
 * same steps with the matching repository and generator calls.
 */
using ProjectLegolas.Abstractions.Accounts;
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.Abstractions.Transactions;

namespace ProjectLegolas.XAdapter.Data;

public class ChartOfAccounts : IChartOfAccounts
{
    /// <summary>
    /// Asked for a repository on every operation, so each call uses whatever repository the factory
    /// returns for that account type at that moment.
    /// </summary>
    protected readonly IAccountRepositoryFactory AccountRepositoryFactory;
    protected readonly IAccountNumberGenerator AccountNumberGenerator;

    public ChartOfAccounts(IAccountRepositoryFactory accountRepositoryFactory, IAccountNumberGenerator accountNumberGenerator)
    {
        AccountRepositoryFactory = accountRepositoryFactory;
        AccountNumberGenerator = accountNumberGenerator;
    }

    public virtual async Task<TAccount> AddAsync<TAccount>(TAccount account) where TAccount : class, IAccount
    {
        var repo = GetRepo<TAccount>();
        // Any Number already on the account is overwritten. The number is set before AddAsync, so
        // it is part of what the repository receives.
        account.Number = await AccountNumberGenerator.GenerateAsync<TAccount>().ConfigureAwait(false);
        await repo.AddAsync(account).ConfigureAwait(false);
        return account;
    }
    public virtual TAccount Add<TAccount>(TAccount account) where TAccount : class, IAccount
    {
        var repo = GetRepo<TAccount>();
        account.Number = AccountNumberGenerator.Generate<TAccount>();
        repo.Add(account);
        return account;
    }
    public virtual Task<TAccount?> FindAsync<TAccount>(Guid id) where TAccount : class, IAccount
        => GetRepo<TAccount>().FindAsync(id);
    public virtual TAccount? Find<TAccount>(Guid id) where TAccount : class, IAccount
        => GetRepo<TAccount>().Find(id);
    public virtual TAccount[] Get<TAccount>(IGetAccountsQuery<TAccount> query) where TAccount : class, IAccount
        => GetRepo<TAccount>().Get(query);
    /// <summary>
    /// The result is keyed by Id for lookups during posting, and a repository result with a
    /// repeated Id would make ToDictionary throw ArgumentException. Ids the repository does not
    /// return get no key, which ApplyEntries later reports as E002.
    /// </summary>
    public virtual Dictionary<Guid, TAccount> GetAccounts<TAccount>(IEnumerable<Guid> ids) where TAccount : class, IAccount
        => GetRepo<TAccount>().Get(ids).ToDictionary(x => x.Id);
    public virtual async Task<TAccount[]> GetAsync<TAccount>(IGetAccountsQuery<TAccount> query) where TAccount : class, IAccount
        => await GetRepo<TAccount>().GetAsync(query).ConfigureAwait(false);
    public virtual async Task<Dictionary<Guid, TAccount>> GetAccountsAsync<TAccount>(IEnumerable<Guid> ids) where TAccount : class, IAccount
        => (await GetRepo<TAccount>().GetAsync(ids).ConfigureAwait(false)).ToDictionary(x => x.Id);
    public virtual void Update<TAccount>(TAccount account) where TAccount : class, IAccount
        => GetRepo<TAccount>().Update(account);
    public virtual void UpdateRange<TAccount>(IEnumerable<TAccount> account) where TAccount : class, IAccount
        => GetRepo<TAccount>().UpdateRange(account);
    public virtual Task UpdateAsync<TAccount>(TAccount account) where TAccount : class, IAccount
        => GetRepo<TAccount>().UpdateAsync(account);
    public virtual Task UpdateRangeAsync<TAccount>(IEnumerable<TAccount> account) where TAccount : class, IAccount
        => GetRepo<TAccount>().UpdateRangeAsync(account);

    /// <summary>
    /// Loads the accounts named by the entries, appends every entry, then saves all loaded
    /// accounts. A missing account throws before UpdateRangeAsync, so nothing is saved, though
    /// accounts met earlier in the loop were already appended to in memory.
    /// </summary>
    public virtual async Task ApplyEntriesAsync<TAccount>(IEnumerable<IJournalEntry> entries) where TAccount : class, IAccount
    {
        // entries is enumerated here and again while applying, so it must yield the same items on
        // every pass; a one-shot sequence would be empty the second time.
        var accounts = await GetAccountsAsync<TAccount>(entries.Select(x => x.AccountId)).ConfigureAwait(false);
        ApplyEntries(entries, accounts);
        await UpdateRangeAsync(accounts.Values).ConfigureAwait(false);
    }
    /// <summary>
    /// Every AccountId is looked up in both types' repositories, since an entry does not say which
    /// type its account has.
    /// </summary>
    public virtual async Task ApplyEntriesAsync<TAccount1, TAccount2>(IEnumerable<IJournalEntry> entries) where TAccount1 : class, IAccount where TAccount2 : class, IAccount
    {
        var accounts1 = await GetAccountsAsync<TAccount1>(entries.Select(x => x.AccountId)).ConfigureAwait(false);
        var accounts2 = await GetAccountsAsync<TAccount2>(entries.Select(x => x.AccountId)).ConfigureAwait(false);
        ApplyEntries(entries, accounts1, accounts2);
        // Saving starts only after all entries are applied, with TAccount1 accounts first and
        // TAccount2 accounts second.
        await UpdateRangeAsync(accounts1.Values).ConfigureAwait(false);
        await UpdateRangeAsync(accounts2.Values).ConfigureAwait(false);
    }
    /// <summary>
    /// Three-type form of the same flow: each type is loaded for all AccountIds, entries are
    /// applied, then the types are saved in declared order.
    /// </summary>
    public virtual async Task ApplyEntriesAsync<TAccount1, TAccount2, TAccount3>(IEnumerable<IJournalEntry> entries) where TAccount1 : class, IAccount where TAccount2 : class, IAccount where TAccount3 : class, IAccount
    {
        var accounts1 = await GetAccountsAsync<TAccount1>(entries.Select(x => x.AccountId)).ConfigureAwait(false);
        var accounts2 = await GetAccountsAsync<TAccount2>(entries.Select(x => x.AccountId)).ConfigureAwait(false);
        var accounts3 = await GetAccountsAsync<TAccount3>(entries.Select(x => x.AccountId)).ConfigureAwait(false);
        ApplyEntries(entries, accounts1, accounts2, accounts3);
        await UpdateRangeAsync(accounts1.Values).ConfigureAwait(false);
        await UpdateRangeAsync(accounts2.Values).ConfigureAwait(false);
        await UpdateRangeAsync(accounts3.Values).ConfigureAwait(false);
    }

    /// <summary>
    /// Synchronous counterpart of the single-type ApplyEntriesAsync, with the same load, append and
    /// save order.
    /// </summary>
    public virtual void ApplyEntries<TAccount>(IEnumerable<IJournalEntry> entries) where TAccount : class, IAccount
    {
        var accounts = GetAccounts<TAccount>(entries.Select(x => x.AccountId));
        ApplyEntries(entries, accounts);
        UpdateRange(accounts.Values);
    }
    public virtual void ApplyEntries<TAccount1, TAccount2>(IEnumerable<IJournalEntry> entries) where TAccount1 : class, IAccount where TAccount2 : class, IAccount
    {
        var accounts1 = GetAccounts<TAccount1>(entries.Select(x => x.AccountId));
        var accounts2 = GetAccounts<TAccount2>(entries.Select(x => x.AccountId));
        ApplyEntries(entries, accounts1, accounts2);
        UpdateRange(accounts1.Values);
        UpdateRange(accounts2.Values);
    }
    public virtual void ApplyEntries<TAccount1, TAccount2, TAccount3>(IEnumerable<IJournalEntry> entries) where TAccount1 : class, IAccount where TAccount2 : class, IAccount where TAccount3 : class, IAccount
    {
        var accounts1 = GetAccounts<TAccount1>(entries.Select(x => x.AccountId));
        var accounts2 = GetAccounts<TAccount2>(entries.Select(x => x.AccountId));
        var accounts3 = GetAccounts<TAccount3>(entries.Select(x => x.AccountId));
        ApplyEntries(entries, accounts1, accounts2, accounts3);
        UpdateRange(accounts1.Values);
        UpdateRange(accounts2.Values);
        UpdateRange(accounts3.Values);
    }

    /// <summary>
    /// Throws E001 instead of returning null, so every caller can use the repository without a null
    /// check.
    /// </summary>
    protected virtual IAccountRepository<TAccount> GetRepo<TAccount>() where TAccount : class, IAccount
    {
        var repo = AccountRepositoryFactory.CreateGeneric<TAccount>();
        if (repo == null) throw new InvalidOperationException("E001: Account repository not found");
        return repo;
    }

    /// <summary>
    /// Takes a dictionary of IAccount and reports a missing account with
    /// InvalidTransactionException instead of InvalidOperationException.
    /// </summary>
    private static void ApplyEntries(IEnumerable<IJournalEntry> entries, Dictionary<Guid, IAccount> accounts)
    {
        foreach (var entry in entries)
        {
            if (!accounts.ContainsKey(entry.AccountId)) throw new InvalidTransactionException("E002: Account not found");
            accounts[entry.AccountId].Append(entry);
        }
    }
    private static void ApplyEntries<TAccount>(IEnumerable<IJournalEntry> entries, Dictionary<Guid, TAccount> accounts) where TAccount : class, IAccount
    {
        foreach (var entry in entries)
        {
            // A missing account ends the loop with E002, and entries processed before it stay
            // appended.
            if (!accounts.TryGetValue(entry.AccountId, out var account)) throw new InvalidOperationException("E002: Account not found");
            account.Append(entry);
        }
    }
    /// <summary>
    /// Each entry goes to the first dictionary holding its AccountId, checked TAccount1 then
    /// TAccount2, so an Id present in both is applied only to the TAccount1 account. Example: an
    /// entry for A in accounts1 goes to A, an entry for B only in accounts2 goes to B, and an entry
    /// for an Id in neither throws E002.
    /// </summary>
    private static void ApplyEntries<TAccount1, TAccount2>(IEnumerable<IJournalEntry> entries, Dictionary<Guid, TAccount1> accounts1, Dictionary<Guid, TAccount2> accounts2) where TAccount1 : class, IAccount where TAccount2 : class, IAccount
    {
        foreach (var entry in entries)
            if (accounts1.TryGetValue(entry.AccountId, out var account))
                account.Append(entry);
            else if (accounts2.TryGetValue(entry.AccountId, out var account2))
                account2.Append(entry);
            else
                throw new InvalidOperationException("E002: Account not found");
    }
    /// <summary>
    /// Uses the same first-match rule over three dictionaries, checked in the order TAccount1,
    /// TAccount2, TAccount3.
    /// </summary>
    private static void ApplyEntries<TAccount1, TAccount2, TAccount3>(IEnumerable<IJournalEntry> entries, Dictionary<Guid, TAccount1> accounts1, Dictionary<Guid, TAccount2> accounts2, Dictionary<Guid, TAccount3> accounts3) where TAccount1 : class, IAccount where TAccount2 : class, IAccount where TAccount3 : class, IAccount
    {
        foreach (var entry in entries)
            if (accounts1.TryGetValue(entry.AccountId, out var account))
                account.Append(entry);
            else if (accounts2.TryGetValue(entry.AccountId, out var account2))
                account2.Append(entry);
            else if (accounts3.TryGetValue(entry.AccountId, out var account3))
                account3.Append(entry);
            else
                throw new InvalidOperationException("E002: Account not found");
    }
}
