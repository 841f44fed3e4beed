/*
 * Builds one selectable button as a label element containing a radio or checkbox input, styled
 * spans for the caption and description, an optional icon and an optional visible input marker.
 * CreateChildControls reads the properties once, when it builds the tree, so later property
 * changes do not show unless the tree is rebuilt. RenderControl builds the tree on first render if
 * it has not been built yet. The control's ID is split in two: the original value goes to the
 * input, and the label rendered for this control takes that value plus _label, with a for
 * attribute pointing back at the input.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls.Input
{
    [ParseChildren(true)]
    [ToolboxData("<{0}:RadioBoxButton runat=server></{0}:RadioBoxButton>")]
    public class RadioBoxButton : System.Web.UI.WebControls.WebControl, INamingContainer
    {

        /// <summary>
        /// Defaults are set in the constructor because DefaultValue attributes do not initialise
        /// auto-properties. Icon gets no such assignment, so it starts null and no icon span is
        /// added until it is set.
        /// </summary>
        public RadioBoxButton()
        {
            OverrideUniqueID = true;
            Disabled = false;
            Checked = false;
            HideInput = true;
        }
        
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Label { get; set; }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Description { get; set; }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("default")]
        public string Icon { get; set; }

        [Bindable(true)]
        [DefaultValue("")]
        public string Name { get; set; }

        [Bindable(true)]
        [DefaultValue("")]
        public string Value { get; set; }

        [Bindable(true)]
        [DefaultValue(false)]
        public bool Disabled { get; set; }

        [Bindable(true)]
        [DefaultValue(false)]
        public bool Checked { get; set; }

        [Bindable(true)]
        [DefaultValue(false)]
        public bool CheckBox { get; set; }

        [Bindable(true)]
        [DefaultValue(true)]
        public bool HideInput { get; set; }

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

        public override string ClientID { get { return this.ID; } }

        /// <summary>
        /// The control renders as a label element, so a click anywhere on the button toggles the
        /// input its for attribute names.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Label; } }

        protected override void CreateChildControls()
        {
            Controls.Clear();

            // When the UniqueID is overriden, for some reason ASP.Net doesn't assign a new UniqueID either
            // so ensure this module has a unique ID, even if teh developer hasn't set the ID explicitly
            if (ID == null)
            {
                ID = "radiobox-button-" + Guid.NewGuid().ToString();
            }

            // With ID "opt" the input keeps id opt, while the control itself becomes opt_label,
            // which ClientID then renders as the label's id; for="opt" ties the two together.
            string radioButtonId = ID;
            ID = ID + "_label";

            // SETUP CLASS
            CssClass += " radiobox-button";

            // SET ATTRIBUTES
            if (Disabled)
            {
                // Disabled and Checked each appear twice: as classes on the label here, and as
                // attributes on the input below.
                CssClass += " disabled";
            }

            if (Checked)
            {
                CssClass += " checked";
            }

            Attributes.Add("for", radioButtonId);
         
            // RADIOBUTTON
            HtmlGenericControl radiobox = new HtmlGenericControl("input");
            // CheckBox, which RadioBox sets from its MultiSelect, switches the input type; the
            // same flag picks the checkbox or radio class on the visible input marker.
            radiobox.Attributes.Add("type", ((CheckBox ? "checkbox" : "radio")));
            radiobox.Attributes.Add("id", radioButtonId);
            radiobox.Attributes.Add("value", Value);
            radiobox.Attributes.Add("name", Name);
   
            if (Checked)
            {
                radiobox.Attributes.Add("checked", "checked");
            }

            if (Disabled)
            {
                radiobox.Attributes.Add("disabled", "disabled");
            }

            // MARKUP
            HtmlGenericControl buttonLeft = new HtmlGenericControl("span");
            HtmlGenericControl buttonContainer = new HtmlGenericControl("span");
            HtmlGenericControl buttonRight = new HtmlGenericControl("span");
            HtmlGenericControl buttonCaption = new HtmlGenericControl("span");
            HtmlGenericControl buttonDescription = new HtmlGenericControl("span");
            HtmlGenericControl buttonText = new HtmlGenericControl("span");

            buttonLeft.Attributes.Add("class", "radiobox-button-l");
            buttonContainer.Attributes.Add("class", "radiobox-button-c lyt-radiobox-content");
            buttonRight.Attributes.Add("class", "radiobox-button-r");
            buttonCaption.Attributes.Add("class", "radiobox-button-text");
            buttonDescription.Attributes.Add("class", "radiobox-button-desc");
            buttonText.Attributes.Add("class", "lyt-radiobox-text");

            // InnerText encodes the caption and description as text; an empty Description leaves
            // its span in place with no content.
            buttonCaption.InnerText = Label;
            if (!string.IsNullOrEmpty(Description))
            {
                buttonDescription.InnerText = Description;
            }

            // ADD NODES
            Controls.Add(radiobox);
            // The input comes first, followed by the left, centre and right spans as siblings
            // inside the label; the marker, icon and text all nest in the centre span.
            Controls.Add(buttonLeft);
            Controls.Add(buttonContainer);
            Controls.Add(buttonRight);

	        // With HideInput false, a span classed radiobox-button-input plus radio or checkbox
	        // goes first in the centre span, ahead of the icon and text.
	        if (!HideInput)
                {
                    // ADD RADIO INPUT
                    HtmlGenericControl buttonInput = new HtmlGenericControl("span");
                    buttonInput.Attributes.Add("class", "radiobox-button-input");
                    buttonInput.Attributes["class"] += " " + ((CheckBox ? "checkbox" : "radio"));
                    buttonContainer.Controls.Add(buttonInput);
		        }
	

            // Icon is added as a second class on its span, so Icon "star" gives
            // class="radiobox-button-icon star".
            if (!string.IsNullOrEmpty(Icon))
            {

                // ADD ICON
                HtmlGenericControl buttonIcon = new HtmlGenericControl("span");
                buttonIcon.Attributes.Add("class", "radiobox-button-icon");
                buttonIcon.Attributes["class"] += " " + Icon;
                buttonContainer.Controls.Add(buttonIcon);
            }

            // ADD TEXT CONTAINER + LABEL + DESCRIPTION
            buttonContainer.Controls.Add(buttonText);
            buttonText.Controls.Add(buttonCaption);
            buttonText.Controls.Add(buttonDescription);
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            // CreateChildControls appends _label to ID each time it runs, and this check skips it
            // whenever the tree already has children.
            if (Controls.Count == 0)
            {
                CreateChildControls();
            }

            base.RenderControl(writer);
        }

    }
}
