using System;
using System.Configuration;

namespace SourceCode.BeltaTia
{
    /// <summary>
    /// Represents error 404 web form.
    /// </summary>
    public partial class Error404 : System.Web.UI.Page
    {
        /// <summary>
        /// Handles Load event of the Error404 web form.
        /// </summary>
        /// <param name="sender">Indicates the source of the event.</param>
        /// <param name="e">Indicates event arguments data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Gets URL of the designer based on HTMLDesignerDisabled configuration.
        /// </summary>
        /// <returns>Url address of designer.</returns>
        protected string GetDesignerURL()
        {
            // Missing setting is treated as "true"; any value other than true or false, in any
            // case, makes bool.Parse throw.
            if (!bool.Parse(ConfigurationManager.AppSettings["HTML5DesignerDisabled"] ?? "true"))
            {
                return "/workflow";
            }

            return "/designer";
        }
    }
}
