using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using SourceCode.Forms.Management;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Rules
{
    /// <summary>
    /// Page for configuring the read-only settings of a rule action.
    /// </summary>
    [ValidateAntiXSRFToken]
    public class ReadOnly : System.Web.UI.Page
	{
        #region Declarations

        /// <summary>
        /// The rw read only grid.
        /// </summary>
        protected Grid rwReadOnlyGrid;

        #endregion Declarations

        #region Page Events

        /// <summary>
        /// Event that fires on Page Load.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

		}
        #endregion Page Events
    }
}
