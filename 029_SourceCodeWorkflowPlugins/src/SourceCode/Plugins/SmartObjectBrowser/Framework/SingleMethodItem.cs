/*
 * Represents one SmartObject method as a node in the object browser tree. The constructor takes
 * the node text from the method's display name and uses the method icon. It turns off dragging and
 * querying, so a subclass that wants the node to expand must turn querying back on. The method and
 * the local flag are set once here and read by derived classes when they build child nodes. The
 * node adds nothing to its context menu, and disposing it drops the method reference before the
 * base class disposes.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class SingleMethodItem : EnvironmentPluginField
    {
        private SmartMethod _method;
        private bool _localSmartObject;

        public SingleMethodItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartMethod method, bool localSmartObject)
            : base(plugin, environmentfield)
        {
            // Method is assigned first, but Text is read from the method parameter itself, so a
            // null method throws here before the base state is finished.
            Method = method;
            Text = method.Metadata.DisplayName;
            Image = ObjectBrowserPlugin.Images["MethodItem"];
            AllowDrag = false;
            AllowQuery = false;
            LocalSmartObject = localSmartObject;
        }

        public bool LocalSmartObject
        {
            get
            {
                return _localSmartObject;
            }
            private set
            {
                _localSmartObject = value;
            }
        }

        public SmartObjectField SOEnvironmentField
        {
            get
            {
                // Null when the base field instance is not a SmartObjectField.
                return EnvironmentFieldInstance as SmartObjectField;
            }
        }

        public SmartMethod Method
        {
            get
            {
                return _method;
            }
            private set
            {
                _method = value;
            }
        }

        public ArtifactLibraryFieldPart EnvironmentFieldPart
        {
            get
            {
                // A new wrapper is built on every read, and the result is null when there is no
                // field instance.
                ArtifactLibraryFieldPart field = null;
                if (EnvironmentFieldInstance != null)
                    field = new ArtifactLibraryFieldPart(EnvironmentFieldInstance);

                return field;
            }
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            return;
        }

        protected override void Dispose(bool disposing)
        {
            _method = null;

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
