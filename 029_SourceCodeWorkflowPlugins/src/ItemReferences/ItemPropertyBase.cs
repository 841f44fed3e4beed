/*
 * Serves as the base for draggable child nodes of an item reference that cannot be renamed or
 * queried. It keeps the ItemReference and registers the collapsed and expanded images in the
 * plugin's image lists.
 */
using System.CodeDom.Compiler;
using System.Windows.Forms;
using SourceCode.Workflow.Plugins.DataBrowser;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;
using SourceCode.Workflow.ItemReferences.Base;

namespace SourceCode.Workflow.Plugins.ItemReferences
{
    public abstract class ItemPropertyBase : ObjectBrowserItem
    {
        public ItemReference ItemReference { get; private set; }

        public ItemPropertyBase(ObjectBrowserPlugin plugin, ItemReference itemReference) : base(plugin)
        {
            ItemReference = itemReference;

            AllowQuery = false;
            AllowNameEdit = false;
            AllowDrag = true;

            Helpers.EnsureImage(plugin.CollapsedImages, "ItemRefrencesSmartObjectItemCollapsed", ItemReferenceResources.MultipleValue16_21, typeof(ItemPropertyBase));
            Helpers.EnsureImage(plugin.Images, "ItemRefrencesSmartObjectItemExpanded", ItemReferenceResources.MultipleValue16_2_expand1, typeof(ItemPropertyBase));
        }

        /// <summary>
        /// Returns null when dragging is disallowed, so a subclass that turns AllowDrag off offers
        /// no drag data; otherwise it returns the persistable object clipboard format.
        /// </summary>
        public override string DragDataFormat
        {
            get
            {
                if (!AllowDrag) return null;

                return ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }
    }
}
