/*
 * Renders a toolbar button with a drop-down arrow as an anchor whose spans are, in order, left, a
 * centre with optional icon and text, a second centre holding a button-down span, and right. It
 * uses the same Description-over-Text title rule as ToolbarButton, but has no visibility flag, tab
 * index, Angular class or extra attributes. Properties only store values, which Render reads in a
 * single pass.
 */
using System.ComponentModel;
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    [ToolboxData("<{0}:ToolbarDropDownButton runat=server/>")]
    public class ToolbarDropDownButton : Control
    {
        private bool _selected;
        private bool _disabled;

        private string _text = "";
        private string _buttonClass = "";
        private string _description = "";
        /// <summary>
        /// Href defaults to javascript:; so the anchor does not navigate unless a real target is
        /// set.
        /// </summary>
        private string _href = "javascript:;";

        public ToolbarDropDownButton() { }

        public ToolbarDropDownButton(string id)
        {
            ID = id;
        }

        /// <summary>
        /// Each overload sets a longer run of ID, Text, ButtonClass, Description, Disabled and
        /// Selected; anything not passed keeps its field default.
        /// </summary>
        public ToolbarDropDownButton(string id, string buttonText)
        {
            ID = id;
            Text = buttonText;
        }


        public ToolbarDropDownButton(string id, string buttonText, string buttonClass)
        {
            ID = id;
            Text = buttonText;
            ButtonClass = buttonClass;
        }


        public ToolbarDropDownButton(string id, string buttonText, string buttonClass, string buttonDescription)
        {
            ID = id;
            Text = buttonText;
            ButtonClass = buttonClass;
            Description = buttonDescription;
        }


        public ToolbarDropDownButton(string id, string buttonText, string buttonClass, string buttonDescription, bool disabled)
        {
            ID = id;
            Text = buttonText;
            ButtonClass = buttonClass;
            Description = buttonDescription;
            Disabled = disabled;
        }


        public ToolbarDropDownButton(string id, string buttonText, string buttonClass, string buttonDescription, bool disabled, bool selected)
        {
            ID = id;
            Text = buttonText;
            ButtonClass = buttonClass;
            Description = buttonDescription;
            Disabled = disabled;
            Selected = selected;
        }


        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Text
        {
            set { _text = value; }
            get { return _text; }
        }


        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Description
        {
            set { _description = value; }
            get { return _description; }
        }


        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string ButtonClass
        {
            set { _buttonClass = value; }
            get { return _buttonClass; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
        public bool Disabled
        {
            set { _disabled = value; }
            get { return _disabled; }
        }


        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
        public bool Selected
        {
            set { _selected = value; }
            get { return _selected; }
        }


        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Href
        {
            set { _href = value; }
            get { return _href; }
        }


        /// <summary>
        /// Attributes must stay between the opening class attribute and the closing '&gt;', because
        /// each write goes straight into the anchor's start tag.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            //Start BUTTON
            writer.Write(@"<a href=""" + Href + @""" class=""toolbar-button");

            // The class list runs toolbar-button, selected, disabled, then ButtonClass; for
            // example, Disabled with ButtonClass "more" gives class="toolbar-button disabled
            // more".
            if (Selected)
                writer.Write(@" selected");

            if (Disabled)
                writer.Write(@" disabled");

            // A non-empty ButtonClass both joins the class list here and adds the button-icon span
            // inside the first centre.
            if (ButtonClass != "")
                writer.Write(@" " + ButtonClass);

            writer.Write(@"""");

            // The id attribute is written only for a non-empty ID.
            if (!string.IsNullOrEmpty(ID))
                writer.Write(" id=\"" + ID + "\"");

            // The title uses Description when set, else Text: Text "Options" with an empty
            // Description gives title="Options", and with both empty no title is written.
            if (Text != "" || Description != "")
                writer.Write(@" title=""" + ((Description != "") ? Description : Text) + @"""");

            writer.Write(@">");


            //Left of button
            writer.Write(@"<span class=""button-l""></span>");

            //Centre of button
            writer.Write(@"<span class=""button-c"">");

            //BUTTON PICTURE
            if (ButtonClass != "")
                writer.Write(@"<span class=""button-icon""></span>");

            //BUTTON DESCRIPTION
            if (Text != "")
                writer.Write(@"<span class=""button-text"">" + Text + "</span>");


            //End Center of button
            writer.Write(@"</span>");


            //Centre of drop down button
            writer.Write(@"<span class=""button-c""><span class=""button-down""></span></span>");
            //End Centre of drop down buttons


            //Right of button
            writer.Write(@"<span class=""button-r""></span>");


            //End BUTTON
            writer.Write(@"</a>");
        }
    }
}
