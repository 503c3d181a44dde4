/*
 * Hands out a new account repository of any account type over the shared DbContext; it always
 * returns one, never null.
 */
using Microsoft.EntityFrameworkCore;
using ProjectLegolas.Abstractions.Accounts;

namespace ProjectLegolas.XAdapter.Data;

public class AccountRepositoryFactory(DbContext dbContext) : IAccountRepositoryFactory
{
    public IAccountRepository<TAccount>? CreateGeneric<TAccount>() where TAccount : class, IAccount
        => new AccountRepository<TAccount>(dbContext);
}
