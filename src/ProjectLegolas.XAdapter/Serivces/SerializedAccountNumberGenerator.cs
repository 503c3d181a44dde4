/*
 * Issues the next account number by reading the highest existing number from the repository for
 * the account type and adding one. Generate and GenerateAsync follow the same steps and differ
 * only in how the maximum is read. A missing repository throws. A maximum that does not parse as
 * an int resets the result to the configured start.
 */
using ProjectLegolas.Abstractions.Accounts;
using ProjectLegolas.XAdapter.Data;

namespace ProjectLegolas.XAdapter.Serivces;

public class SerializedAccountNumberGenerator : IAccountNumberGenerator
{
    private readonly IAccountRepositoryFactory _accountRepositoryFactory;
    private readonly int _defaultStart;

    public SerializedAccountNumberGenerator(
        IAccountRepositoryFactory accountRepositoryFactory,
        Models.SerializedAccountNumberGeneratorConfig? config = null)
    {
        _accountRepositoryFactory = accountRepositoryFactory;
        // Without a config, the start is 1000.
        _defaultStart = config?.Start ?? 1000;
    }

    public string Generate<TAccount>() where TAccount : class, IAccount
    {
        var repository = _accountRepositoryFactory.CreateGeneric<TAccount>();

        if (repository == null) throw new Exception("No repository found for the given type.");

        // If no number exists, the start itself is parsed, so the first number is Start + 1, e.g.
        // "1001". A maximum of "1042" gives "1043". A non-numeric or out-of-int-range maximum
        // returns the start value, e.g. "1000".
        return int.TryParse(repository.GetMaxNumber() ?? _defaultStart.ToString(), out var n)
            ? (n + 1).ToString()
            : _defaultStart.ToString();
    }

    public async Task<string> GenerateAsync<TAccount>() where TAccount : class, IAccount
    {
        var repository = _accountRepositoryFactory.CreateGeneric<TAccount>();

        if (repository == null) throw new Exception("No repository found for the given type.");

        return int.TryParse(await repository.GetMaxNumberAsync() ?? _defaultStart.ToString(), out var n)
            ? (n + 1).ToString()
            : _defaultStart.ToString();
    }
}
