/*
 * Renders a toolbar as a div with an inner toolbar-wrapper div that holds its child controls. The
 * id comes from ToolbarID when set and falls back to ID, and the class list joins toolbar with
 * hidden and an alignment class. Alignment is a plain setting here, but ToolbarGroup overwrites it
 * with BottomAligned on the last visible toolbar of a group of three or more before rendering it.
 */
using System.ComponentModel;
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    [ToolboxData("<{0}:Toolbar runat=server></{0}:Toolbar>")]
    public class Toolbar : Control
    {
        private string _toolbarId = "";
        /// <summary>
        /// Defaults to Standalone, the zero value, which adds no alignment class.
        /// </summary>
        private Alignments _alignment;
        private bool _hidden;

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string ToolbarID
        {
            set { _toolbarId = value; }
            get { return _toolbarId; }
        }


        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public Alignments Alignment
        {
            set { _alignment = value; }
            get { return _alignment; }
        }


        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public bool Hidden
        {
            set { _hidden = value; }
            get { return _hidden; }
        }


        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(@"<div");

            // ToolbarID takes precedence over ID; with both empty, no id attribute is written.
            if (ToolbarID != "")
                writer.Write(@" id=""" + ToolbarID + @"""");
            else if (ID != "")
                writer.Write(@" id=""" + ID + @"""");

            writer.Write(@" class=""toolbar");

            // Hidden only adds a CSS class; the toolbar and its children are still rendered, and
            // ToolbarGroup leaves hidden toolbars out of its count.
            if (Hidden)
                writer.Write(@" hidden");

            // Standalone and any unlisted value add nothing; only the two aligned values add a
            // class.
            switch (Alignment)
            {
                case Alignments.TopAligned:
                    writer.Write(@" top-aligned");
                    break;
                case Alignments.BottomAligned:
                    writer.Write(@" bottom-aligned");
                    break;
            }

            writer.Write(@""">");

            writer.Write(@"<div class=""toolbar-wrapper"">");

            RenderChildren(writer);

            writer.Write(@"</div></div>");
        }


        public Toolbar() { }


        public enum Alignments
        {
            /// <summary>
            /// Standalone toolbar.
            /// </summary>
            Standalone = 0,
            /// <summary>
            /// Toolbar aligned at top with other toolbars inside a toolbar group.
            /// </summary>
            TopAligned = 1,
            /// <summary>
            /// Toolbar aligned at bottom with other toolbars inside a toolbar group.
            /// </summary>
            BottomAligned = 2
        }
    }
}
