/*
 * Contract for producing an account number for a given account type, blocking or Task-based.
 */
namespace ProjectLegolas.Abstractions.Accounts;

public interface IAccountNumberGenerator
{
    string Generate<TAccount>() where TAccount : class, IAccount;
    Task<string> GenerateAsync<TAccount>() where TAccount : class, IAccount;
}
