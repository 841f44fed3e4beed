using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.SmartObjects.Client;
using System.Resources;


namespace SourceCode.WorkSpace.Web
{
    /// <summary>
    /// Reads UI strings from the Management global resource file.
    /// <para>Ticket #: C0816.</para>
    /// </summary>
    public class UIResources
    {
        #region Public Methods

        /// <summary>
        /// Gets the string of the given key from the Management resource file
        /// </summary>
        /// <param name="Input">Key</param>
        /// <returns>string value</returns>
        public static string GetManagementResourceString(string Input)
        {
            // Any failure, such as a missing key (where ToString runs on null) or a missing
            // resource file, yields an empty string instead of an exception.
            string strValue = string.Empty;

            try
            {
                strValue = HttpContext.GetGlobalResourceObject("Management", Input).ToString();
                return strValue;
            }
            catch (MissingManifestResourceException)
            {
                strValue = string.Empty;
            }
            catch
            {
                strValue = string.Empty;
            }
            return strValue;
        }
        #endregion

    }
}
