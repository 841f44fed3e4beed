using System;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common
{
    /// <summary>
    /// Search bar control used to initiate a data search.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.SearchBar.Resources.Scripts.SearchBar.js")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Common.SearchBar.Register.xml")]
    [ClientTemplate("BaseTemplate", TemplateBehaviour.Default)]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.Resources")]
    public class SearchBar : TemplatedControl
    {
        /// <summary>
        /// Backing field so that ID and ClientID return the same value, unmodified by the naming
        /// container.
        /// </summary>
        private String _id;

        /// <summary>
        /// Behaviour of the control
        /// </summary>
        public SearchBar()
            : base("div")
        {
            this.Visible = true;
            ShowSearchButton = true;
            ShowClearSearchButton = true;
        }

        /// <summary>
        /// Render the controls children in this visual tree.
        /// </summary>
        /// <param name="writer"></param>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            // The tokens are set before the null check below, so a missing template would throw
            // there rather than being skipped.
            Template template = this.GetTemplate("BaseTemplate", TemplateBehaviour.Default);

            template.SetToken("searchText", Properties.Resources.Search);
            template.SetToken("match", Properties.Resources.Match);

            if (template != null && !string.IsNullOrEmpty(template.Content))
            {
                // The class token is set only when a button is hidden; otherwise it keeps whatever
                // the template holds by default. Hiding both gives " hideSearchButton
                // hideClearSearchButton".
                if (!ShowSearchButton || !ShowClearSearchButton)
                {
                    string combinedToken = "";
                    if (!ShowSearchButton)
                    {
                        combinedToken += " hideSearchButton";
                    }
                    if (!ShowClearSearchButton)
                    {
                        combinedToken += " hideClearSearchButton";
                    }
                    template.SetToken("classToken", combinedToken);
                }
                writer.Write(template.Content);
            }

            base.RenderChildren(writer);
        }

        /// <summary>
        /// Show the search button or not.
        /// </summary>
        public bool ShowSearchButton { get; set; }

        /// <summary>
        /// Show the clear search button or not.
        /// </summary>
        public bool ShowClearSearchButton { get; set; }

        /// <summary>
        /// Show the search options or not.
        /// </summary>
        public bool ShowSearchOptions { get; set; }

        /// <summary>
        /// The ID of the control.
        /// </summary>
        public override string ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Unique client ID of the control instance.
        /// </summary>
        public override string ClientID
        {
            get
            {
                // The client id equals the raw ID, so IDs must be unique on the page or client
                // scripts will clash.
                return this.ID;
            }
        }
    }
}
