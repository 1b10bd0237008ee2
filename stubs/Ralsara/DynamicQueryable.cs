// Stand-in del espacio de nombres clásico System.Linq.Dynamic (paquete no servido): solo los miembros que se llaman,
// que pasan a System.Linq.Dynamic.Core.
using System.Linq;
using System.Linq.Dynamic.Core;

namespace System.Linq.Dynamic
{
    public static class DynamicQueryable
    {
        public static int Count(this IQueryable source)
        {
            return DynamicQueryableExtensions.Count(source);
        }

        /// <summary>
        /// Ordena por una cadena "Campo asc|desc[, Campo2 ...]".
        /// </summary>
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, string ordering)
        {
            return DynamicQueryableExtensions.OrderBy(source, ordering);
        }
    }
}
