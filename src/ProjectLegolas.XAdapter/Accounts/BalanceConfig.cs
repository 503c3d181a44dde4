/*
 * Maps the Balance entity for Entity Framework Core, storing its typed id, account id and currency
 * as plain column values and indexing account, currency and net amount.
 */
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.XAdapter.Accounts;

public sealed class BalanceConfig : IEntityTypeConfiguration<Balance>
{
    public void Configure(EntityTypeBuilder<Balance> builder)
    {
        // The database generates the id on insert, and the Ignore save behavior keeps any id set
        // in code out of the insert.
        _ = builder.Property(x => x.Id).HasConversion(x => x.Value, x => BalanceId.From(x)).ValueGeneratedOnAdd().Metadata.SetBeforeSaveBehavior(Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Ignore);
        // Stored as text of at most 26 characters and rebuilt through AccountId.From when read.
        _ = builder.Property(x => x.AccountId).HasMaxLength(26).HasConversion(x => x.Value.ToString(), x => AccountId.From(x));
        _ = builder.Property(x => x.Currency).HasMaxLength(3).HasConversion(x => x.ToString(), x => Currency.From(x));
        _ = builder.HasIndex(x => x.AccountId);
        _ = builder.HasIndex(x => x.Currency);
        _ = builder.HasIndex(x => x.Net);
    }
}
