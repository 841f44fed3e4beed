/*
 * Invokes OData service operations on a DataServiceContext through reflection. GetExecuteMethod
 * picks one of the context's public Execute overloads by the operation's return type, and
 * ExecuteServiceOperation then builds the argument array for that overload and invokes it. Both
 * calls must be given the same return type, because the argument list gains a bool only when that
 * type is not void, and an argument count that does not match the chosen overload makes Invoke
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    internal static class DataServiceContextExtensions
    {
        internal static object ExecuteServiceOperation(this DataServiceContext dataServiceContext, MethodInfo executeMethod, Uri methodUri, Type returnType, string httpMethod, BodyOperationParameter[] methodParameters)
        {
            if (returnType == null)
            {
                throw new ArgumentNullException(nameof(returnType));
            }

            if (methodUri == null)
            {
                throw new ArgumentNullException(nameof(methodUri));
            }

            if (methodParameters == null)
            {
                throw new ArgumentNullException(nameof(methodParameters));
            }

            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod));
            }

            // Arguments are added in the overload's parameter order: Uri, HTTP method, the
            // optional single-result flag, then the operation parameters.
            var args = new List<object>
            {
                methodUri,
                httpMethod,
            };

            if (returnType != typeof(void))
            {
                // True when the return type is not an array or enumerable, so the generic Execute
                // is asked for a single result rather than a sequence.
                var singleResult = !returnType.IsValidArrayOrEnumerable();
                args.Add(singleResult);
            }

            args.Add(methodParameters);

            return executeMethod.Invoke(dataServiceContext, args.ToArray());
        }

        internal static MethodInfo GetExecuteMethod(this DataServiceContext dataServiceContext, Type returnType)
        {
            MethodInfo executeMethod = null;

            if (returnType != typeof(void))
            {
                // Get execute method that returns a result.
                executeMethod = dataServiceContext.GetType().GetMethodExt(
                    "Execute",
                    BindingFlags.Public | BindingFlags.Instance,
                    typeof(Uri),
                    typeof(string),
                    typeof(bool),
                    typeof(OperationParameter[]));
                // The generic Execute is closed over the element type taken from the return type,
                // so an enumerable return type yields the type of its items.
                executeMethod = executeMethod.MakeGenericMethod(returnType.GetArrayOrEnumerableElementType());
            }
            else
            {
                // Get execute method that doesn't return a result.
                executeMethod = dataServiceContext.GetType().GetMethodExt(
                    "Execute",
                    BindingFlags.Public | BindingFlags.Instance,
                    typeof(Uri),
                    typeof(string),
                    typeof(OperationParameter[]));
            }

            return executeMethod;
        }
    }
}
