/*
 * Holds a fixed, shared catalogue of action menu entries for a worklist picker, where each entry
 * pairs a reference id with a localised label from the PickerCollection resources and a CSS class.
 * The list is built once in a static initializer and read straight from the static field, so no
 * instance is needed.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack.PickerCollection
{
    /// <summary>
    /// One menu entry. In every entry below, text and title come from the same resource string, and
    /// className is worklist-action-menu-item-config- followed by a hyphenated form of referenceId.
    /// </summary>
    class ActionMenuItem
    {
        public string referenceId { get; set; }
        public string text { get; set; }
        public bool isDefault { get; set; }
        public string className { get; set; }
        public string title { get; set; }
    }
    class ActionMenuItemList
    {
        /// <summary>
        /// Public, static and mutable, so an Add or Remove anywhere changes the list every later
        /// caller in the application domain sees. All five entries have isDefault set to true.
        /// </summary>
        public static List<ActionMenuItem> menuItem = new List<ActionMenuItem>{
            new ActionMenuItem
            {
                referenceId = "release",
                text = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Release,
                title = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Release,
                isDefault = true,
                className = "worklist-action-menu-item-config-release"
            },
            new ActionMenuItem
            {
                referenceId = "sleep",
                text = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Sleep,
                title = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Sleep,
                isDefault = true,
                className = "worklist-action-menu-item-config-sleep"
            },
            new ActionMenuItem
            {
                referenceId = "redirect",
                text = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Redirect,
                title = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Redirect,
                isDefault = true,
                className = "worklist-action-menu-item-config-redirect"
            },
            new ActionMenuItem
            {
                referenceId = "share",
                text = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Share,
                title = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Share,
                isDefault = true,
                className = "worklist-action-menu-item-config-share"
            },
            new ActionMenuItem
            {
                referenceId = "viewWorkflow",
                text = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ActionMenuItemViewWorkflow,
                title = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ActionMenuItemViewWorkflow,
                isDefault = true,
                className = "worklist-action-menu-item-config-view-workflow"
            }
        };

        /// <summary>
        /// Empty constructor; the menu data lives in the static field and does not depend on any
        /// instance.
        /// </summary>
        public ActionMenuItemList()
        {
        }
    }
}
