using System;
using System.Web.UI;

using SourceCode.Forms.Management;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Rules
{
    /// <summary>
    /// Summary description for Filter.
    /// </summary>
    [ValidateAntiXSRFToken]
    public class Filter : Page
    {
        #region Declarations

        /// <summary>
        /// The filter panel.
        /// </summary>
        protected Panel FilterPanel;

        /// <summary>
        /// The simple filter grid.
        /// </summary>
        protected Grid simpleFilterGrid;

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
