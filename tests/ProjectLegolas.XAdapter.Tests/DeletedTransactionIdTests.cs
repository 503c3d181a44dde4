/*
 * Checks the DeletedTransactionId value type through JSON, EF Core and text parsing. JSON is
 * tested both on its own and through VogenTypesFactory, which lets the id serve as a dictionary
 * key. The EF Core test reads the converter and comparer that HasVogenConversion attaches to a
 * model property, and never queries the database.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using ProjectLegolas.XAdapter.Journal.Entities;

namespace ProjectLegolas.XAdapter.Tests;

public class DeletedTransactionIdTests
{
    public class Deletion
    {
        public Guid Id { get; set; }
        public DeletedTransactionId TransactionId { get; set; }
    }

    private class DeletionContext : DbContext
    {
        /// <summary>
        /// The connection string is not used: the tests only build the model, which EF Core does
        /// without opening a connection.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseNpgsql("Host=localhost");

        protected override void OnModelCreating(ModelBuilder modelBuilder)
            => modelBuilder.Entity<Deletion>().Property(x => x.TransactionId).HasVogenConversion();
    }

    [Fact]
    public void Json_RoundTripsByAttributeAndThroughFactory()
    {
        var id = DeletedTransactionId.From(Ulid.NewUlid());
        var json = JsonSerializer.Serialize(id);
        // On its own the id serializes as a JSON string of its Value.
        Assert.Equal($"\"{id.Value}\"", json);
        Assert.Equal(id, JsonSerializer.Deserialize<DeletedTransactionId>(json));

        var options = new JsonSerializerOptions { Converters = { new VogenTypesFactory() } };
        var byKey = new Dictionary<DeletedTransactionId, int> { [id] = 1 };
        var keyed = JsonSerializer.Serialize(byKey, options);
        // With the factory the id becomes the property name, written from its ToString.
        Assert.Equal($"{{\"{id}\":1}}", keyed);
        Assert.Equal(byKey, JsonSerializer.Deserialize<Dictionary<DeletedTransactionId, int>>(keyed, options));
    }

    [Fact]
    public void EfCoreConversion_RoundTrips_AndUninitializedIdsCompareEqual()
    {
        using var db = new DeletionContext();
        var property = db.Model.FindEntityType(typeof(Deletion))!.FindProperty(nameof(Deletion.TransactionId))!;
        var converter = property.GetValueConverter()!;
        var comparer = property.GetValueComparer();
        var id = DeletedTransactionId.From(Ulid.NewUlid());

        // A round trip through the provider form must give back an equal id.
        var stored = converter.ConvertToProvider(id);
        Assert.Equal(id, converter.ConvertFromProvider(stored));
        Assert.True(comparer.Equals(id, DeletedTransactionId.Parse(id.ToString())));
        Assert.False(comparer.Equals(id, DeletedTransactionId.From(Ulid.NewUlid())));
        // The comparer follows DoCompare: an initialized id differs from default, while two
        // defaults compare equal.
        Assert.False(comparer.Equals(id, default(DeletedTransactionId)));
        Assert.True(comparer.Equals(default(DeletedTransactionId), default(DeletedTransactionId)));
    }

    [Fact]
    public void Parse_RejectsBadText()
    {
        // Bad text makes TryParse return false and Parse throw.
        Assert.False(DeletedTransactionId.TryParse("not-a-ulid", out _));
        Assert.ThrowsAny<Exception>(() => DeletedTransactionId.Parse("not-a-ulid"));
    }
}
