/*
 * Contract for getting a repository for a given account type; the result may be null.
 */
using ProjectLegolas.Abstractions.Accounts;

namespace ProjectLegolas.XAdapter.Data;

public interface IAccountRepositoryFactory
{
    IAccountRepository<TAccount>? CreateGeneric<TAccount>() where TAccount : class, IAccount;
}
