// Stand-in for Morabaa X's common library (Morabaa.X.Common.Core), which no registry serves: only the members this project calls.
using Morabaa.X.Common.Core.Entities;
using Morabaa.X.Common.Core.Extensions;

namespace Morabaa.X.Common.Core.DTOs.Queries;

public abstract class BaseQuery<TEntity, TKey> where TEntity : IGuidEntity
{
    public DateTimeOffset? CreatedAtGTE { get; set; }
    public DateTimeOffset? CreatedAtLTE { get; set; }
    public string? Query { get; set; }
    public int Offset { get; set; }
    public int Limit { get; set; } = 25;

    public virtual IQueryable<TEntity> GetFiltered(IQueryable<TEntity> queryable)
        => queryable
            .ConditionalWhere(CreatedAtGTE != null, x => x.CreatedAt >= CreatedAtGTE!.Value)
            .ConditionalWhere(CreatedAtLTE != null, x => x.CreatedAt <= CreatedAtLTE!.Value);

    public virtual IQueryable<TEntity> GetSorted(IQueryable<TEntity> queryable)
        => InitialSort(queryable);

    public virtual IQueryable<TEntity> GetSkipped(IQueryable<TEntity> queryable)
        => queryable.Take(Limit is > 0 and <= 100 ? Limit : 25);

    protected abstract IOrderedQueryable<TEntity> InitialSort(IQueryable<TEntity> queryable);
}
