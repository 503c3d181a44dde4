/*
 * Filters, pages and sorts account queries for IQueryable entity sets, built on BaseQuery. Serial
 * is the paging key in two modes. If SerialGTE or SerialLTE is set, GetFiltered applies that range
 * and GetSkipped takes a fixed-size window. Otherwise Offset acts as a serial cursor in
 * GetFiltered, and paging falls to the base class. The explicit interface members forward to the
 * matching BaseQuery properties, so values set through IGetAccountsQuery reach the filters here.
 */
using Morabaa.X.Common.Core.DTOs.Queries;
using Morabaa.X.Common.Core.Extensions;
using ProjectLegolas.Abstractions.Accounts;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.DTOs;

public class GetAccountsQuery<TEntity, TModel> : BaseQuery<TEntity, Guid>, IGetAccountsQuery<TModel>
    where TEntity : AccountEntity
    where TModel : class, IAccount
{
    public Guid[]? Ids { get; set; }
    public Guid? BusinessId { get; set; }
    public string[]? ExternalIds { get; set; }
    public Guid? ParentId { get; set; }
    public long? SerialGTE { get; set; }
    public long? SerialLTE { get; set; }
    public string? Number { get; set; }

    DateTimeOffset? IGetAccountsQuery<TModel>.CreatedAtGTE { get => base.CreatedAtGTE; set => base.CreatedAtGTE = value; }
    DateTimeOffset? IGetAccountsQuery<TModel>.CreatedAtLTE { get => base.CreatedAtLTE; set => base.CreatedAtLTE = value; }

    string? IGetAccountsQuery<TModel>.Query { get => base.Query; set => base.Query = value; }
    int IGetAccountsQuery<TModel>.Offset { get => base.Offset; set => base.Offset = value; }
    int IGetAccountsQuery<TModel>.Limit { get => base.Limit; set => base.Limit = value; }

    public override IQueryable<TEntity> GetFiltered(IQueryable<TEntity> queryable)
    {
        // Base filters run first, then the account-specific ones narrow the result.
        queryable = base.GetFiltered(queryable);

        // A serial range replaces the Offset cursor rather than combining with it.
        if (SerialGTE != null || SerialLTE != null)
        {
            queryable = queryable
                .ConditionalWhere(SerialGTE != null, x => x.Serial >= SerialGTE!.Value)
                .ConditionalWhere(SerialLTE != null, x => x.Serial <= SerialLTE!.Value);
        }
        else
        {
            // Offset is compared to Serial, not used as a row count: Offset 500 keeps serials 501
            // and up.
            queryable = queryable.Where(x => x.Serial > Offset);
        }

        if (!string.IsNullOrWhiteSpace(Number))
            queryable = queryable.Where(x => x.Number == Number);

        if (!string.IsNullOrWhiteSpace(Query))
        {
            // Case-insensitive substring match on Name or Number, so "  AB " matches a Name of
            // "Cash ab".
            var query = Query.Trim().ToLower();
            queryable = queryable.Where(x => x.Name.ToLower().Contains(query) || x.Number.ToLower().Contains(query));
        }

        return queryable.ConditionalWhere(BusinessId != null, x => x.BusinessId == BusinessId!.Value)
            .ConditionalWhere(Ids?.Length > 0, x => Ids!.Contains(x.Id))
            .ConditionalWhere(ExternalIds?.Length > 0, x => ExternalIds!.Contains(x.ExternalId))
            .ConditionalWhere(ParentId != null, x => x.ParentId != null && x.ParentId == ParentId!.Value);
    }

    public override IQueryable<TEntity> GetSkipped(IQueryable<TEntity> queryable)
    {
        if (SerialGTE != null || SerialLTE != null)
        {
            // In range mode no rows are skipped, and a Limit of zero or less falls back to 25
            // rows.
            return queryable.Skip(0).Take(Limit > 0 ? Limit : 25);
        } 
        else
        {
            return base.GetSkipped(queryable);
        }
    }

    protected override IOrderedQueryable<TEntity> InitialSort(IQueryable<TEntity> queryable)
    {
        // Ascending Serial keeps the cursor and range filters consistent with result order.
        return queryable.OrderBy(x => x.Serial);
    }
}
