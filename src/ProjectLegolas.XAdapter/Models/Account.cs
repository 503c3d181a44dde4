/*
 * Account model that adds a Serial to the shared implementation. AccountEntity copies that Serial
 * only for this type.
 */
using ProjectLegolas.Abstractions.Accounts;
using ProjectLegolas.Implementation.Accounts;
using ProjectLegolas.XAdapter.DTOs;

namespace ProjectLegolas.XAdapter.Models;

public class Account : Implementation.Accounts.Account, IAccount
{
    public long Serial { get; set; }

    /// <summary>
    /// Required for Activator.CreateInstance in AccountEntity.ToModel.
    /// </summary>
    public Account()
    {
    }

    public Account(IAccountNumberGenerator accountNumberGenerator, AddAccountRequest request)
    {
        Id = Guid.NewGuid();
        BusinessId = request.BusinessId;
        Name = request.Name;
        ExternalId = request.ExternalId;
        ParentId = request.ParentId;
        CreatedAt = DateTimeOffset.UtcNow;
        Credits = new();
        Debits = new();
        // Synchronous number generation; Serial is not set here and stays 0.
        Number = accountNumberGenerator.Generate<Account>();
        Note = request.Note;
    }
}
