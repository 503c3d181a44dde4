/*
 * Supplies the PostgreSQL database shared by the test collection: TestDatabase is created once for
 * the collection, recreating the schema, and Create hands out new contexts over it.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql;
using ProjectLegolas.XAdapter.Data;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.Tests;

/// <summary>
/// A concrete subclass gives the tests a transaction type to store and query.
/// </summary>
public class TestTransaction : TransactionEntity;

public class TestDbContext(DbContextOptions options) : XAdapterDbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        // The database generates Serial for test transactions as an identity column, so saved rows
        // get increasing serials.
        modelBuilder.Entity<TestTransaction>().Property(x => x.Serial).UseIdentityByDefaultColumn();
    }
}

public class TestDatabase
{
    private readonly string _connectionString;

    public TestDatabase()
    {
        var builder = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("XADAPTER_CONNECTION_STRING")
            ?? "Host=localhost;Database=xadapter;Username=postgres;Password=postgres");
        // The suffix keeps the tests off the configured database, since the constructor deletes
        // and recreates its target.
        builder.Database += "_tests";
        _connectionString = builder.ConnectionString;
        using var db = Create();
        // Deleting and then creating gives each run an empty database with the current schema.
        db.Database.EnsureDeleted();
        db.Database.EnsureCreated();
    }

    /// <summary>
    /// Each call builds a separate context, so reads through it do not see entities tracked by
    /// another.
    /// </summary>
    public TestDbContext Create() => new(new DbContextOptionsBuilder().UseNpgsql(_connectionString).Options);
}

/// <summary>
/// One TestDatabase is created for all classes in the collection and passed to their constructors.
/// </summary>
[CollectionDefinition("PostgreSQL")]
public class PostgreSqlCollection : ICollectionFixture<TestDatabase>;
