/*
 * Assigns command IDs to grouped object browser verbs as the collection validates them. Each group
 * has its own counter, so the verbs in a group get consecutive IDs starting at that group's base
 * command ID. Verbs that ignore groups, and items that are not ObjectBrowserVerb, go to the base
 * validation instead.
 */
using System.ComponentModel.Design;
using SourceCode.Framework;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Menu verbs that are shown for the ObjectBrowser
    /// </summary> 
    public class ObjectBrowserVerbCollection : DesignerVerbCollection
    {
        /// <summary>
        /// The counters belong to this collection instance and are never reset, so the IDs keep
        /// rising for as long as the collection lives.
        /// </summary>
        private int _counterSelectedItemVerbsGroup;
        private int _counterShowCodeGroup;
        private int _counterEventActionsGroup;
        private int _counterZoomingGroup;
        private int _counterShowGroup;
        private int _counterLabelGroup;
        private int _counterAlignGroup;
        private int _counterDynamicSubGroup;

        public ObjectBrowserVerbCollection()
        {
        }

        protected override void OnValidate(object value)
        {
            // Verbs built with an explicit CommandID have IgnoreGroup set and keep that ID
            // unchanged.
            if (((value is ObjectBrowserVerb) == false) || ((value is ObjectBrowserVerb) && (((ObjectBrowserVerb)value).IgnoreGroup == true)))
            {
                base.OnValidate(value);
                return;
            }

            // From here on, the value is a grouped ObjectBrowserVerb, and this path does not call
            // base.OnValidate.
            ObjectBrowserVerb verb = value as ObjectBrowserVerb;

            // Example: the first SelectedItemVerbsGroup1 verb gets its base ID plus 0 and the
            // second gets plus 1. A ZoomingGroup1 verb validated between them still gets its own
            // base plus 0. A GroupId that matches no case leaves Id as it was.
            switch (verb.GroupId)
            {

                case ObjectBrowserVerbGroups.SelectedItemVerbsGroup1:
                    verb.Id = StandardCommandIdentifiers.ObjectBrowserSelectedItemVerbsCtxMenuItem.ID + _counterSelectedItemVerbsGroup;
                    _counterSelectedItemVerbsGroup++;
                    break;
                case ObjectBrowserVerbGroups.ShowCodeGroup1:
                    verb.Id = StandardCommandIdentifiers.ObjectBrowserViewCodeCtxMenuItem.ID + _counterShowCodeGroup;
                    _counterShowCodeGroup++;
                    break;
                case ObjectBrowserVerbGroups.EventActionsGroup1:
                    verb.Id = StandardCommandIdentifiers.ObjectBrowserViewActionCodeCtxMenuItem.ID + _counterEventActionsGroup;
                    _counterEventActionsGroup++;
                    break;
                case ObjectBrowserVerbGroups.LabelGroup1:
                    verb.Id = StandardCommandIdentifiers.ObjectBrowserViewLabelCtxMenuItem.ID + _counterLabelGroup;
                    _counterLabelGroup++;
                    break;
                case ObjectBrowserVerbGroups.ShowGroup1:
                    verb.Id = StandardCommandIdentifiers.ObjectBrowserShowCtxMenuItem.ID + _counterShowGroup;
                    _counterShowGroup++;
                    break;
                case ObjectBrowserVerbGroups.ZoomingGroup1:
                    verb.Id = StandardCommandIdentifiers.ObjectBrowserZoomCtxMenuItem.ID + _counterZoomingGroup;
                    _counterZoomingGroup++;
                    break;
                case ObjectBrowserVerbGroups.AlignGroup1:
                    verb.Id = StandardCommandIdentifiers.ObjectBrowserAlignCtxMenuItem.ID + _counterAlignGroup;
                    _counterAlignGroup++;
                    break;

                // Dynamic verbs share one counter and count up from the dynamic base ID.
                case ObjectBrowserVerbGroups.Dynamic:
                    verb.Id = StandardCommandIdentifiers.ObjectBrowserDynamicCtxMenuItem.ID + _counterDynamicSubGroup;
                    _counterDynamicSubGroup++;
                    break;

            }
        }
    }
}
