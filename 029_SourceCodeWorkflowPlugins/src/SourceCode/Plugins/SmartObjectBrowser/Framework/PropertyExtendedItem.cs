/*
 * Leaf node for one sub-part of a File, Image or HyperLink property, such as FileName or Link. The
 * part name becomes the node text. The node can be dragged and has no children or menu verbs. It
 * exposes the property, method name, list-method flag and local flag read-only, and
 * EnvironmentFieldPart wraps its environment field.
 */
using ComponentModel = System.ComponentModel;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Plugins.EnvironmentSettings;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class PropertyExtendedItem : EnvironmentPluginField
    {
        SmartProperty _property;
        bool _islistmethod;
        string _methodname;
        string _extendedpropertyname;
        bool _localSmartObject;

        /// <summary>
        /// The part name is both the node text and ExtendedPropertyName, and the image is the same
        /// one PropertyItem uses.
        /// </summary>
        public PropertyExtendedItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartProperty property, bool isListMethod, string methodName, string extendedPropertyName, bool localSmartObject)
            : base(plugin, (SourceCode.EnvironmentSettings.Client.EnvironmentField)environmentfield)
        {
            this.Text = extendedPropertyName;
            this.Image = plugin.Images["PropertyItem"];
            // Unlike its parent PropertyItem, this node can be dragged, and querying is off.
            this.AllowDrag = true;
            this.AllowQuery = false;

            this.Property = property;
            this.IsListMethod = isListMethod;
            this.MethodName = methodName;
            this.ExtendedPropertyName = extendedPropertyName;
            this.LocalSmartObject = localSmartObject;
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
                return (SmartObjectField)this.EnvironmentFieldInstance;
            }
        }
        public SmartProperty Property
        {
            get
            {
                return _property;
            }
            private set
            {
                _property = value;
            }
        }
        public bool IsListMethod
        {
            get
            {
                return _islistmethod;
            }
            private set
            {
                _islistmethod = value;
            }
        }
        public string MethodName
        {
            get
            {
                return _methodname;
            }
            private set
            {
                _methodname = value;
            }
        }
        public string ExtendedPropertyName
        {
            get
            {
                return _extendedpropertyname;
            }
            private set
            {
                _extendedpropertyname = value;
            }
        }
        /// <summary>
        /// Builds a new ArtifactLibraryFieldPart on every read, or returns null when the item has
        /// no environment field.
        /// </summary>
        public SourceCode.Workflow.Design.ArtifactLibraryFieldPart EnvironmentFieldPart
        {
            get
            {
                SourceCode.Workflow.Design.ArtifactLibraryFieldPart fieldPart = null;
                if (this.EnvironmentFieldInstance != null)
                {
                    fieldPart = new SourceCode.Workflow.Design.ArtifactLibraryFieldPart(this.EnvironmentFieldInstance);
                }
                return fieldPart;
            }
        }

        /// <summary>
        /// Empty override: no menu verbs for a sub-part.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }

        /// <summary>
        /// Empty override: sub-parts are leaves and have no children.
        /// </summary>
        protected override void OnLoadItems()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // The references are released only on explicit disposal; the boolean flags keep their
            // values.
            if (disposing)
            {
                _property = null;
                _methodname = null;
                _extendedpropertyname = null;
            }

            base.Dispose(disposing);
        }
    }
}
