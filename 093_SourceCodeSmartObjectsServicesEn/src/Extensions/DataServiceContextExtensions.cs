/*
 * Calls a DataServiceContext Execute overload picked at run time. GetExecuteMethod picks the
 * three-argument overload for void operations, or the generic four-argument overload closed over
 * the type GetArrayOrEnumerableElementType returns. ExecuteServiceOperation then builds an
 * argument array in that overload's order and invokes it. Both calls need the same returnType,
 * because the bool argument is added only for non-void returns. A mismatch gives an argument count
 * that MethodInfo.Invoke rejects.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    using Common.Extensions;
    using Microsoft.OData.Client;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    internal static class DataServiceContextExtensions
    {
        internal static object ExecuteServiceOperation(this DataServiceContext dataServiceContext, MethodInfo executeMethod, Uri methodUri, Type returnType, string httpMethod, BodyOperationParameter[] methodParameters)
        {
            _ = returnType ?? throw new ArgumentNullException(nameof(returnType));
            _ = methodUri ?? throw new ArgumentNullException(nameof(methodUri));
            _ = methodParameters ?? throw new ArgumentNullException(nameof(methodParameters));
            _ = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));

            var parameters = new List<object>();
            parameters.Add(methodUri);
            parameters.Add(httpMethod);

            // The bool tells Execute whether one value or a collection is expected. singleResult
            // is true unless returnType is an array or enumerable.
            if (returnType != typeof(void))
            {
                bool singleResult = !returnType.IsValidArrayOrEnumerable();
                parameters.Add(singleResult);
            }

            parameters.Add(methodParameters);
            return executeMethod.Invoke(dataServiceContext, parameters.ToArray());
        }

        internal static MethodInfo GetExecuteMethod(this DataServiceContext dataServiceContext, Type returnType)
        {
            MethodInfo executeMethod = null;

            if (returnType != typeof(void))
            {
                executeMethod = dataServiceContext.GetType().GetMethodExt("Execute", BindingFlags.Instance | BindingFlags.Public, typeof(Uri), typeof(string), typeof(bool), typeof(OperationParameter[]));
                executeMethod = executeMethod.MakeGenericMethod(returnType.GetArrayOrEnumerableElementType());
            }
            else
            {
                executeMethod = dataServiceContext.GetType().GetMethodExt("Execute", BindingFlags.Instance | BindingFlags.Public, typeof(Uri), typeof(string), typeof(OperationParameter[]));
            }

            return executeMethod;
        }
    }
}
