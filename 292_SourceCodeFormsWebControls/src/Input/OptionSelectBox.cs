/*
 * Renders a ul container for OptionSelect items, adding the collapsed class when Collapsed is set
 * and giving the list the attribute-encoded ID. Rendering walks the control's own child collection
 * in order and emits only children that are OptionSelect; any other child produces no output. Each
 * OptionSelect writes its own li, so this class contributes only the list's opening and closing
 * tags.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls.Input
{
    [DefaultProperty("Label")]
    [ToolboxData("<{0}:OptionSelectBox runat=server></{0}:OptionSelectBox>")]
    public class OptionSelectBox : System.Web.UI.Control
    {
        private bool _collapsedList = false;
        private string _label = "";
        public enum Behaviours
        {
            Fluid,
            Full
        }

        private Behaviours _behaviour = Behaviours.Full;

        public OptionSelectBox()
        {
        }

        public OptionSelectBox(string id)
        {
            this.ID = id;
        }

        public OptionSelectBox(string id, string label)
        {
            this.ID = id;
            this.Label = label;
        }

        public OptionSelectBox(string id, string label, bool isCollapsed)
        {
            this.ID = id;
            this.Label = label;
            this.Collapsed = isCollapsed;
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public bool Collapsed
        {
            get { return _collapsedList; }
            set { _collapsedList = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public Behaviours Behaviour
        {
            get { return _behaviour; }
            set { _behaviour = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // CONTAINER
            writer.Write("<ul class=\"option-select-box");
            // With Collapsed true the class becomes "option-select-box collapsed".
            if (this.Collapsed)
            {
                writer.Write(" collapsed");
            }
            writer.Write("\"");
            // Encode potentially user-provided input
            if (!string.IsNullOrEmpty(this.ID))
            {
                writer.Write(" id=\"" + HttpUtility.HtmlAttributeEncode(this.ID) + "\"");
            }
            writer.Write(">");

            // Children render in the order they were added to Controls, and RenderControl on each
            // child still applies that child's own Visible check.
            foreach (Control o in this.Controls)
            {
                if (o is OptionSelect)
                {
                    o.RenderControl(writer);
                }
            }


            writer.Write("</ul>");
            // CONTAINER
        }
    }
}
