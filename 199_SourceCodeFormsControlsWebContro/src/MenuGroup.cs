/*
 * Holds one menu group: a new group shows its header and starts with an empty Items list, so items
 * can be added at once without a null check.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Configuration.Navigation;
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public class MenuGroup : BaseMenuConfig
    {
        public MenuGroup()
        {
            this.ShowHeader = true;
            this.Items = new List<MenuItem>();
        }

        public bool ShowHeader { get; set; }

        public string DisplayText { get; set; }

        public List<MenuItem> Items { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }
    }
}
