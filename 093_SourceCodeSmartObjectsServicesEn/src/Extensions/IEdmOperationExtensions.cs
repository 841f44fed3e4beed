/*
 * Describes EDM operations in terms of CLR types found in a given assembly. For bound operations
 * the first parameter is the binding parameter. GetBindableType resolves its type,
 * GetOperationParameters leaves it out of the list, and GetOperationDisplayName prints it first
 * under the bindable type's name.
 */
#region Imports

using Microsoft.OData.Edm;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

#endregion Imports

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    #region Member Classes

    internal static class IEdmOperationExtensions
    {
        #region Methods

        internal static Type GetBindableType(this IEdmOperation operation, Assembly assembly)
        {
            if (!operation.IsBound)
            {
                return null;
            }

            var parameter = operation.Parameters.FirstOrDefault();
            if (parameter == null)
            {
                return null;
            }

            // An unresolvable binding type throws instead of returning null, unlike the unbound
            // and parameterless cases above.
            var result = parameter.Type.GetResolvedType(assembly) ?? throw new ArgumentOutOfRangeException("bindingType");

            return result;
        }

        /// <summary>
        /// Builds a signature-like label. GetTotal with bindable type Order, binding parameter bp
        /// and a parameter (year, Int32) gives GetTotal(Order bp, Int32 year). With no bindable
        /// type and no parameters, it gives GetTotal().
        /// </summary>
        internal static string GetOperationDisplayName(this IEdmOperation operation, IEnumerable<Tuple<string, Type, bool>> functionParameters, Type bindableType = null)
        {
            var functionInfoBuilder = new StringBuilder(operation.Name);
            functionInfoBuilder.Append("(");

            if (bindableType != null)
            {
                var parameter = operation.Parameters.FirstOrDefault();
                if (parameter != null)
                {
                    functionInfoBuilder.Append(bindableType.Name);

                    functionInfoBuilder.Append(" ");
                    functionInfoBuilder.Append(parameter.Name);
                    if (functionParameters.Any())
                    {
                        functionInfoBuilder.Append(", ");
                    }
                }
            }

            int paramereterCounter = 0;
            foreach (var item in functionParameters)
            {
                functionInfoBuilder.Append(item.Item2.Name);

                functionInfoBuilder.Append(" ");
                functionInfoBuilder.Append(item.Item1);
                // A comma follows each item but the last. Count() enumerates functionParameters
                // again on every pass.
                if (paramereterCounter != functionParameters.Count() - 1)
                {
                    functionInfoBuilder.Append(", ");
                }

                paramereterCounter++;
            }

            functionInfoBuilder.Append(")");
            return functionInfoBuilder.ToString();
        }

        /// <summary>
        /// Gets the operation parameters.
        /// </summary>
        /// <param name="operation">The function.</param>
        /// <returns>The parameters</returns>
        internal static List<Tuple<string, Type, bool>> GetOperationParameters(this IEdmOperation operation, Assembly assembly)
        {
            bool isBoundFunction = operation.IsBound;
            var functionParameters = new List<Tuple<string, Type, bool>>();
            foreach (var operationParameter in operation.Parameters)
            {
                // Every parameter, the binding one included, must resolve, or the whole result is
                // null.
                var resolvedType = operationParameter.Type.GetResolvedType(assembly);
                if (resolvedType == null)
                {
                    return null;
                }

                // The flag is cleared after one use, so only the first parameter of a bound
                // operation is skipped.
                if (isBoundFunction)
                {
                    isBoundFunction = false;
                    continue;
                }

                if (resolvedType.IsValidArrayOrEnumerable())
                {
                    // method type is not currently supported.
                    return null;
                }

                // Each tuple holds the parameter name, its resolved CLR type and whether the EDM
                // type is nullable.
                functionParameters.Add(new Tuple<string, Type, bool>(operationParameter.Name, resolvedType, operationParameter.Type.IsNullable));
            }

            return functionParameters;
        }

        #endregion Methods
    }

    #endregion Member Classes
}
