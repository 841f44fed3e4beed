// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Microsoft.SharePoint.Client
{
    public static class ClientObjectQueryableExtension
    {
        public static IQueryable<T> Include<T>(this IQueryable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return Call(clientObjects, (MethodInfo)MethodBase.GetCurrentMethod(), retrievals);
        }

        public static IQueryable<T> IncludeWithDefaultProperties<T>(this IQueryable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return Call(clientObjects, (MethodInfo)MethodBase.GetCurrentMethod(), retrievals);
        }

        private static IQueryable<T> Call<T>(IQueryable<T> clientObjects, MethodInfo method, Expression<Func<T, object>>[] retrievals)
        {
            return clientObjects.Provider.CreateQuery<T>(Expression.Call(method.MakeGenericMethod(typeof(T)), clientObjects.Expression,
                Expression.NewArrayInit(typeof(Expression<Func<T, object>>), retrievals.Select(r => (Expression)Expression.Quote(r)))));
        }
    }
}
