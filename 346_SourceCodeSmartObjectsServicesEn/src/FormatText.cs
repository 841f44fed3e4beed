/*
 * Replaces each non-word character with an underscore, so "Order Id-2" becomes "Order_Id_2".
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
    using System.Text.RegularExpressions;

    public static class FormatText
    {
        public static string SystemName(this string value)
        {
            string name = Regex.Replace(value, "\\W", "_");
            return name;
        }
    }
}
