/*
 * Checks that a serial number is non-blank ASCII digits, an underscore, then more digits: "12_345"
 * passes, while "12_" and "12-345" fail.
 */
using System.Text.RegularExpressions;

namespace SourceCode.Web.Api.Workflow.Utils
{
    internal static class Validate
    {
        internal static bool IsSerialNumberFormat(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                return false;
            }

            var regex = new Regex(@"^[0-9]+_[0-9]+$");
            return regex.IsMatch(serialNumber);
        }
    }
}
