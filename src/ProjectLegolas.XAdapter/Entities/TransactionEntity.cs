/*
 * Abstract base holding fields shared by transaction records: business, external reference,
 * timestamp, note and serial ordering key.
 */
using Morabaa.X.Common.Core.Entities;

namespace ProjectLegolas.XAdapter.Entities;

public abstract class TransactionEntity : GuidEntity
{
    public Guid BusinessId { get; set; }
    public string? ExternalId { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    public string? Note { get; set; }
    public long Serial { get; set; }
}
