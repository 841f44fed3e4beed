/*
 * Maps a workflow client DataType to the CLR type used for its values, as an extension method on
 * the enum.
 */
using System;
using SourceCode.Workflow.Client;
using SourceCode.Web.Api.Workflow.Models;

namespace SourceCode.Web.Api.Workflow.Utils
{
    public static class ClientWorkflowUtils
    {
        public static Type GetFrameworkType(this DataType type)
        {
            switch (type)
            {
                case DataType.TypeString:
                    return typeof(string);

                case DataType.TypeBoolean:
                    return typeof(bool);

                case DataType.TypeDate:
                    return typeof(DateTime);

                case DataType.TypeDecimal:
                    return typeof(decimal);

                case DataType.TypeDouble:
                    return typeof(double);

                case DataType.TypeInteger:
                    return typeof(int);

                case DataType.TypeLong:
                    return typeof(long);

                // Any value not matched above falls back to string, so the result is never null.
                // For example, TypeDate gives DateTime, while an unlisted type is treated like
                // TypeString.
                default:
                    return typeof(string);
            }
        }
    }
}
