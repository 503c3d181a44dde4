// Stand-in for Morabaa X's common library (Morabaa.X.Common.Core), which no registry serves: only the members this project calls.
using System.Linq.Expressions;

namespace Morabaa.X.Common.Core.Extensions;

public static class QueryableExtensions
{
    public static IQueryable<T> ConditionalWhere<T>(this IQueryable<T> queryable, bool condition, Expression<Func<T, bool>> predicate)
        => condition ? queryable.Where(predicate) : queryable;
}
