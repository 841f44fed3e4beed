/*
 * Renders a set of radio buttons as a ul element, giving each RadioButton child its own li. Any
 * other child control is written into whichever item is open at that point. Label is stored but
 * never written by Render, and Collapsed only adds a CSS class to the list.
 */
#region "Using Directives"

using System.ComponentModel;
using System.Web;
using System.Web.UI;

#endregion

namespace SourceCode.Forms.Web.Controls.Input
{

    /// <remarks />
    [DefaultProperty("Label"), ToolboxData("<{0}:RadioButtonGroup runat=server></{0}:RadioButtonGroup>")]
    public class RadioButtonGroup : Control
    {
        #region "Fields"

        bool _collapsedList;
        private string _label = string.Empty;

        #endregion

        #region "Constructors"

        /// <remarks />
        public RadioButtonGroup() { }
        /// <remarks />
        public RadioButtonGroup(string id)
        {
            ID = id;
        }
        /// <remarks />
        public RadioButtonGroup(string id, string label)
        {
            ID = id;
            Label = label;
        }
        /// <remarks />
        public RadioButtonGroup(string id, string label, bool collapsed)
        {
            ID = id;
            Label = label;
            Collapsed = collapsed;
        }

        #endregion

        #region "Properties"

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Collapsed
        {
            get { return _collapsedList; }
            set { _collapsedList = value; }
        }

        #endregion

        #region "Render"

        /// <summary>
        /// The first li opens before the loop, and each RadioButton after the first closes the
        /// current item and opens a new one. So non-RadioButton children stay with the preceding
        /// button or, before any button, fall into the first item. Example: children [Literal, RB1,
        /// RB2] give &lt;li&gt;Literal RB1&lt;/li&gt;&lt;li&gt;RB2&lt;/li&gt;. With no children, no
        /// li is written at all.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<ul class=\"input-control-group radio");
            if (Collapsed)
                writer.Write(" collapsed");
            writer.Write("\"");
            // The ID is written as given, and only when it is not empty.
            if (ID != "")
                writer.Write(" id=\"" + ID + "\"");
            writer.Write(">");
            if (Controls.Count > 0)
            {
                var first = true;
                writer.Write("<li>");
                foreach (Control c in Controls)
                {
                    if (c is RadioButton)
                    {
                        if (!first)
                            writer.Write("</li><li>");
                        c.RenderControl(writer);
                        first = false;
                    }
                    else
                        c.RenderControl(writer);
                }
                writer.Write("</li>");
            }
            writer.Write("</ul>");
        }

        #endregion
    }
}
