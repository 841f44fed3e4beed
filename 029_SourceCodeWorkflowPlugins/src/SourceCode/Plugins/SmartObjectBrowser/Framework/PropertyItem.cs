/*
 * Represents one SmartObject property in the browser tree. The constructor takes the node text
 * from the property's display name and turns on querying only for File, Image and HyperLink
 * properties. On expansion, OnLoadItems adds two sub-part children through an abstract factory:
 * FileName and Content for File and Image, and Display and Link for HyperLink. The method name,
 * list-method flag and local flag are stored so they can be passed to those children.
 */
using System;
using ComponentModel = System.ComponentModel;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Plugins.EnvironmentSettings;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class PropertyItem : EnvironmentPluginField
    {
        SmartProperty _property;
        bool _islistmethod;
        string _methodname;
        bool _localSmartObject;

        /// <summary>
        /// Subclasses choose the concrete child type; extendedPropertyName receives one of the four
        /// fixed part names used in OnLoadItems.
        /// </summary>
        protected abstract PropertyExtendedItem CreatePropertyExtendedItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartProperty property, bool isListMethod, string methodName, string extendedPropertyName, bool localSmartObject);

        /// <summary>
        /// property is dereferenced straight away for its metadata and type, so it must not be
        /// null.
        /// </summary>
        public PropertyItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartProperty property, bool isListMethod, string methodName, bool localSmartObject)
            : base(plugin, (SourceCode.EnvironmentSettings.Client.EnvironmentField)environmentfield)
        {
            this.Text = property.Metadata.DisplayName;
            this.Image = plugin.Images["PropertyItem"];

            // The property node itself cannot be dragged, while its sub-part children can.
            this.AllowDrag = false;

            // AllowQuery is true for exactly the three types that OnLoadItems gives children, so
            // this switch and the one in OnLoadItems must stay in step.
            switch (property.Type)
            {
                case SmartObjects.Client.PropertyType.File:
                case SmartObjects.Client.PropertyType.Image:
                case SmartObjects.Client.PropertyType.HyperLink:
                    {
                        this.AllowQuery = true;
                        break;
                    }
                default:
                    {
                        this.AllowQuery = false;
                        break;
                    }
            }

            this.Property = property;
            this.IsListMethod = isListMethod;
            this.MethodName = methodName;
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
        /// <summary>
        /// Internal, unlike the public one on PropertyExtendedItem; returns null without an
        /// environment field, and otherwise a new part on each read.
        /// </summary>
        internal SourceCode.Workflow.Design.ArtifactLibraryFieldPart EnvironmentFieldPart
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
        /// Empty override: no context menu verbs for a property.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }

        protected override void OnLoadItems()
        {
            // Types other than File, Image and HyperLink add nothing, so the node stays empty.
            switch (this.Property.Type)
            {
                case SmartObjects.Client.PropertyType.File:
                case SmartObjects.Client.PropertyType.Image:
                    {
                        // The part names are plain strings handed to the child as its text and
                        // ExtendedPropertyName.
                        this.Items.Add(this.CreatePropertyExtendedItemInstance(this.ObjectBrowserPlugin, this.SOEnvironmentField, this.Property, this.IsListMethod, this.MethodName, "FileName", this.LocalSmartObject));
                        this.Items.Add(this.CreatePropertyExtendedItemInstance(this.ObjectBrowserPlugin, this.SOEnvironmentField, this.Property, this.IsListMethod, this.MethodName, "Content", this.LocalSmartObject));
                        break;
                    }
                case SmartObjects.Client.PropertyType.HyperLink:
                    {
                        this.Items.Add(this.CreatePropertyExtendedItemInstance(this.ObjectBrowserPlugin, this.SOEnvironmentField, this.Property, this.IsListMethod, this.MethodName, "Display", this.LocalSmartObject));
                        this.Items.Add(this.CreatePropertyExtendedItemInstance(this.ObjectBrowserPlugin, this.SOEnvironmentField, this.Property, this.IsListMethod, this.MethodName, "Link", this.LocalSmartObject));
                        break;
                    }
            }
        }
        /// <summary>
        /// Unlike PropertyExtendedItem, the fields are cleared whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _property = null;
            _methodname = null;
            base.Dispose(disposing);
        }
        /// <summary>
        /// Empty, so no description is shown for a property node.
        /// </summary>
        public override string Description
        {
            get
            {
                return String.Empty;
            }
        }
    }
}
