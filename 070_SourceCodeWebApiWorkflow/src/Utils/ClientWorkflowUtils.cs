using System;
using SourceCode.Workflow.Client;
using SourceCode.Web.Api.Workflow.Models;

namespace SourceCode.Web.Api.Workflow.Utils
{
    public static class ClientWorkflowUtils
    {
        /// <summary>
        /// Maps an engine data type to the CLR type used for its values.
        /// </summary>
        public static Type GetFrameworkType(this DataType type)
        {
            switch (type)
            {
                case DataType.String:
                case DataType.MLString:
                    return typeof(string);

                case DataType.Boolean:
                    return typeof(bool);

                case DataType.DateTime:
                    return typeof(DateTime);

                case DataType.Decimal:
                    return typeof(decimal);

                case DataType.Double:
                    return typeof(double);

                case DataType.Integer:
                    return typeof(int);

                case DataType.LongInteger:
                    return typeof(long);

                // Types with no explicit case, including any added later, fall back to string.
                default:
                    return typeof(string);
            }
        }
    }
}
