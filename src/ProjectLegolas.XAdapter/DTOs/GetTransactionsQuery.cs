/*
 * Serves as the shared base query for transaction entity types and maps the interface's created-at
 * bounds onto the inherited fields. It changes paging only when a serial range is given, and
 * inherits filtering and sorting from BaseQuery or gets them from subclasses.
 */
using Morabaa.X.Common.Core.DTOs.Queries;
using Morabaa.X.Common.Core.Entities;
using Morabaa.X.Common.Core.Extensions;
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.DTOs;

public abstract class GetTransactionsQuery<TTransactionEntity> : BaseQuery<TTransactionEntity, Guid>, IGetTransactionsQuery where TTransactionEntity : TransactionEntity, IGuidEntity
{
    public Guid[]? Ids { get; set; }
    public Guid? BusinessId { get; set; }
    public string[]? ExternalIds { get; set; }
    public DateTimeOffset? TimestampGTE { get; set; }
    public DateTimeOffset? TimestampLTE { get; set; }
    public long? SerialGTE { get; set; }
    public long? SerialLTE { get; set; }
    DateTimeOffset? IGetTransactionsQuery.CreatedAtGTE { get => CreatedAtGTE; set => CreatedAtGTE = value; }
    DateTimeOffset? IGetTransactionsQuery.CreatedAtLTE { get => CreatedAtLTE; set => CreatedAtLTE = value; }
    public override IQueryable<TTransactionEntity> GetSkipped(IQueryable<TTransactionEntity> queryable)
    {
        if (SerialGTE.HasValue || SerialLTE.HasValue)
        {
            return queryable
            .Skip(0)
            .Take(Limit is > 0 and <= 100 ? Limit : 25);
        }

        return base.GetSkipped(queryable);
    }
}
