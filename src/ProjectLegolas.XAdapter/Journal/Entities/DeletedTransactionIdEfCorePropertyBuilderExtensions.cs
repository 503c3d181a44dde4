/*
 * Maps an EF Core DeletedTransactionId property to a column holding its Ulid as a JSON string,
 * with EfCoreValueComparer for change tracking.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ProjectLegolas.XAdapter.Journal.Entities;

// ReSharper disable CheckNamespace
namespace ProjectLegolas.XAdapter.Journal.Entities;

public static class __DeletedTransactionIdEfCoreExtensions
{
    /// <summary>
    /// Saving an uninitialized id throws, because the converter reads Value.
    /// </summary>
    public static PropertyBuilder<DeletedTransactionId> HasVogenConversion(this PropertyBuilder<DeletedTransactionId> propertyBuilder) => propertyBuilder.HasConversion<DeletedTransactionId.EfCoreValueConverter, DeletedTransactionId.EfCoreValueComparer>();
}
