using System.Text.RegularExpressions;

namespace SourceCode.Workflow.Wizards.SharePoint.Common
{
    public partial class SharePointValidation
    {
        /// <summary>
        /// Returns true when a site name or host is not one SharePoint accepts: it starts with '_',
        /// ends with '.', contains ".." or holds one of the characters ~ " # % &amp; * : &lt; &gt; ? / \ { | }.
        /// As with the other expression checks, true means the value is rejected.
        /// </summary>
        public static bool EvaluateSharePointSiteExpression(string expression)
        {
            string[] regularExpressions = { "~", "\"", "#", "%", "&", @"\*", ":", "<", ">", @"\?", "/", @"\\", "{", @"\|", "}" };
            if (expression.StartsWith("_") || expression.EndsWith(".") || expression.IndexOf("..") != -1)
            {
                return true;
            }

            foreach (string value in regularExpressions)
            {
                if (Regex.IsMatch(expression, value))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
