/*
 * Maps EDM function imports onto CLR types from a given assembly to describe service operations.
 * GetBindableType resolves the binding parameter of a bindable import, GetOperationParameters
 * lists the remaining parameters as name, type and nullability tuples, and GetOperationDisplayName
 * joins both into a signature-like label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Data.Edm;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    internal static class IEdmFunctionImportExtensions
    {
        internal static Type GetBindableType(this IEdmFunctionImport functionImport, Assembly assembly)
        {
            if (!functionImport.IsBindable)
            {
                return null;
            }

            // For a bindable import the first parameter is the binding parameter.
            var bindingParameter = functionImport.Parameters.FirstOrDefault();
            if (bindingParameter == null)
            {
                return null;
            }

            var bindableType = bindingParameter.Type.GetResolvedType(assembly);
            if (bindableType is null)
            {
                // An unresolvable binding parameter type throws rather than returning null, unlike
                // the two earlier cases.
                throw new ArgumentOutOfRangeException("bindingType");
            }

            return bindableType;
        }

        internal static string GetOperationDisplayName(this IEdmFunctionImport functionImport, IEnumerable<Tuple<string, Type, bool>> functionParameters, Type bindableType = null)
        {
            var operationDisplayNameBuilder = new StringBuilder(functionImport.Name);

            operationDisplayNameBuilder.Append("(");

            // The binding parameter is written first only when a bindable type is passed in and
            // the import has a parameter.
            if (!(bindableType is null))
            {
                var bindingParameter = functionImport.Parameters.FirstOrDefault();

                if (!(bindingParameter is null))
                {
                    operationDisplayNameBuilder.Append(bindableType.Name);
                    operationDisplayNameBuilder.Append(" ");
                    operationDisplayNameBuilder.Append(bindingParameter.Name);

                    if (functionParameters.Any())
                    {
                        operationDisplayNameBuilder.Append(", ");
                    }
                }
            }

            // For example, import Rate bound to Product through parameter product, with one Int32
            // parameter rating, gives Rate(Product product, Int32 rating); with neither, it gives
            // Rate().
            var currentArgumentIndex = 0;
            foreach (var operationParameter in functionParameters)
            {
                operationDisplayNameBuilder.Append(operationParameter.Item2.Name);
                operationDisplayNameBuilder.Append(" ");
                operationDisplayNameBuilder.Append(operationParameter.Item1);

                // functionParameters is enumerated again on each pass to find the last item, so no
                // comma follows it.
                if (currentArgumentIndex != functionParameters.Count() - 1)
                {
                    operationDisplayNameBuilder.Append(", ");
                }

                currentArgumentIndex++;
            }

            operationDisplayNameBuilder.Append(")");

            return operationDisplayNameBuilder.ToString();
        }

        internal static List<Tuple<string, Type, bool>> GetOperationParameters(this IEdmFunctionImport functionImport, Assembly assembly)
        {
            var isBindable = functionImport.IsBindable;

            var parameters = new List<Tuple<string, Type, bool>>();

            // Inspect each argument.
            foreach (var parameter in functionImport.Parameters)
            {
                // Every parameter, the binding one included, must resolve to a type, or the whole
                // import is reported as unsupported with null.
                var resolvedParameterType = parameter.Type.GetResolvedType(assembly);
                if (resolvedParameterType == null)
                {
                    return null;
                }

                // The first parameter of a bindable import is skipped, so the list holds only the
                // caller-supplied arguments, matching GetOperationDisplayName, which writes the
                // binding parameter itself.
                if (isBindable)
                {
                    isBindable = false;
                    continue;
                }

                // Check if the argument is an enumerable.
                if (resolvedParameterType.IsValidArrayOrEnumerable())
                {
                    // Collection-typed arguments are not supported, so any such parameter also
                    // makes the result null.
                    return null;
                }

                // Add the operation parameter.
                parameters.Add(new Tuple<string, Type, bool>(parameter.Name, resolvedParameterType, parameter.Type.IsNullable));
            }

            // Function operation parameters are supported.
            return parameters;
        }
    }
}
