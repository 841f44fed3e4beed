/*
 * Groups the single methods of a SmartObject under one browser node whose label comes from a
 * resource string. Unlike the per-method node, querying is always on. Loading the node walks the
 * supplied method collection and asks the subclass factory for one SingleMethodItem child per
 * method, passing along the same field and local flag. Failures while loading are reported in an
 * error dialog and do not leave the method. The node adds no menu verbs, and disposing it clears
 * the collection reference before base disposal.
 */
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.SmartObjects.Client;
using SourceCode.Framework;
using System;
namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class SingleMethodRootItem : EnvironmentPluginField
    {
        private bool _localSmartObject;
        private SmartMethodCollection _methodcollection;
        /// <summary>
        /// The factory supplied by subclasses. It decides the concrete type of each method child.
        /// </summary>
        protected abstract SingleMethodItem CreateSingleMethodItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartMethod method, bool localSmartObject);
        
        public SingleMethodRootItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartMethodCollection methodcollection, bool localSmartObject)
            : base(plugin, environmentfield)
        {
            Text = Resource.SmartObjectSingleMethod;
            CollapsedImage = ObjectBrowserPlugin.CollapsedImages["MethodRootItemCollapsed"];
            Image = ObjectBrowserPlugin.Images["MethodRootItem"];
            AllowDrag = false;
            // Querying stays on even for an empty collection. In that case loading adds no
            // children.
            AllowQuery = true;
            MethodCollection = methodcollection;
            LocalSmartObject = localSmartObject;
        }
               
        public SmartObjectField SOEnvironmentField
        {
            get
            {
                return EnvironmentFieldInstance as SmartObjectField;
            }
        }

        /// <summary>
        /// Both setters are private, so the collection and the flag are fixed by the constructor
        /// for the life of the node.
        /// </summary>
        public SmartMethodCollection MethodCollection { get { return _methodcollection; } private set { _methodcollection = value; } }
        public bool LocalSmartObject { get { return _localSmartObject; } private set { _localSmartObject = value; } }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            return;
        }

        protected override void OnLoadItems()
        {
            try
            {
                // A null collection throws here. The catch below turns that into an error dialog
                // instead of a crash.
                foreach (SmartMethod method in MethodCollection)
                {
                    Items.Add(CreateSingleMethodItemInstance(ObjectBrowserPlugin, SOEnvironmentField, method, LocalSmartObject));
                }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resource.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The reference is dropped before base disposal. After that, loading would fail and be
            // reported through the catch above.
            _methodcollection = null;

            base.Dispose(disposing);
        }

        public override string Description
        {
            get
            {
                return string.Empty;
            }
        }
    }
}
