/*
 * Maps each SoType value to the full name of a .NET type, given as a string.
 * MethodParameterExtensions uses it to fill a parameter's Type alongside its SoType.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Extensions
{
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    internal static  class SoTypeExtensions
    {
        public static string GetNetType(this SoType type)
        {
            switch (type)
            {
                // Guid and AutoGuid both map to System.Guid, and Number and Autonumber both map to
                // System.Int64.
                case SoType.Guid:
                    return "System.Guid";

                case SoType.Number:
                    return "System.Int64";

                // Decimal maps to System.Double rather than System.Decimal.
                case SoType.Decimal:
                    return "System.Double";

                case SoType.DateTime:
                    return "System.DateTime";

                // Memo, MultiValue, Image, Text, File, Default and HyperLink all map to
                // System.String.
                case SoType.Memo:
                    return "System.String";

                case SoType.AutoGuid:
                    return "System.Guid";

                case SoType.MultiValue:
                    return "System.String";

                case SoType.Image:
                    return "System.String";

                case SoType.Text:
                    return "System.String";

                case SoType.File:
                    return "System.String";

                case SoType.Autonumber:
                    return "System.Int64";

                case SoType.Default:
                    return "System.String";

                case SoType.HyperLink:
                    return "System.String";

                case SoType.YesNo:
                    return "System.Bool";

                // Any SoType not listed above also falls back to System.String.
                default:
                    return "System.String";
            }
        }
    }
}
