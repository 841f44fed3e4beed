/*
 * Builds a radio or checkbox group as a control tree: a div holding a ul, with one li for each
 * RadioBoxButton in Buttons, which the page parser fills from inner content because ParseChildren
 * is true. CreateChildControls pushes the group settings down to each button before adding it.
 * MultiSelect decides checkbox or radio, HideInputs is copied to each button, and Name is
 * inherited when a button has none. UniqueID and ClientID return the plain ID, so the rendered id
 * matches the ID the page set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls.Input
{
    [ParseChildren(true)]
    [ToolboxData("<{0}:RadioBox runat=server></{0}:RadioBox>")]
    public class RadioBox : System.Web.UI.WebControls.WebControl, INamingContainer
    {
        private bool _multiselect = false;
        /// <summary>
        /// Buttons is persisted as an inner property, so child tags become entries in this
        /// collection rather than child controls; they join the control tree only when
        /// CreateChildControls places them inside li wrappers.
        /// </summary>
        private RadioBoxButtonsCollection _buttons = new RadioBoxButtonsCollection();
        private ButtonSizes _buttonsSize = ButtonSizes.regular;
        private bool _hideinputs = true;

        public enum ButtonSizes
        {
            small,
            regular,
            // The rule designer's toolbox names the small size so; the same value.
            Small = small
        }

        public RadioBox()
        {
            // With OverrideUniqueID true, UniqueID returns the bare ID; setting it to false
            // restores ASP.NET's UniqueID prefixed with its naming containers.
            OverrideUniqueID = true;
        }

        [DefaultValue(false)]
        public bool Collapsed { get; set; }

        [DefaultValue("")]
        public string Name { get; set; }

        public ButtonSizes ButtonsSize
        {
            get { return _buttonsSize; }
            set { _buttonsSize = value; }
        }

        public bool MultiSelect
        {
            get { return _multiselect; }
            set { _multiselect = value; }
        }

        public bool HideInputs
        {
            get { return _hideinputs; }
            set { _hideinputs = value; }
        }

        [MergableProperty(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadioBoxButtonsCollection Buttons
        {
            get { return _buttons; }
            set { _buttons = value; }
        }

        [DefaultValue(true)]
        public bool OverrideUniqueID { get; set; }

        public override string UniqueID
        {
            get
            {
                if (OverrideUniqueID)
                {
                    return base.ID;
                }
                else
                {
                    return base.UniqueID;
                }
            }
        }

        /// <summary>
        /// ClientID ignores OverrideUniqueID and always returns ID, and the outer div's id
        /// attribute is rendered from it.
        /// </summary>
        public override string ClientID { get { return this.ID; } }

        // Render as a DIV
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }
       
      
        protected override void CreateChildControls()
        {
            // Clearing first means a repeated call rebuilds the ul from the current Buttons
            // instead of adding a second list.
            Controls.Clear();

            // When the UniqueID is overriden, for some reason ASP.Net doesn't assign a new UniqueID either
            // so ensure this module has a unique ID, even if teh developer hasn't set the ID explicitly
            if (ID == null)
            {
                ID = "radiobox-" + Guid.NewGuid().ToString();
            }

            // CssClass is assigned, not appended, so any class set on the control beforehand is
            // replaced; with Collapsed and small buttons it becomes "radiobox collapsed
            // small-buttons".
            CssClass = "radiobox";

            if (Collapsed)
            {
                CssClass += " collapsed";
            }

            // ButtonSizes.Small has the same value as small, so either name selects the
            // small-buttons class.
            if (ButtonsSize == ButtonSizes.small)
            {
                CssClass += " small-buttons";
            }

            HtmlGenericControl ul = new HtmlGenericControl("ul");
            ul.Attributes.Add("class", "input-control-group");

            Controls.Add(ul);


                foreach (RadioBoxButton button in Buttons)
                {
                    // Inherit the name from the parent if none has been set by the dev
                    if (!string.IsNullOrEmpty(Name) &&
                        string.IsNullOrEmpty(button.Name))
                    {
                        button.Name = Name;
                    }

                    // These two are assigned unconditionally, so the group's settings replace
                    // whatever each button had; Name, by contrast, is kept when the button already
                    // has one.
                    button.CheckBox = MultiSelect;
                    button.HideInput = HideInputs;

                    // Create the LI wrapper
                    HtmlGenericControl li = new HtmlGenericControl("li");
                    ul.Controls.Add(li);

                    li.Controls.Add(button);
                } 
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            // Controls is empty only before the tree is built, so this builds it on first render;
            // once the ul has been added it stays as the single child and is reused.
            if (Controls.Count == 0)
            {
                CreateChildControls();
            }

            base.RenderControl(writer);
        }
    }
}
