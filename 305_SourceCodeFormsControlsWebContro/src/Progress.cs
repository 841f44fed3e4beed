/*
 * Renders a progress widget as a div tagged with a data-widget attribute, which the listed client
 * scripts can look for. Every configurable property is read and written through GetOption and
 * SetOption under a string key with a default value. When child controls are built, the outer
 * element gets a fixed height and the configured width, and its content is wrapped in a panel.
 * Only in the deployed state and Metro mode is that panel filled with five step literals made from
 * the MetroStep template. Rendering keeps the control visible and applies the isvisible option
 * only while its attributes are written.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// CreateStep fetches the MetroStep template named here to build each step.
    /// </summary>
    [ClientTemplate("MetroStep", TemplateBehaviour.Replace)]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Resources.Install.Register.xml")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.ProgressWidget_Metro.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.ProgressWidget.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.ProgressType.js")]
    public class ProgressControl : TemplatedControl
    {
        /// <summary>
        /// This name is written into the data-widget attribute by the constructor.
        /// </summary>
        private const String WidgetName = "SFCProgress";
        /// <summary>
        /// The height is fixed and does not depend on Width; CreateChildControls writes both into
        /// the inline style.
        /// </summary>
        private const String Height = "50px";
        /// <summary>
        /// The tag name div is passed to the base constructor.
        /// </summary>
        public ProgressControl() : base("div")
        {
            this.Attributes.Add("data-widget", WidgetName);
        }

        protected override void CreateChildControls()
        {
            // Reads the hidden Width property, which is backed by options. With nothing set, the
            // style is "height:50px;width:100%;".
            this.Attributes.Add("style", String.Format("height:{0};width:{1};", Height, this.Width.ToString()));
            
            var panel = new PanelInternal();
            panel.CssClass = "stylewrapper";
            
            // In any other state or mode, including Breadcrumb, the panel is added with no step
            // markup.
            if (this.State == ControlState.Deployed && this.Mode == UsageMode.Metro)
            {
                var Metrocontainer = new HtmlGenericControl("div");
                Metrocontainer.Attributes.Add("class", "container metro");
                panel.Controls.Add(Metrocontainer);
                // The count is fixed, so step 1 is marked first, step 5 is marked last and steps 2
                // to 4 get an empty position.
                Int32 numsteps = 5;
                for (Int32 i = 1; i <= numsteps; i++)
                {
                    Metrocontainer.Controls.Add(CreateStep(i, numsteps));
                }
            }
            this.Controls.Add(panel);
            base.CreateChildControls();
        }
        /// <summary>
        /// Fills the position and title tokens of the MetroStep template and returns its Literal.
        /// For index 3 of 5, position is "" and title is "Step 3". Because index 1 is tested first,
        /// a single-step run of length 1 would be marked first, not last.
        /// </summary>
        private LiteralControl CreateStep(Int32 index, Int32 length)
        {
            var template = this.GetTemplate("MetroStep");
            if (index == 1)
            {
                template.SetToken("position", "first");
            }
            else if (index == length)
            {
                template.SetToken("position", "last");
            }
            else
            {
                // Middle steps still get the token set, to an empty string, so every step sets
                // both tokens.
                template.SetToken("position", "");
            }
            template.SetToken("title", "Step " + index);
            return template.Literal;
        }

        /// <summary>
        /// Visible is forced to true here, so the visibility option does not act before
        /// RenderAttributes.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            this.Visible = true;
            base.OnPreRender(e);
        }

        protected override void RenderAttributes(HtmlTextWriter writer)
        {
            // The isvisible option is in force only while base.RenderAttributes runs. Visible is
            // then reset to true.
            this.Visible = this.GetOption("isvisible", true);
            base.RenderAttributes(writer);
            this.Visible = true;
        }

        /// <summary>
        /// Hides the inherited Width so the value lives in the option store, with 100 percent as
        /// the default.
        /// </summary>
        public new Unit Width
        {
            get
            {
                return this.GetOption("width", new Unit(100, UnitType.Percentage));
            }
            set
            {
                this.SetOption("width", value, new Unit(100, UnitType.Percentage));
            }
        }
        /// <summary>
        /// This and the following string properties default to an empty string. Each getter and
        /// setter uses the same key.
        /// </summary>
        public String AssociationSO
        {
            get
            {
                return this.GetOption("associationSO", String.Empty);
            }
            set
            {
                this.SetOption("associationSO", value, String.Empty);
            }
        }

        public String AssociationMethod
        {
            get
            {
                return this.GetOption("associationMethod", String.Empty);
            }
            set
            {
                this.SetOption("associationMethod", value, String.Empty);
            }
        }

        public String AssociatedJoinProperty
        {
            get
            {
                return this.GetOption("associatedJoinProperty", String.Empty);
            }
            set
            {
                this.SetOption("associatedJoinProperty", value, String.Empty);
            }
        }

        /// <summary>
        /// An empty literal is used as the default here, which is the same value as String.Empty.
        /// </summary>
        public String DefaultSOProperty
        {
            get
            {
                return this.GetOption("DefaultSOProperty", "");
            }
            set
            {
                this.SetOption("DefaultSOProperty", value, "");
            }
        }

        /// <summary>
        /// Smart Object from when the list will be filled with  options.
        /// </summary>
        public String DisplaySO
        {
            get
            {
                return this.GetOption("displaySO", String.Empty);
            }
            set
            {
                this.SetOption("displaySO", value, String.Empty);
            }
        }

        /// <summary>
        /// Method from Smart Object to retrieve all the options
        /// </summary>
        public String DisplayMethod
        {
            get
            {
                return this.GetOption("displayMethod", String.Empty);
            }
            set
            {
                this.SetOption("displayMethod", value, String.Empty);
            }
        }

        /// <summary>
        /// Property in Related SO to join these two sources together
        /// </summary>
        public String DisplayJoinProperty
        {
            get
            {
                return this.GetOption("displayJoinProperty", String.Empty);
            }
            set
            {
                this.SetOption("displayJoinProperty", value, String.Empty);
            }
        }

        /// <summary>
        /// Template of how the list should be display. For example it can
        /// be a template as "{PeopleList.FirstName} {PeopleList.LastName}"
        /// By using {} pattern the names in the parenthesis need to be names of
        /// properties/fields from the Related SO.
        /// </summary>
        public String DisplayTemplate
        {
            get
            {
                return this.GetOption("displayTemplate", String.Empty);
            }
            set
            {
                this.SetOption("displayTemplate", value, String.Empty);
            }
        }

        public String ValueProperty
        {
            get
            {
                return this.GetOption("valueProperty", String.Empty);
            }
            set
            {
                this.SetOption("valueProperty", value, String.Empty);
            }
        }

        public String DataSourceType
        {
            get
            {
                return this.GetOption("dataSourceType", string.Empty);
            }
            set
            {
                this.SetOption("dataSourceType", value, string.Empty);
            }
        }

        public String FixedListItems
        {
            get
            {
                return this.GetOption("FixedListItems", String.Empty);
            }
            set
            {
                this.SetOption("FixedListItems", value, String.Empty);
            }
        }

        /// <summary>
        /// Defaults to true when no option has been stored.
        /// </summary>
        public Boolean IsEnabled
        {
            get
            {
                return this.GetOption("isEnabled", true);
            }
            set
            {
                this.SetOption("isEnabled", value, true);
            }
        }

        /// <summary>
        /// This key differs in case from the isvisible key read in RenderAttributes.
        /// </summary>
        public Boolean IsVisible
        {
            get
            {
                return this.GetOption("isVisible", true);
            }
            set
            {
                this.SetOption("isVisible", value, true);
            }
        }

        /// <summary>
        /// Unlike IsEnabled and IsVisible, this defaults to false.
        /// </summary>
        public Boolean UserSelectable
        {
            get
            {
                return this.GetOption("userSelectable", false);
            }
            set
            {
                this.SetOption("userSelectable", value, false);
            }
        }

        /// <summary>
        /// Stored under selectedId with an empty default.
        /// </summary>
        public String SelectedID
        {
            get
            {
                return this.GetOption("selectedId", String.Empty);
            }
            set
            {
                this.SetOption("selectedId", value, String.Empty);
            }
        }

        /// <summary>
        /// Stored under inProgressId with an empty default.
        /// </summary>
        public String InProgressID
        {
            get
            {
                return this.GetOption("inProgressId", String.Empty);
            }
            set
            {
                this.SetOption("inProgressId", value, String.Empty);
            }
        }

        /// <summary>
        /// Defaults to -1.
        /// </summary>
        public Int32 TabIndex
        {
            get
            {
                return this.GetOption("tabIndex", -1);
            }
            set
            {
                this.SetOption("tabIndex", value, -1);
            }
        }
        /// <summary>
        /// Defaults to Metro, so a deployed control with no stored mode still builds the five
        /// steps.
        /// </summary>
        public UsageMode Mode
        {
            get
            {
                return this.GetOption("mode", UsageMode.Metro);
            }
            set
            {
                this.SetOption("mode", value, UsageMode.Metro);
            }
        }
    }
    
    /// <summary>
    /// Metro is the only value this file's code tests. Breadcrumb leads to an empty panel on the
    /// server side.
    /// </summary>
    public enum UsageMode
    {
        Metro,
        Breadcrumb
    }
}
