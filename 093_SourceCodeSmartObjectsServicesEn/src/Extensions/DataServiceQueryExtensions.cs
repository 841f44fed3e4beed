/*
 * Builds and reshapes OData client queries whose entity type is known only at run time. Each
 * method reads ElementType, finds a Queryable or DataServiceQuery method by reflection, closes it
 * over the runtime types and invokes it. The result is cast back to DataServiceQuery.
 * FilterOnManyToAnotherRelationships ties them together: it starts from an entity set of the
 * context, chains a Where for each qualifying key input, then projects with SelectOneOrMany.
 * Callers must keep the returned query rather than the one passed in.
 */
#region Imports

using Microsoft.OData.Client;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

#endregion Imports

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    internal static class DataServiceQueryExtensions
    {
        #region Methods

        internal static DataServiceQuery AddQueryOptions(this DataServiceQuery dataServiceQuery, Dictionary<string, string> queryOptions)
        {
            // A null or empty dictionary returns the query untouched. Otherwise pairs are applied
            // in dictionary enumeration order, and AddQueryOption drops pairs whose value is
            // skipped there.
            if (queryOptions == null || queryOptions.Count == 0)
            {
                return dataServiceQuery;
            }

            foreach (var queryOption in queryOptions)
            {
                dataServiceQuery = AddQueryOption(dataServiceQuery, queryOption.Key, queryOption.Value);
            }

            return dataServiceQuery;
        }

        /// <summary>
        /// Sets the value of expand, and returns the updated query.
        /// </summary>
        /// <param name="dataServiceQuery">data service query</param>
        /// <param name="path">Path to item.</param>
        internal static DataServiceQuery Expand(this DataServiceQuery dataServiceQuery, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return dataServiceQuery;
            }

            // Expand(string) is looked up on the runtime type of the query. If it is missing, the
            // query comes back unchanged. If the result is not a DataServiceQuery, the as cast
            // yields null.
            var expandMethod = dataServiceQuery.GetType().GetMethod("Expand", new Type[] { typeof(string) });
            if (expandMethod != null)
            {
                dataServiceQuery = expandMethod.Invoke(dataServiceQuery, new object[] { path }) as DataServiceQuery;
            }

            return dataServiceQuery;
        }

        /// <summary>
        /// Example: two collection-typed inputs keyed OrderId and LineNo, both with key reference
        /// Product, give Where(OrderId == a).Where(LineNo == b) on the matching context set, then a
        /// projection onto Product if that type has exactly two primary keys. Returns null for a
        /// null query or service object, and the query passed in when no input qualifies.
        /// </summary>
        internal static DataServiceQuery FilterOnManyToAnotherRelationships(this DataServiceQuery dataServiceQuery, Method method, IEndpointFormatter endpointFormatter, DataServiceContext dataServiceContext)
        {
            if (dataServiceQuery == null)
            {
                return null;
            }
            if (method.GetServiceObject() == null)
            {
                return null;
            }
            var entityPropertyTag = dataServiceQuery;
            int filterCount = 0;
            string forSelectMany = null;
            foreach (var property in method.GetEntityInputProperties())
            {
                var value = property.GetResolvedType(endpointFormatter);
                var filter = property.GetFormattedValue();
                var propertyName = property.MetaData.GetKeyName();

                // The first context property with the same element type as the input is taken as
                // the entity set that a new query starts from.
                var nextQuery = dataServiceContext.GetType().GetProperties().FirstOrDefault(x => x.PropertyType.GetArrayOrEnumerableElementType()
                    == value.GetArrayOrEnumerableElementType());

                if (value.IsValidArrayOrEnumerable() && filter != null &&
                    !string.IsNullOrEmpty(propertyName) && nextQuery != null)
                {
                    DataServiceQuery tempQuery = null;
                    // Only one key reference is allowed. A qualifying input with a different
                    // reference throws; one with the same reference adds its Where to the query
                    // built so far.
                    if (forSelectMany != null && property.MetaData.GetKeyReference() != forSelectMany)
                    {
                        throw new InvalidOperationException(Properties.Resources.MultipleCollectionFiltering_Error);
                    }
                    else if (forSelectMany != null)
                    {
                        tempQuery = dataServiceQuery;
                    }
                    else
                    {
                        // The first qualifying input replaces the incoming query with one read
                        // from the context property getter. It records its key reference as the
                        // property to project onto at the end.
                        tempQuery = nextQuery.GetMethod.Invoke(dataServiceContext, null) as DataServiceQuery;
                        forSelectMany = property.MetaData.GetKeyReference();
                    }

                    dataServiceQuery = Where(tempQuery, propertyName, filter);
                    filterCount++;
                }
            }

            if (string.IsNullOrEmpty(forSelectMany))
            {
                return entityPropertyTag;
            }

            // Each primary key of the filtered type must be matched by one Where. For keys OrderId
            // and LineNo, a single filter gives 1 != 2 and throws with the type name appended.
            if (dataServiceQuery.ElementType.GetPrimaryKeys().Count() != filterCount)
            {
                throw new InvalidOperationException(Properties.Resources.AllPrimaryKeysRequired_Error + " " + dataServiceQuery.ElementType.Name);
            }

            return dataServiceQuery.SelectOneOrMany(forSelectMany);
        }

        internal static DataServiceQuery OfType(this DataServiceQuery dataServiceQuery, Type ofType)
        {
            // OfType is static, so Invoke ignores its target and the query is passed as the only
            // argument.
            return typeof(Queryable).GetMethodExt("OfType", BindingFlags.Static | BindingFlags.Public, typeof(IQueryable)).

                MakeGenericMethod(ofType).Invoke(dataServiceQuery, new object[] { dataServiceQuery }) as DataServiceQuery;
        }

        internal static DataServiceQuery Select(this DataServiceQuery dataServiceQuery, string propertyName)
        {
            Type elementType = dataServiceQuery.ElementType;
            Type resultType = elementType.GetProperty(propertyName).PropertyType;
            // A property type with generic arguments, such as a collection, returns null here;
            // SelectOneOrMany routes those types to SelectMany instead.
            if (resultType.GetGenericArguments().Any())
            {
                return null;
            }

            var surveysMethod = typeof(Queryable).GetMethodExt("Select", BindingFlags.Static | BindingFlags.Public, typeof(IQueryable<TypeExtensions.T>), typeof(Expression<Func<TypeExtensions.T, TypeExtensions.T>>));
            Type delegateType = typeof(Func<,>).MakeGenericType(elementType, resultType);
            ParameterExpression paramExp = Expression.Parameter(elementType, "x");
            MemberExpression propertyExp = Expression.Property(paramExp, propertyName);
            LambdaExpression lambdaSelectExp = Expression.Lambda(delegateType, propertyExp, paramExp);

            return surveysMethod.MakeGenericMethod(elementType, resultType).Invoke(dataServiceQuery, new object[] { dataServiceQuery, lambdaSelectExp }) as DataServiceQuery;
        }

        internal static DataServiceQuery SelectMany(this DataServiceQuery dataServiceQuery, string propertyName)
        {
            Type elementType = dataServiceQuery.ElementType;
            // The first generic argument is taken as the item type. For propertyName Lines of type
            // Collection<Line>, this gives SelectMany(x => x.Lines) yielding Line. A non-generic
            // property returns null.
            Type[] propertyArguments = elementType.GetProperty(propertyName).PropertyType.GetGenericArguments();
            if (!propertyArguments.Any())
            {
                return null;
            }

            Type delegateType = typeof(Func<,>).MakeGenericType(elementType, typeof(IEnumerable<>).MakeGenericType(propertyArguments[0]));
            MethodInfo selectManyMethod = typeof(Queryable).
                GetMethodExt("SelectMany", BindingFlags.Static | BindingFlags.Public, typeof(IQueryable<TypeExtensions.T>), typeof(Expression<Func<TypeExtensions.T, IEnumerable<TypeExtensions.T>>>));
            ParameterExpression paramExp = Expression.Parameter(elementType, "x");
            MemberExpression propertyExp = Expression.Property(paramExp, propertyName);
            LambdaExpression lambdaSelectExp = Expression.Lambda(delegateType, propertyExp, paramExp);

            return selectManyMethod.MakeGenericMethod(elementType, propertyArguments[0]).
                Invoke(dataServiceQuery, new object[] { dataServiceQuery, lambdaSelectExp }) as DataServiceQuery;
        }

        internal static DataServiceQuery SelectOneOrMany(this DataServiceQuery dataServiceQuery, string propertyName)
        {
            // Routing on generic arguments matches the null checks in Select and SelectMany, so
            // neither hits its null return from here.
            if (dataServiceQuery.ElementType.GetProperty(propertyName).PropertyType.GetGenericArguments().Any())
            {
                return dataServiceQuery.SelectMany(propertyName);
            }

            return dataServiceQuery.Select(propertyName);
        }

        internal static DataServiceQuery Where(this DataServiceQuery dataServiceQuery, string propertyName, object propertyValue)
        {
            Type elementType = dataServiceQuery.ElementType;
            var whereMethod = typeof(Queryable).GetMethodExt("Where", BindingFlags.Static | BindingFlags.Public, typeof(IQueryable<TypeExtensions.T>), typeof(Expression<Func<TypeExtensions.T, bool>>));
            ParameterExpression paramExp = Expression.Parameter(elementType, "x");
            MemberExpression propertyExp = Expression.Property(paramExp, propertyName);
            // The value is converted by ToPropertyType before it becomes a constant.
            // Expression.Equal throws if the property type and the constant's type cannot be
            // compared.
            var convertedValue = TypeExtensions.ToPropertyType(elementType, propertyName, propertyValue);
            var selectExp = Expression.Constant(convertedValue);
            // The predicate is x => x.propertyName == value. For Id and a converted 5, Where keeps
            // only entities whose Id is 5.
            LambdaExpression lambdaExp = Expression.Lambda(typeof(Func<,>).MakeGenericType(elementType, typeof(bool)), Expression.Equal(propertyExp, selectExp), paramExp);

            return whereMethod.MakeGenericMethod(elementType).Invoke(dataServiceQuery, new object[] { dataServiceQuery, lambdaExp }) as DataServiceQuery;
        }

        /// <summary>
        /// Adds a query option, and returns the updated query.
        /// </summary>
        /// <param name="dataServiceQuery">data service query</param>
        /// <param name="name">Name of the option</param>
        /// <param name="value">value to set</param>
        private static DataServiceQuery AddQueryOption(this DataServiceQuery dataServiceQuery, string name, object value)
        {
            if (value == null)
            {
                return dataServiceQuery;
            }

            // Any non-string value also returns here, because the as cast gives null for it.
            if (string.IsNullOrEmpty(value as string))
            {
                // There is a bug - cannot set an empty query string using AddQueryOption - this happens if filter is empty (meaning get all)
                return dataServiceQuery;
            }

            var expr = dataServiceQuery.Expression;

            // The method is found by name on the runtime type and invoked with the name and value.
            // It returns the query that carries the option.
            dataServiceQuery = dataServiceQuery.GetType().GetMethod("AddQueryOption").Invoke(dataServiceQuery, new object[] { name, value }) as DataServiceQuery;
            return dataServiceQuery;
        }

        #endregion Methods
    }
}
