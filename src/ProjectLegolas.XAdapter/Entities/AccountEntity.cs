/*
 * Storage entity for an account, with conversions to and from IAccount models. ToModel builds a
 * model of the requested type, and Map overwrites this entity from a model. FromModel creates a
 * fresh AccountEntity. All three copy the same fields. Serial moves across only when the model is
 * the XAdapter Models.Account; other IAccount types carry no serial.
 */
using Morabaa.X.Common.Core.Entities;
using ProjectLegolas.Abstractions.Accounts;

namespace ProjectLegolas.XAdapter.Entities;

public class AccountEntity : DeletableGuidEntity
{
    public string Name { get; set; } = string.Empty;
    public string? ExternalId { get; set; }
    public Guid? ParentId { get; set; }
    public Guid BusinessId { get; set; }
    /// <summary>
    /// Ordering and cursor key used by GetAccountsQuery.
    /// </summary>
    public long Serial { get; set; }
    /// <summary>
    /// Per-key decimal totals; the entity's setters assign these dictionaries as given rather than
    /// copying them.
    /// </summary>
    public Dictionary<string, decimal> Credits { get; set; } = new();
    public Dictionary<string, decimal> Debits { get; set; } = new();
    public string Number { get; set; } = string.Empty;
    public string? Note { get; set; }

    public virtual TAccount ToModel<TAccount>() where TAccount : class, IAccount
    {
        // Activator.CreateInstance requires TAccount to have a public parameterless constructor,
        // or it throws.
        var model = Activator.CreateInstance<TAccount>();
        model.Id = Id;
        model.BusinessId = BusinessId;
        model.Name = Name;
        model.ExternalId = ExternalId;
        model.ParentId = ParentId;
        model.Credits = Credits;
        model.Debits = Debits;
        model.CreatedAt = CreatedAt;
        model.Number = Number;
        model.Note = Note;

        if (model is Models.Account serializedModel)
        {
            serializedModel.Serial = Serial;
            return model;
        }

        return model;
    }

    public virtual void Map<TAccount>(TAccount account) where TAccount : class, IAccount
    {
        Id = account.Id;
        BusinessId = account.BusinessId;
        Name = account.Name;
        ExternalId = account.ExternalId;
        ParentId = account.ParentId;
        Credits = account.Credits;
        Debits = account.Debits;
        CreatedAt = account.CreatedAt;
        Number = account.Number;
        Note = account.Note;
        // For other model types, Serial keeps its current value.
        if (account is Models.Account serializedModel)
        {
            Serial = serializedModel.Serial;
        }
    }

    /// <summary>
    /// Always returns a plain AccountEntity, even if the caller works with a subclass.
    /// </summary>
    public static AccountEntity FromModel<TAccount>(TAccount model) where TAccount : class, IAccount
    {
        var serializedModel = model as Models.Account;
        return new AccountEntity()
        {
            Id = model.Id,
            BusinessId = model.BusinessId,
            Name = model.Name,
            ExternalId = model.ExternalId,
            ParentId = model.ParentId,
            Credits = model.Credits,
            Debits = model.Debits,
            CreatedAt = model.CreatedAt,
            Serial = serializedModel?.Serial ?? 0,
            Number = model.Number,
            Note = model.Note
        };
    }
}
