/*
 * Serves as the base tree item for a SmartObject whose children are its method groups. On load it
 * reads the SmartObject once and adds at most two grouping nodes: one for the ordinary methods and
 * one for the list methods. Subclasses build each node through the two abstract factories.
 * Querying is disabled at construction for definitions marked inconsistent, and dragging is always
 * off.
 */
using System;

using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.SmartObjects.Authoring;

using fwResource = SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources.Resource;
#region Designer Verb Setting

using SourceCode.Framework;
using System.Windows.Forms;

#endregion

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class SmartObjectItemQueryMethod : SmartObjectItem
    {
        #region Abstract Methods

        /// <summary>
        /// Each factory receives the plugin, the environment field, the matching method collection
        /// and the local flag passed to this item's constructor.
        /// </summary>
        protected abstract SingleMethodRootItem CreateSingleMethodRootItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartMethodCollection methodcollection, bool localSmartObject);

        protected abstract ListMethodRootItem CreateListMethodRootItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartListMethodCollection listmethodcollection, bool localSmartObject);

        #endregion

        #region Constructors
        public SmartObjectItemQueryMethod(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject)
            : base(plugin, environmentfield, smartobjectdefinition, localSmartObject)
        {
            // Inconsistent is read only here, so such an item never loads children through
            // OnLoadItems unless AllowQuery is changed later.
            AllowQuery = !this.soDefinition.Inconsistent;
            AllowDrag = false;
        }

        #endregion

        #region Events

        protected override void OnLoadItems()
        {
            if (AllowQuery)
            {
                SmartObject quSO = null;
                try
                {
                    quSO = SmartObject;

                    // An empty collection yields no node. A SmartObject with three methods and no
                    // list methods therefore gets exactly one child, the single-method root.
                    if (quSO.Methods.Count > 0)
                    {
                        Items.Add(CreateSingleMethodRootItemInstance(ObjectBrowserPlugin, SOEnvironmentField, quSO.Methods, LocalSmartObject));
                    }

                    if (quSO.ListMethods.Count > 0)
                    {
                        Items.Add(CreateListMethodRootItemInstance(ObjectBrowserPlugin, SOEnvironmentField, quSO.ListMethods, LocalSmartObject));
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including reading SmartObject, is reported in an error box
                    // owned by the plugin's window. Nodes added before the failure stay in Items.
                    ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, fwResource.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
                }
                finally
                {
                    quSO = null;
                }
            }
        }
        #endregion
    }
}
