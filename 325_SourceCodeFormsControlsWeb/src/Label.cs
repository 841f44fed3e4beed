using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using System.Text.RegularExpressions;
using SourceCode.Forms.Utilities;
using ControlState = SourceCode.Forms.Controls.Web.Shared.ControlState;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// The client behaviour and the text style helper scripts and resources are registered through
    /// attributes, not through HandleExtraPaths as the other controls do.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.Label.Behavior.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.Utilities.TextStyleHelper.js")]
    [ClientResources("SourceCode.Forms.Controls.Web.Properties.Label")]
    [ClientResources("SourceCode.Forms.Controls.Web.Properties.TextStyleHelper")]
    public class Label : BaseControl
    {
        #region Data Members

        /// <summary>
        /// Static and shared by every Label. It is built once by the first constructor call, so all
        /// labels use the same style flags.
        /// </summary>
        private static WebStyleBuilder _outerStyleBuilder;

        private const string _typeName = "Label";
        #endregion              


        #region Constructors

        /// <summary>
        /// Text starts empty rather than null, so the checks below see an empty string.
        /// </summary>
        public Label()
        {
            Text = String.Empty;
            if (_outerStyleBuilder == null)
            {
                _outerStyleBuilder = new WebStyleBuilder();
                _outerStyleBuilder.DoBorders = true;
                _outerStyleBuilder.DoFonts = true;
                _outerStyleBuilder.DoMargins = true;
                _outerStyleBuilder.DoPadding = true;
                _outerStyleBuilder.DoTextAlign = true;
                _outerStyleBuilder.DoVerticalAlign = true;
                _outerStyleBuilder.DoBackground = true;
            }
        }

        #endregion Constructors

        #region Client Settable Properties
        /// <summary>
        /// display text of the label control
        /// </summary>
        public string Text
        {
            get { return GetOption<string>("text", String.Empty); }
            set { SetOption<string>("text", value, String.Empty); }
        }

        /// <summary>
        /// tooltip of the label control
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// If true, super long letters can have a "break anywhere" condition.  False by default to support language translations
        /// </summary>
        public bool WrapText { get; set; }

        /// <summary>
        /// If true, we will render the text as sanitized HTML.  If false, the text will be encoded to show as pure text.
        /// If you aren't sure what to use, set it to true.
        /// </summary>
        public bool LiteralVal
        {
            get { return GetOption<bool>("literalval", true); }
            set { SetOption<bool>("literalval", value, true); }
        }

        /// <summary>
        /// If true, it behaves like LiteralVal = true and performs sanitation to avoid any XXS-scenarios.
        /// HTML rendered with LITERALVAL = true is always sanitized, so it is kept FALSE by default
        /// In a case when LITERALVAL = false, this will preserve the present behavior of not-ALLOWING any HTML to be rendered instead of a sanitized HTML.
        /// </summary>
        public virtual bool SanitizeHtml
        {
            get { return GetOption<bool>("sanitizehtml", false); }
            set { SetOption<bool>("sanitizehtml", value, false); }
        }

        /// <summary>
        /// provided by the builder to handle numbers and dates
        /// </summary>
        public string Format
        {
            get { return GetOption<string>("format", ""); }
            set { SetOption<string>("format", value, ""); }
        }

        /// <summary>
        /// used to provide special styling around the text like <sc-h1>My Title</sc-h1>
        /// </summary>
        public string TextStyle
        {
            get { return GetOption<string>("textstyle", String.Empty); }
            set { SetOption<string>("textstyle", value, String.Empty); }
        }
        #endregion Client Settable Properties

        #region Server Only Properties

        /// <summary>
        /// Client is not required to set this because the control can stringify the styles when it is time to create the client
        /// </summary>
        public string ClientStyle
        {
            get { return GetOption<string>("style", String.Empty); }
            set { SetOption<string>("style", value, String.Empty); }
        }

        /// <summary>
        /// provides a placeholder value when the control is not in the designer
        /// </summary>
        private string EmptyValue
        {
            get { return GetOption<string>("emptyvalue", String.Empty); }
            set { SetOption<string>("emptyvalue", value, String.Empty); }
        }

        /// <summary>
        /// If we set the tooltip because the text had a value, set a flag so the client knows
        /// </summary>
        private bool ValueToolTip
        {
            get { return GetOption<bool>("valueToolTip", true); }
            set { SetOption<bool>("valueToolTip", value, true); }
        }

        /// <summary>
        /// Sets the label size. It is usage is optional and mostly not typical. To set the height of a line of text, use TextStyle property instead.
        /// </summary>
        public Unit Width { get; set; }
        #endregion Server Only Properties

        internal virtual string TypeName
        {
            get { return _typeName; }
        }

        #region Overridden Methods

        /// <summary>
        /// Overridden for client server properties as well as client only properties
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // TextStyle decides the element rendered. For example, a heading style changes the tag
            // name and adds its class before the base render writes the outer element.
            Dictionary<string, string> metadata = TextStyleHelper.GetTextStyleMetaData(TextStyle);

            this.TagName = metadata["TagName"];

            string className = metadata["ClassName"];
            if (!string.IsNullOrEmpty(className))
            {
                this.CssClass.Add(className);
            }
            
            base.RenderControl(writer);            
        }

        /// <summary>
        /// overridden to handle the tooltip and set the visual attributes
        /// </summary>
        protected override void CreateChildControls()
        {
            //make sure these get set
            Format = Format;
            // Each option is assigned to itself so that values still at their defaults are written
            // out to the client settings as well.
            ClientStyle = Styles.ToXml();
            LiteralVal = LiteralVal;

            // set the title attribute
            if (!string.IsNullOrEmpty(Tooltip))
            {
                Attributes["title"] = Tooltip;
                // A tooltip set explicitly takes priority. The flag tells the client that the
                // title did not come from the label text.
                ValueToolTip = false;
            }
            else
            {
                if (!string.IsNullOrEmpty(Text))
                {
                    // For HTML text, the title is made from plain text. Script blocks are removed
                    // first, then style blocks, then any remaining tags, so the code inside them
                    // does not show up in the tooltip. The order matters: removing tags first
                    // would leave the script and style bodies behind as text.
                    if (LiteralVal)
                    {
                        // This string is to remove the script and content from the text to show in tooltip.

                        // Get rid of all script blocks and their content.
                        // This leaves us with scriptless HTML text.
                        string scriptlessHtmlText = _scriptStripper.Replace(Text, "");

                        // Get rid of all style blocks and their content.
                        // This leaves us with styleless HTML text.
                        string styleLessHtmlText = _styleStripper.Replace(scriptlessHtmlText, "");

                        // Strip off all remaining HTML.
                        // This leaves us with pure text, but it may now have multiple spaces in it.
                        Attributes["title"] = _htmlStripper.Replace(styleLessHtmlText, "");                        
                    }
                    else
                    {
                        Attributes["title"] = Text;
                    }
                    ValueToolTip = true;
                }
            }
            if (!Width.IsEmpty)
            {
                Attributes.CssStyle.Add("width", Width.ToString());
            }
            // A format taken from the default style replaces the Format option copied at the start
            // of this method.
            if (Styles != null && Styles.DefaultStyle != null && Styles.DefaultStyle.Format != null)
            {
                Format = Styles.DefaultStyle.Format.ToXml();
            }

            if (String.IsNullOrEmpty(Text))
            {
                // If there is no text for this label, keep the css class empty set
                // so it will size correctly (or not size!) within it's containing elements.
                CssClass.Add("empty");
            }

            if (WrapText)
            {
                CssClass.Add("LabelWrap");
            }

            if (State != ControlState.Popup)
            {
                // Styles are applied to the label's own attributes, except in Popup state.
                _outerStyleBuilder.SetStyles(Styles, Attributes);
            }

            // Outside the designer, an empty label shows a placeholder: "[Name]", or the type name
            // "Label" when Name is empty. The "empty" class set above works together with it for
            // sizing.
            if (State != ControlState.Designer)
            {
            // Place holder for when text is empty in Run time mode. Works together with specfic
            // css class mentioned above if not set will interfere with correct Label sizing on client.
            if (string.IsNullOrEmpty(this.Name))
                {
                    EmptyValue = TypeName;
                }
                else
                {
                    EmptyValue = "[" + Name + "]";
                }
            }

        }

        protected override void RenderContents(HtmlTextWriter writer)
        {        
            if (!String.IsNullOrEmpty(Text))
            {
                if (LiteralVal)
                {
                    // Do not allow <script> in text content.
                    if (State != ControlState.Designer && Text.ToUpper().Contains("<SCRIPT"))
                    {
                        writer.Write(Properties.Label.LabelScriptToken);
                    }
                    else
                    {
                        //sanitize the input whether in run time or design and return alllowed or allowed set of html elements
                        string sanitizedText = HtmlSanitizerHelper.Instance.Sanitize(Text);
                        writer.Write(sanitizedText);
                    }
                }
                else
                {
                    // With LiteralVal false, the text is always encoded, so any markup shows as
                    // literal characters.
                    writer.WriteEncodedText(Text);
                }                
            }
            else
            {
                // If the state is runtime, we need to show the text inside the brackets
                if (State != ControlState.Designer)
                {
                    // The placeholder is encoded because Name comes from the form definition.
                    writer.WriteEncodedText(EmptyValue);
                }
            }
        }
        #endregion Overridden Methods

        #region RegEx

        //Regular Expressions to strip HTML tags
        private static Regex _htmlStripper = new Regex(@"<[^>]*(>|$)", RegexOptions.Multiline | RegexOptions.Compiled);
        //Regular expression to strip <script> xxxx </script>
        private static Regex _scriptStripper = new Regex(@"<*.script[^>]*?>.*?<*.\/*.script*.>", RegexOptions.Compiled | RegexOptions.Singleline);
        //Regular expression to strip <style> xxxx </style>
        private static Regex _styleStripper = new Regex(@"<*.style[^>]*?>.*?<*.\/style*.>", RegexOptions.Compiled | RegexOptions.Singleline);

        #endregion RegEx
    }
}
