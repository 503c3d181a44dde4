/*
 * Maps accounts and journal entries to PostgreSQL. Account names use case-insensitive citext, and
 * both entities' Serial columns get database-generated identity values. The per-currency Credits
 * and Debits dictionaries are stored as jsonb through a JSON converter.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.Data;

public class XAdapterDbContext(DbContextOptions options) : DbContext(options)
{
    private static readonly ValueConverter<Dictionary<string, decimal>, string> BalancesConverter = new(
        balances => JsonSerializer.Serialize(balances, (JsonSerializerOptions?)null),
        json => JsonSerializer.Deserialize<Dictionary<string, decimal>>(json, (JsonSerializerOptions?)null)!);

    /// <summary>
    /// Lets change tracking see edits made inside a dictionary. Two dictionaries are equal when
    /// they have the same count and every pair of one is in the other. The XOR hash does not depend
    /// on pair order, and the snapshot is a copy, so in-place changes differ from it.
    /// </summary>
    private static readonly ValueComparer<Dictionary<string, decimal>> BalancesComparer = new(
        (left, right) => left!.Count == right!.Count && !left.Except(right).Any(),
        balances => balances.Aggregate(0, (hash, x) => hash ^ HashCode.Combine(x.Key, x.Value)),
        balances => new Dictionary<string, decimal>(balances));

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.HasPostgresExtension("citext");

        modelBuilder.Entity<AccountEntity>(account =>
        {
            account.Property(x => x.Name).HasColumnType("citext");
            // The database assigns Serial; ignoring it after save keeps updates from writing it
            // back.
            account.Property(x => x.Serial).UseIdentityByDefaultColumn()
                .Metadata.SetAfterSaveBehavior(PropertySaveBehavior.Ignore);
            account.Property(x => x.Credits).HasColumnType("jsonb").HasConversion(BalancesConverter, BalancesComparer);
            account.Property(x => x.Debits).HasColumnType("jsonb").HasConversion(BalancesConverter, BalancesComparer);
        });

        modelBuilder.Entity<JournalEntryEntity>().Property(x => x.Serial).UseIdentityByDefaultColumn();
    }
}
