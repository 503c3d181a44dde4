/*
 * Request payload for creating an account; the non-generic subclass fixes the entity type to
 * AccountEntity, and Models.Account reads it.
 */
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.DTOs;

public class AddAccountRequest : AddAccountRequest<AccountEntity>
{
}

public class AddAccountRequest<TEntity> where TEntity : AccountEntity
{
    public Guid BusinessId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ExternalId { get; set; }
    public Guid? ParentId { get; set; }
    public string? Note { get; set; }
}
