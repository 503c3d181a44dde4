/*
 * Builds the filtered, ordered and paged query for journal entries. GetFiltered applies the base
 * filters first. It then uses either an explicit serial range or, when no serial bound is given, a
 * cursor that keeps only entries with Serial above Offset. GetSkipped follows the same choice, and
 * InitialSort orders by Serial so both modes walk entries in serial order.
 */
using Morabaa.X.Common.Core.DTOs.Queries;
using Morabaa.X.Common.Core.Extensions;
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.DTOs;

public class GetJournalEntriesQuery : BaseQuery<JournalEntryEntity, Guid>, IGetEntriesQuery
{
    public Guid[]? Ids { get; set; }
    public string[]? ExternalIds { get; set; }
    public Guid[]? AccountIds { get; set; }
    public Guid[]? TransactionIds { get; set; }
    public long? SerialGTE { get; set; }
    public long? SerialLTE { get; set; }
    public DateTimeOffset? TimestampGTE { get; set; }
    public DateTimeOffset? TimestampLTE { get; set; }
    /// <summary>
    /// The interface's created-at bounds are stored in the inherited CreatedAtGTE and CreatedAtLTE,
    /// so setting them through either path gives the same filter.
    /// </summary>
    DateTimeOffset? IGetEntriesQuery.CreatedAtGTE { get => CreatedAtGTE; set => CreatedAtGTE = value; }
    DateTimeOffset? IGetEntriesQuery.CreatedAtLTE { get => CreatedAtLTE; set => CreatedAtLTE = value; }

    public override IQueryable<JournalEntryEntity> GetFiltered(IQueryable<JournalEntryEntity> queryable)
    {
        queryable = base.GetFiltered(queryable);

        if (SerialGTE.HasValue || SerialLTE.HasValue)
        {
            queryable = queryable
            .ConditionalWhere(SerialGTE.HasValue, x => x.Serial >= SerialGTE!.Value)
            .ConditionalWhere(SerialLTE.HasValue, x => x.Serial <= SerialLTE!.Value);
        }
        else
        {
            // With no serial bounds, Offset works as a serial cursor rather than a row count:
            // Offset 500 keeps only entries with Serial 501 or higher.
            queryable = queryable.Where(x => x.Serial > Offset);
        }

        return queryable
            .ConditionalWhere(TimestampGTE.HasValue, x => x.Timestamp >= TimestampGTE!.Value)
            .ConditionalWhere(TimestampLTE.HasValue, x => x.Timestamp <= TimestampLTE!.Value)
            .ConditionalWhere(AccountIds?.Length > 0, x => AccountIds!.Contains(x.AccountId))
            .ConditionalWhere(TransactionIds?.Length > 0, x => TransactionIds!.Contains(x.TransactionId))
            .ConditionalWhere(Ids?.Length > 0, x => Ids!.Contains(x.Id))
            .ConditionalWhere(ExternalIds?.Length > 0, x => ExternalIds!.Contains(x.ExternalId));
    }
    public override IQueryable<JournalEntryEntity> GetSkipped(IQueryable<JournalEntryEntity> queryable)
    {
        if (SerialGTE.HasValue || SerialLTE.HasValue)
        {
            return queryable
            .Skip(0)
            .Take(Limit is > 0 and <= 100 ? Limit : 25);
        }

        return base.GetSkipped(queryable);
    }
    protected override IOrderedQueryable<JournalEntryEntity> InitialSort(IQueryable<JournalEntryEntity> queryable)
        => queryable.OrderBy(x => x.Serial);
}
