/*
 * Builds and reshapes WCF Data Services queries whose element type is only known at run time. The
 * helpers find Queryable or DataServiceQuery methods by reflection, close them over the query's
 * ElementType, build any lambda with expression trees, and return a new query, so callers must
 * keep the returned value. FilterOnManyToAnotherRelationships chains Where calls on one of the
 * context's entity sets for the key values of a related entity, then navigates to the related
 * property through SelectOneOrMany, which picks Select or SelectMany.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    internal static class DataServiceQueryExtensions
    {
        internal static DataServiceQuery AddQueryOptions(this DataServiceQuery dataServiceQuery, Dictionary<string, string> queryOptions)
        {
            if (queryOptions == null || queryOptions.Count == 0)
            {
                return dataServiceQuery;
            }

            foreach (var queryOption in queryOptions)
            {
                // Each call returns a new query, so the result is reassigned for the next option
                // to build on.
                dataServiceQuery = dataServiceQuery.AddQueryOption(queryOption.Key, queryOption.Value);
            }

            return dataServiceQuery;
        }

        internal static DataServiceQuery Expand(this DataServiceQuery dataServiceQuery, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return dataServiceQuery;
            }

            // Get Expand method.
            var expandMethod = dataServiceQuery.GetType().GetMethod("Expand", new Type[] { typeof(string) });

            // Invoke Expression method.
            if (expandMethod != null)
            {
                // Expand(string) is looked up on the runtime query type; if it is absent the query
                // comes back unchanged, and the as cast yields null if the call returns something
                // other than a DataServiceQuery.
                dataServiceQuery = expandMethod.Invoke(dataServiceQuery, new object[] { path }) as DataServiceQuery;
            }

            // Return result.
            return dataServiceQuery;
        }
        #region Many to Another[In, Out]

        internal static DataServiceQuery FilterOnManyToAnotherRelationships(this DataServiceQuery dataServiceQuery, Method method, IEndpointFormatter endpointFormatter, DataServiceContext dataServiceContext)
        {
            if (dataServiceQuery == null)
            {
                return null;
            }

            // Without a service object for the method there is nothing to filter, and null is
            // returned, as for a null query.
            var hasList = method.GetServiceObject();
            if (hasList == null)
            {
                return null;
            }

            // Kept so the unfiltered input query can be returned when no property qualifies;
            // filteredKeys counts the Where clauses applied, for the primary key check below.
            var currentQuery = dataServiceQuery;
            var filteredKeys = 0;
            string keyPath = null;
            foreach (var entityProperty in method.GetEntityInputProperties())
            {
                // Get property type.
                var foreignKeyType = entityProperty.GetResolvedType(endpointFormatter);

                // Get property value.
                var propertyValue = entityProperty.GetFormattedValue();

                // Get property key name.
                var propertyKeyName = entityProperty.MetaData.GetKeyName();

                // Only navigate if a foreign key is specified.
                var navigationProperty =
                    dataServiceContext.GetType().GetProperties().FirstOrDefault(
                        x => x.PropertyType.GetArrayOrEnumerableElementType() == foreignKeyType.GetArrayOrEnumerableElementType());
                // A property takes part only when its resolved type is a collection, it has a
                // value and a key name, and the context exposes a property whose element type
                // matches.
                if (!foreignKeyType.IsValidArrayOrEnumerable() || propertyValue == null || string.IsNullOrEmpty(propertyKeyName) || navigationProperty == null)
                {
                    continue;
                }

                // Determine the context query.
                DataServiceQuery contextQuery = null;
                // The first qualifying property starts a new query from the context's matching
                // entity set and fixes keyPath; later ones must share that key reference and add
                // their Where clauses to the query built so far, so filters across two collections
                // are rejected.
                if (keyPath != null)
                {
                    if (entityProperty.MetaData.GetKeyReference() != keyPath)
                    {
                        throw new InvalidOperationException(Resources.MultipleCollectionFiltering_Error);
                    }

                    contextQuery = dataServiceQuery;
                }
                else
                {
                    // Invokes the context property's getter to get its entity set query; the
                    // incoming dataServiceQuery is not used as the base here.
                    contextQuery = navigationProperty.GetMethod.Invoke(dataServiceContext, null) as DataServiceQuery;
                    keyPath = entityProperty.MetaData.GetKeyReference();
                }

                // Apply the Where clause to the property value.
                dataServiceQuery = contextQuery.Where(propertyKeyName, propertyValue);
                filteredKeys++;
            }

            // No property qualified, so the original query is returned unfiltered.
            if (string.IsNullOrEmpty(keyPath))
            {
                return currentQuery;
            }

            // Ensure the correct number of keys have been filtered with only primary keys.
            var entityType = dataServiceQuery.ElementType;
            var primaryKeys = entityType.GetPrimaryKeys();
            // Every primary key must have been filtered exactly once: for an entity with a
            // two-part key, two qualifying properties give filteredKeys 2 and pass, while one
            // throws with the entity type name.
            if (primaryKeys.Count() != filteredKeys)
            {
                throw new InvalidOperationException(Resources.AllPrimaryKeysRequired_Error + " " + entityType.Name);
            }

            // Call Select or SelectMany on the property.
            return dataServiceQuery.SelectOneOrMany(keyPath);
        }
        #endregion Many to Another[In, Out]

        internal static DataServiceQuery OfType(this DataServiceQuery dataServiceQuery, Type ofType)
        {
            // Get OfType method.
            var ofTypeMethod = typeof(Queryable).GetMethodExt("OfType", BindingFlags.Public | BindingFlags.Static, typeof(IQueryable));
            // OfType is static, so the first Invoke argument is ignored and the query is passed as
            // the source; the as cast yields null if the result is not a DataServiceQuery.
            ofTypeMethod = ofTypeMethod.MakeGenericMethod(ofType);

            // Invoke OfType method.
            return ofTypeMethod.Invoke(dataServiceQuery, new object[] { dataServiceQuery }) as DataServiceQuery;
        }

        internal static DataServiceQuery Select(this DataServiceQuery dataServiceQuery, string propertyName)
        {
            // Generic expression argument types.
            var typeT = dataServiceQuery.ElementType;
            var typeS = typeT.GetProperty(propertyName).PropertyType;

            // Select must be a single property of the current type.
            if (typeS.GetGenericArguments().Any())
            {
                return null;
            }

            // Get Select method.
            var selectMethod = typeof(Queryable).GetMethodExt("Select", BindingFlags.Public | BindingFlags.Static, typeof(IQueryable<TypeExtensions.T>), typeof(Expression<Func<TypeExtensions.T, TypeExtensions.T>>));

            // Generate the lambda expression argument: Expression<Func<T, S>>.
            var funcType = typeof(Func<,>).MakeGenericType(typeT, typeS);
            var predicateParameter = Expression.Parameter(typeT, "x");
            var predicateProperty = Expression.Property(predicateParameter, propertyName);
            // Builds x => x.propertyName typed as Func<T, S>, so Select is closed over the entity
            // type and the property type.
            var predicateLambda = Expression.Lambda(funcType, predicateProperty, predicateParameter);

            // Invoke Select method.
            return selectMethod.MakeGenericMethod(typeT, typeS).Invoke(dataServiceQuery, new object[] { dataServiceQuery, predicateLambda }) as DataServiceQuery;
        }

        internal static DataServiceQuery SelectMany(this DataServiceQuery dataServiceQuery, string propertyName)
        {
            // Generic expression argument types.
            var typeT = dataServiceQuery.ElementType;
            // The first generic argument of the property type becomes the item type S, for example
            // Order for a collection of Order.
            var typeS = typeT.GetProperty(propertyName).PropertyType.GetGenericArguments();

            // SelectMany can must only be used for IEnumerable<Type> values.
            if (!typeS.Any())
            {
                return null;
            }

            // Get SelectMany method.
            var selectManyMethod = typeof(Queryable).GetMethodExt("SelectMany", BindingFlags.Public | BindingFlags.Static, typeof(IQueryable<TypeExtensions.T>), typeof(Expression<Func<TypeExtensions.T, IEnumerable<TypeExtensions.T>>>));

            // Generate the lambda expression argument: Expression<Func<T, IEnumerable<S>>>.
            var funcType = typeof(Func<,>).MakeGenericType(typeT, typeof(IEnumerable<>).MakeGenericType(typeS[0]));
            var predicateParameter = Expression.Parameter(typeT, "x");
            var predicateProperty = Expression.Property(predicateParameter, propertyName);
            var predicateLambda = Expression.Lambda(funcType, predicateProperty, predicateParameter);

            // Invoke SelectMany method.
            return selectManyMethod.MakeGenericMethod(typeT, typeS.First()).Invoke(dataServiceQuery, new object[] { dataServiceQuery, predicateLambda }) as DataServiceQuery;
        }

        /// <summary>
        /// Chooses by the same test the two methods use: a property type with generic arguments
        /// goes to SelectMany, any other to Select.
        /// </summary>
        internal static DataServiceQuery SelectOneOrMany(this DataServiceQuery dataServiceQuery, string propertyName)
            => dataServiceQuery.ElementType.GetProperty(propertyName).PropertyType.GetGenericArguments().Any()
                ? dataServiceQuery.SelectMany(propertyName)
                : dataServiceQuery.Select(propertyName);

        internal static DataServiceQuery Where(this DataServiceQuery dataServiceQuery, string propertyName, object propertyValue)
        {
            // Generic expression argument types.
            var type = dataServiceQuery.ElementType;

            // Get Where method.
            var selectMethod = typeof(Queryable).GetMethodExt("Where", BindingFlags.Public | BindingFlags.Static, typeof(IQueryable<TypeExtensions.T>), typeof(Expression<Func<TypeExtensions.T, bool>>));

            // Generate the lambda expression argument: Expression<Func<T, bool>>.
            var predicateParameter = Expression.Parameter(type, "x");
            var predicateProperty = Expression.Property(predicateParameter, propertyName);
            // Expression.Constant takes the runtime type of the value returned by ToPropertyType,
            // and Expression.Equal throws if that type does not match the property type.
            Expression predicateConstant = Expression.Constant(type.ToPropertyType(propertyName, propertyValue));
            // Builds x => x.propertyName == value, for example x => x.Id == 5, which the Where
            // call turns into an OData filter.
            var predicateLambda = Expression.Lambda(typeof(Func<,>).MakeGenericType(type, typeof(bool)), Expression.Equal(predicateProperty, predicateConstant), predicateParameter);

            // Invoke Where method.
            return selectMethod.MakeGenericMethod(type).Invoke(dataServiceQuery, new object[] { dataServiceQuery, predicateLambda }) as DataServiceQuery;
        }

        private static DataServiceQuery AddQueryOption(this DataServiceQuery dataServiceQuery, string name, object value)
        {
            if (value == null)
            {
                return dataServiceQuery;
            }

            // Any value that is not a non-empty string is skipped as well, so only string options
            // reach the query.
            if (string.IsNullOrEmpty(value as string))
            {
                return dataServiceQuery;
            }

            _ = dataServiceQuery.Expression;

            // AddQueryOption is found on the runtime query type and returns a new query, which
            // replaces the local reference.
            dataServiceQuery = dataServiceQuery.GetType().GetMethod("AddQueryOption").Invoke(dataServiceQuery, new object[] { name, value }) as DataServiceQuery;

            return dataServiceQuery;
        }
    }
}
