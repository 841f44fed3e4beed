/*
 * Builds the SmartObject branch of the workflow designer's object browser. The plugin registers
 * its icons and a root node. The root lists a local node plus one server node per environment
 * field, and each server node opens a connection, lists the categories and SmartObjects under the
 * root category, then closes the connection. Below that, method group nodes list methods, method
 * nodes list their return properties, and File, Image and Hyperlink properties split into two
 * sub-property nodes. Draggable nodes build a SmartObjectFieldPart, point it at a server, mark the
 * chosen returns and serialise it to a stream that becomes the drag payload.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.ComponentModel.Design;
using SmartObject = SourceCode.SmartObjects.Client.SmartObject;

using EnvironmentSettingsManager = SourceCode.Workflow.Management.EnvironmentSettingsManager;

using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Framework.Design;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.SharePoint;
using SourceCode.Workflow.VisualDesigners.WizardHost;

using SRProperties = SourceCode.Workflow.Plugins.Properties.Resources;

namespace SourceCode.Workflow.Plugins.SmartObjectBrowser.PreviousVersion
{
    /// <summary>
    /// Plugin entry point. Its constructor fills the image tables that the node classes in this
    /// namespace look up by key, so any key a node reads must be added here.
    /// </summary>
    [PluginDescription("SmartObjectBrowser")]
    public class SmartObjectBrowserPlugin : ObjectBrowser.ObjectBrowserPlugin
    {
        public SmartObjectBrowserPlugin()
        {
            // Collapsed images live in a separate table from expanded ones. The root and the
            // method group nodes take their collapsed icon from CollapsedImages.
            this.CollapsedImages.Add("CollapsedRoot", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.smartobjectservers_closed));
            this.Images.Add("SmartObjectBrowserRootItem", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.SmartObjectBrowserRootItem));
            this.Images.Add("SmartObjectLocalItem", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.SmartObjectLocalItem));
            this.Images.Add("ServerRootItem", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.SmartObjectServerItem));
            this.Images.Add("CategoryItem", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.SmartObjectCategory));
            this.CollapsedImages.Add("CategoryItemCollapsed", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.Folder_Closed));
            this.Images.Add("SmartObjectItems", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.SmartObjectItems));
            this.Images.Add("SmartObjectItemsError", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.SmartObjectItemsError));
            this.Images.Add("MethodRootItem", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.SmartObjectMethodRootItem));
            this.Images.Add("MethodItem", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.SmartObjectMethodItem));
            this.Images.Add("PropertyRootItem", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.SmartObjectPropertyRootItem));
            this.Images.Add("PropertyItem", new ObjectBrowser.ObjectBrowserImage(Properties.Resources.SmartObjectPropertyItem));
            
            // Declares the two field part types this browser deals in. The root node sets the same
            // two types on itself.
            this.ContainedTypes = new Type[]{typeof(SmartDefinitionFieldPart), typeof(SmartObjectFieldPart)};

            // The full type name of SmartObjectField, as returned by Type.ToString, is passed to
            // the root as its field type.
            string sType = typeof(SmartObjectField).ToString();
            this.RootItem = new SmartObjectBrowserRoot(this, sType);
            
            this.IsVisible = true;
        }

        /// <summary>
        /// Defers entirely to the base handler, with no SmartObject-specific reaction to a context
        /// change.
        /// </summary>
        protected override void OnContextChanged(object sender, ObjectBrowser.ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);
        }
    }

    /// <summary>
    /// Leaf node for one part of a compound property, such as the FileName or Content part of a
    /// File property. Dragging it selects only that one part.
    /// </summary>
    public class SmartObjectBrowserPropertyExtendedItem : EnvironmentPluginField
    {
        private SmartObjects.Client.SmartProperty _property;
        /// <summary>
        /// Forwarded unchanged into the SmartObjectFieldPart built when the node is dragged.
        /// </summary>
        private bool _islistmethod;
        private string _methodname;
        /// <summary>
        /// Sub-property suffix. It is both the node's text and the part after the dot in the return
        /// property key.
        /// </summary>
        private string _extendedpropertyname;
        /// <summary>
        /// Set by the parent property node after construction, because the constructor does not
        /// take it.
        /// </summary>
        private bool _isLocal;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SmartObjectBrowserPropertyExtendedItem(SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjects.Client.SmartProperty property, bool isListMethod, string methodName, string extendedPropertyName)
            : base(plugin, environmentfield)
        {
            this.Text = extendedPropertyName;
            this.Image = plugin.Images["PropertyItem"];
            this.AllowDrag = true;
            // AllowQuery false makes this a leaf node, and its OnLoadItems adds nothing.
            this.AllowQuery = false;

            this.Property = property;
            this.IsListMethod = isListMethod;
            this.MethodName = methodName;
            this.ExtendedPropertyName = extendedPropertyName;
        }

        /// <summary>
        /// Internal, so the parent node can set it after creating this item.
        /// </summary>
        internal bool LocalSmartObject
        {
            get { return _isLocal; }
            set { _isLocal = value; }
        }

        /// <summary>
        /// ArtifactLibraryField
        /// </summary>
        private SmartObjectField SOEnvironmentField
        {
            get { return (SmartObjectField)EnvironmentFieldInstance; }
        }

        private SmartObjects.Client.SmartProperty Property
        {
            get { return _property; }
            set { _property = value; }
        }

        private bool IsListMethod
        {
            get { return _islistmethod; }
            set { _islistmethod = value; }
        }

        private string MethodName
        {
            get { return _methodname; }
            set { _methodname = value; }
        }

        private string ExtendedPropertyName
        {
            get { return _extendedpropertyname; }
            set { _extendedpropertyname = value; }
        }

        /// <summary>
        /// Wraps the node's environment field in a new ArtifactLibraryFieldPart on every read, or
        /// returns null when the node has no field. GetDragDataObject reads it twice, so each drag
        /// creates two wrappers.
        /// </summary>
        private ArtifactLibraryFieldPart EnvironmentFieldPart
        {
            get
            {
                ArtifactLibraryFieldPart returnValue = null;

                if (EnvironmentFieldInstance != null)
                {
                    returnValue = new ArtifactLibraryFieldPart(EnvironmentFieldInstance);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// QueryMenu
        /// </summary>
        /// <param name="e"></param>
        public override void QueryMenu(ObjectBrowser.QueryMenuEventArgs e)
        {

        }

        /// <summary>
        /// OnLoadItems
        /// </summary>
        protected override void OnLoadItems()
        {

        }

        /// <summary>
        /// DragData
        /// </summary>
        public override object DragData
        {
            // Computed on each read, so every drag serialises a freshly built field part.
            get
            {
                return GetDragDataObject();
            }
        }

        /// <summary>
        /// GetDragDataObject
        /// </summary>
        /// <returns></returns>
        private object GetDragDataObject()
        {
            // Stays null when dragging is disabled, so DragData is then null as well.
            MemoryStream ms = null;

            if (AllowDrag)
            {
                SmartObjectFieldPart f = new SmartObjectFieldPart(Property.SmartObject, MethodName, IsListMethod);
                // The server comes from this node's own field when there is one, otherwise from
                // the current environment's default SmartObjectField. If neither exists, Server is
                // left unset.
                if (EnvironmentFieldPart != null)
                {
                    f.Server = new Authoring.K2Field(EnvironmentFieldPart);
                }
                else
                {
                    SourceCode.EnvironmentSettings.Client.EnvironmentField ef = EnvironmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(SmartObjectField));
                    if (ef != null)
                    {
                        f.Server = new Authoring.K2Field(new ArtifactLibraryFieldPart(ef));
                    }
                }

                // Selects the single return whose key is the property name, a dot, then the
                // suffix. For a property named Photo with the suffix Content, the key is
                // Photo.Content.
                f.Properties.Returns[Property.Name + "." + ExtendedPropertyName].IsSelected = true;

                // Serialises the configured field part; this memory stream is what DragData hands
                // back.
                ms = f.CloneToStream();
            }

            return ms;
        }
    }

    /// <summary>
    /// Node for one return property of a method. File, Image and Hyperlink properties expand into
    /// two sub-property nodes, and dragging the property node itself selects every part of the
    /// property.
    /// </summary>
    public class SmartObjectBrowserPropertyItem : EnvironmentPluginField
    {
        private SmartObjects.Client.SmartProperty _property;
        private bool _islistmethod;
        private string _methodname;
        private bool _isLocal;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SmartObjectBrowserPropertyItem(SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjects.Client.SmartProperty property, bool isListMethod, string methodName)
            : base(plugin, environmentfield)
        {
            this.Text = property.Metadata.DisplayName;
            this.Image = plugin.Images["PropertyItem"];
            this.AllowDrag = true;

            // Only the three compound types are expandable. Their children are built in
            // OnLoadItems, so the types listed here must match the cases handled there.
            switch (property.Type)
            {
                case SmartObjects.Client.PropertyType.File:
                case SmartObjects.Client.PropertyType.Image:
                case SmartObjects.Client.PropertyType.Hyperlink:
                    AllowQuery = true;
                    break;
                default:
                    this.AllowQuery = false;
                    break;
            }


            this.Property = property;
            this.IsListMethod = isListMethod;
            this.MethodName = methodName;
        }

        internal bool LocalSmartObject
        {
            get { return _isLocal; }
            set { _isLocal = value; }
        }

        /// <summary>
        /// ArtifactLibraryField
        /// </summary>
        private SmartObjectField SOEnvironmentField
        {
            get { return (SmartObjectField)EnvironmentFieldInstance; }
        }

        private SmartObjects.Client.SmartProperty Property
        {
            get { return _property; }
            set { _property = value; }
        }

        private bool IsListMethod
        {
            get { return _islistmethod; }
            set { _islistmethod = value; }
        }

        private string MethodName
        {
            get { return _methodname; }
            set { _methodname = value; }
        }

        private ArtifactLibraryFieldPart EnvironmentFieldPart
        {
            get
            {
                ArtifactLibraryFieldPart returnValue = null;

                if (EnvironmentFieldInstance != null)
                {
                    returnValue = new ArtifactLibraryFieldPart(EnvironmentFieldInstance);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// QueryMenu
        /// </summary>
        /// <param name="e"></param>
        public override void QueryMenu(ObjectBrowser.QueryMenuEventArgs e)
        {

        }

        /// <summary>
        /// OnLoadItems
        /// </summary>
        protected override void OnLoadItems()
        {
            // Builds the two children for each compound type: FileName and Content for File and
            // Image, and Display and Link for Hyperlink. Any other type adds no children, which
            // matches the AllowQuery false set in the constructor.
            switch (Property.Type)
            {
                case SmartObjects.Client.PropertyType.File:
                    SmartObjectBrowserPropertyExtendedItem item = new SmartObjectBrowserPropertyExtendedItem(this.ObjectBrowserPlugin, SOEnvironmentField, Property, IsListMethod, MethodName, "FileName");
                    // Each child receives this node's local flag after construction, because the
                    // child constructor does not take it.
                    item.LocalSmartObject = this._isLocal;
                    Items.Add(item);

                    item = new SmartObjectBrowserPropertyExtendedItem(this.ObjectBrowserPlugin, SOEnvironmentField, Property, IsListMethod, MethodName, "Content");
                    item.LocalSmartObject = this._isLocal;
                    Items.Add(item);

                    break;
                case SmartObjects.Client.PropertyType.Image:
                    SmartObjectBrowserPropertyExtendedItem item0 = new SmartObjectBrowserPropertyExtendedItem(this.ObjectBrowserPlugin, SOEnvironmentField, Property, IsListMethod, MethodName, "FileName");
                    item0.LocalSmartObject = this._isLocal;
                    Items.Add(item0);

                    item0 = new SmartObjectBrowserPropertyExtendedItem(this.ObjectBrowserPlugin, SOEnvironmentField, Property, IsListMethod, MethodName, "Content");
                    item0.LocalSmartObject = this._isLocal;
                    Items.Add(item0);

                    break;
                case SmartObjects.Client.PropertyType.Hyperlink:
                    SmartObjectBrowserPropertyExtendedItem item1 = new SmartObjectBrowserPropertyExtendedItem(this.ObjectBrowserPlugin, SOEnvironmentField, Property, IsListMethod, MethodName, "Display");
                    item1.LocalSmartObject = this._isLocal;
                    Items.Add(item1);

                    item1 = new SmartObjectBrowserPropertyExtendedItem(this.ObjectBrowserPlugin, SOEnvironmentField, Property, IsListMethod, MethodName, "Link");
                    item1.LocalSmartObject = this._isLocal;
                    Items.Add(item1);

                    break;
            }
        }

        /// <summary>
        /// DragData
        /// </summary>
        public override object DragData
        {
            get
            {
                return GetDragDataObject();
            }
        }

        /// <summary>
        /// GetDragDataObject
        /// </summary>
        /// <returns></returns>
        private object GetDragDataObject()
        {
            MemoryStream ms = null;

            if (AllowDrag)
            {
                SmartObjectFieldPart f = new SmartObjectFieldPart(Property.SmartObject, MethodName, IsListMethod);
                if (EnvironmentFieldPart != null)
                {
                    f.Server = new Authoring.K2Field(EnvironmentFieldPart);
                }
                else
                {
                    SourceCode.EnvironmentSettings.Client.EnvironmentField ef = EnvironmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(SmartObjectField));
                    if (ef != null)
                    {
                        f.Server = new Authoring.K2Field(new ArtifactLibraryFieldPart(ef));
                    }
                }

                // Selects the returns to be bound on the drop. For a compound type it selects both
                // sub-properties, for example Photo.FileName and Photo.Content for an Image
                // property named Photo, and sets ListType to List. Any other type selects only the
                // plain property name and leaves ListType as the field part set it.
                switch (Property.Type)
                {
                    case SmartObjects.Client.PropertyType.File:
                        f.Properties.Returns[Property.Name + ".FileName"].IsSelected = true;
                        f.Properties.Returns[Property.Name + ".Content"].IsSelected = true;
                        f.ListType = ListType.List;
                        break;
                    case SmartObjects.Client.PropertyType.Image:
                        f.Properties.Returns[Property.Name + ".FileName"].IsSelected = true;
                        f.Properties.Returns[Property.Name + ".Content"].IsSelected = true;
                        f.ListType = ListType.List;
                        break;
                    case SmartObjects.Client.PropertyType.Hyperlink:
                        f.Properties.Returns[Property.Name + ".Display"].IsSelected = true;
                        f.Properties.Returns[Property.Name + ".Link"].IsSelected = true;
                        f.ListType = ListType.List;
                        break;
                    default:
                        f.Properties.Returns[Property.Name].IsSelected = true;
                        break;
                }

                ms = f.CloneToStream();
            }

            return ms;
        }
    }

    /// <summary>
    /// Top node of the browser. It adds the local node itself, and CreateNewFieldContainer turns
    /// each environment field into a server node.
    /// </summary>
    public class SmartObjectBrowserRoot : EnvironmentPluginRoot
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="fieldType"></param>
        public SmartObjectBrowserRoot(SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserPlugin plugin, string fieldType)
            : base(plugin, fieldType)
        {
            // Repeats the plugin's contained types on the root node.
            this.ContainedTypes = new Type[] { typeof(SmartDefinitionFieldPart), typeof(SmartObjectFieldPart) };
            this.CollapsedImage = plugin.CollapsedImages["CollapsedRoot"];
            this.Image = plugin.Images["SmartObjectBrowserRootItem"];
            this.Text = Properties.Resources.PluginName_SmartObjectBrowser;
            this.AllowDrag = false;
            // AllowQuery true lets the root expand; AllowDrag false keeps the root itself from
            // being dragged.
            this.AllowQuery = true;
        }

        /// <summary>
        /// OnLoadItems
        /// </summary>
        protected override void OnLoadItems()
        {
            // The local node is added before the base class loads, so it comes ahead of any
            // children the base class adds.
            this.Items.Add(new SmartObjectBrowserLocalItem(this.ObjectBrowserPlugin));
            base.OnLoadItems();
        }

        /// <summary>
        /// CreateNewFieldContainer
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public override ObjectBrowser.ObjectBrowserItem CreateNewFieldContainer(SourceCode.EnvironmentSettings.Client.EnvironmentField field)
        {
            // Each environment field becomes a server node. The field is cast with as, so a field
            // of any other type reaches the server node as null.
            return new SmartObjectBrowserServerItem(this.ObjectBrowserPlugin, field as SmartObjectField);
        }
    }

    /// <summary>
    /// Represents a server item.
    /// </summary>
    public class SmartObjectBrowserServerItem : EnvironmentPluginField
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SmartObjectBrowserServerItem(SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserPlugin plugin, SmartObjectField environmentfield)
            : base(plugin, environmentfield)
        {
            // The node is labelled with the environment field's display name.
            this.Text = EnvironmentFieldInstance.DisplayName;
            this.Image = plugin.Images["ServerRootItem"];
            this.AllowDrag = false;
            this.AllowQuery = true;
        }

        /// <summary>
        /// ArtifactLibraryField
        /// </summary>
        private SmartObjectField SOEnvironmentField
        {
            get { return (SmartObjectField)EnvironmentFieldInstance; }
        }

        /// <summary>
        /// QueryMenu
        /// </summary>
        /// <param name="e"></param>
        public override void QueryMenu(ObjectBrowser.QueryMenuEventArgs e)
        {
            // Keeps the base menu entries and adds a Refresh verb wired to RefreshClick.
            base.QueryMenu(e);
            e.Verbs.Add(new ObjectBrowser.ObjectBrowserVerb(Properties.Resources.MenuItemText_Refresh, new EventHandler(this.RefreshClick)));
        }

        /// <summary>
        /// OnLoadItems
        /// </summary>
        protected override void OnLoadItems()
        {
            // Both variables are declared outside the try block so the finally block can close or
            // free whatever was opened, even after a failure part-way through.
            BaseAPIConnection sourceConnection = null;
            Common.HostedServers.Categories sourceCategories = null;

            try
            {
                sourceConnection = Common.HostedServers.Common.GetConnection(SOEnvironmentField.ConnectionString);

                // Opens the category tree named SmartObject Categories. Its root category is the
                // starting point for both lists below.
                sourceCategories = new Common.HostedServers.Categories(sourceConnection, "SmartObject Categories");

                int rootCategoryId = sourceCategories.GetRootCategoryID();


                // Categories are sorted into a temporary list by inserting each one at the index
                // GetInsertionIndex returns for the list so far. They are then appended to Items
                // in that order.
                System.Collections.ArrayList catList = new System.Collections.ArrayList();
                foreach (SourceCode.Categories.Client.Category category in sourceCategories.GetCategories(rootCategoryId))
                {
                    SmartObjectBrowserCategoryItem item = new SmartObjectBrowserCategoryItem(this.ObjectBrowserPlugin, SOEnvironmentField, category);
                    catList.Insert(ObjectBrowser.ObjectBrowserItemCollection.GetInsertionIndex(catList, item), item);
                }

                for (int i = 0; i < catList.Count; i++)
                {
                    this.Items.Add(catList[i] as ObjectBrowser.ObjectBrowserItem);
                }


                //
                // Local Smart Objects
                //
                Common.HostedServers.SmartObjects sourceSmartObjects = new Common.HostedServers.SmartObjects(sourceConnection);
                // Only the SmartObject GUIDs attached directly to the root category are fetched
                // here. Their definitions are then loaded in a single call.
                IList<Guid> sourceSmartObjectGuids = sourceSmartObjects.GetSmartObjectGuidCollectionForCategory(rootCategoryId);
                IList<SmartObjectDefinition> sourceSmartObjectDefinitions = sourceSmartObjects.GetSmartObjectDefinitions(sourceSmartObjectGuids, true);


                // Uses the same insertion-index sorting as the categories. The SmartObject nodes
                // are appended after all the category nodes.
                ArrayList soList = new ArrayList();
                foreach (SmartObjectDefinition sourceSmartObjectDefinition in sourceSmartObjectDefinitions)
                {
                    SmartObjectBrowserSmartObjectItem item = new SmartObjectBrowserSmartObjectItem(this.ObjectBrowserPlugin, SOEnvironmentField, sourceSmartObjectDefinition, false);
                    soList.Insert(ObjectBrowser.ObjectBrowserItemCollection.GetInsertionIndex(soList, item), item);
                }

                for (int i = 0; i < soList.Count; i++)
                {
                    this.Items.Add(soList[i] as ObjectBrowser.ObjectBrowserItem);
                }
                // The finally block still runs after this return and closes the connection.
                return;
            }
            catch (Exception sourceException)
            {
                // On any failure, a modal message shows the connection error text, two line breaks
                // and the exception message, with the full exception as the detail text. Nodes
                // added to Items before the failure stay in place.
                string sourceMessage = String.Format(SRProperties.lblSOConnectionErrors + "\r\n\r\n{0}", sourceException.Message);
                WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Exclamation, Properties.Resources.MessageBoxTitle_General, sourceMessage, sourceException.ToString(), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
                return;
            }
            finally
            {
                //
                // Close Connection
                //
                if (sourceConnection != null)
                {
                    // Only an open connection is closed, but the reference is cleared in either
                    // case.
                    if (sourceConnection.IsConnected)
                    {
                        sourceConnection.Close();
                    }

                    sourceConnection = null;
                }

                //
                // Free Resources
                //
                if (sourceCategories != null)
                {
                    // Disposes the category helper, which was created on the same connection.
                    sourceCategories.Dispose();
                    sourceCategories = null;
                }
            }
        }

        /// <summary>
        /// DragDataFormat
        /// </summary>
        public override string DragDataFormat
        {
            // Reports the persistable-object clipboard format as this node's drag data format.
            get
            {
                return ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }

        /// <summary>
        /// RefreshClick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshClick(object sender, EventArgs e)
        {
            // OnLoadItems only appends to Items, so the list is emptied before Refresh is asked to
            // rebuild it.
            this.Items.Clear();
            this.Refresh();
        }
    }

    /// <summary>
    /// SmartObject Single Method
    /// </summary>
    public class SmartObjectBrowserSingleMethodItem : EnvironmentPluginField
    {
        /// <summary>
        /// The method this node stands for. Its ReturnProperties become the node's children, and
        /// its name goes into the dragged field part.
        /// </summary>
        private SmartObjects.Client.SmartMethod _method;
        private bool _isLocal;

        /// <summary>
        /// SmartObjectBrowserSingleMethodItem Default Constructor
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="environmentfield"></param>
        /// <param name="method"></param>
        public SmartObjectBrowserSingleMethodItem(SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjects.Client.SmartMethod method)
            : base(plugin, environmentfield)
        {
            this.Text = method.Metadata.DisplayName;
            this.Image = plugin.Images["MethodItem"];
            this.AllowDrag = true;

            // The node can expand only when the method has return properties. A method with no
            // returns shows as a leaf.
            if (method.ReturnProperties.Count > 0)
            {
                this.AllowQuery = true;
            }
            else
            {
                this.AllowQuery = false;
            }

            this.Method = method;
        }

        internal bool LocalSmartObject
        {
            get { return _isLocal; }
            set { _isLocal = value; }
        }

        /// <summary>
        /// ArtifactLibraryField
        /// </summary>
        private SmartObjectField SOEnvironmentField
        {
            get { return (SmartObjectField)EnvironmentFieldInstance; }
        }

        private SmartObjects.Client.SmartMethod Method
        {
            get { return _method; }
            set { _method = value; }
        }

        private ArtifactLibraryFieldPart EnvironmentFieldPart
        {
            get
            {
                ArtifactLibraryFieldPart returnValue = null;

                if (EnvironmentFieldInstance != null)
                {
                    returnValue = new ArtifactLibraryFieldPart(EnvironmentFieldInstance);
                }

                return returnValue;
            }
        }

        public override void QueryMenu(ObjectBrowser.QueryMenuEventArgs e)
        {
        }

        protected override void OnLoadItems()
        {
            try
            {
                // Each return property becomes a property node with isListMethod set to false and
                // this method's name, so each child can build its own field part. Each child also
                // receives this node's local flag.
                foreach (SmartObjects.Client.SmartProperty property in Method.ReturnProperties)
                {
                    SmartObjectBrowserPropertyItem item = new SmartObjectBrowserPropertyItem(this.ObjectBrowserPlugin, SOEnvironmentField, property, false, Method.Name);
                    item.LocalSmartObject = this._isLocal;
                    this.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Any failure while enumerating is shown in a modal message, and nodes added
                // before the failure are kept.
                WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Exclamation, Properties.Resources.MessageBoxTitle_General, ex.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
        }

        /// <summary>
        /// DragData
        /// </summary>
        public override object DragData
        {
            get
            {
                return GetDragDataObject();
            }
        }

        /// <summary>
        /// GetDragDataObject
        /// </summary>
        /// <returns></returns>
        private object GetDragDataObject()
        {
            MemoryStream ms = null;

            if (AllowDrag)
            {
                // Unlike the property nodes, no return property is selected here. The part carries
                // only the SmartObject, the method name and a false list flag.
                SmartObjectFieldPart f = new SmartObjectFieldPart(Method.SmartObject, Method.Name, false);
                if (EnvironmentFieldPart != null)
                {
                    f.Server = new Authoring.K2Field(EnvironmentFieldPart);
                }
                else
                {
                    SourceCode.EnvironmentSettings.Client.EnvironmentField ef = EnvironmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(SmartObjectField));
                    if (ef != null)
                    {
                        f.Server = new Authoring.K2Field(new ArtifactLibraryFieldPart(ef));
                    }
                }

                ms = f.CloneToStream();
            }

            return ms;
        }
    }

    /// <summary>
    /// Group node under which every method of the given collection appears as a single method node.
    /// </summary>
    public class SmartObjectBrowserSingleMethodRootItem : EnvironmentPluginField
    {
        private bool _isLocal;
        private SmartObjects.Client.SmartMethodCollection _methodcollection;

        public SmartObjectBrowserSingleMethodRootItem(SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjects.Client.SmartMethodCollection methodcollection)
            : base(plugin, environmentfield)
        {
            // The label comes from the resource string, and the node uses the collapsed folder
            // icon while closed.
            this.Text = SRProperties.SmartObjectSingleMethod;
            this.CollapsedImage = plugin.CollapsedImages["CategoryItemCollapsed"];
            this.Image = plugin.Images["MethodRootItem"];
            this.AllowDrag = false;
            this.AllowQuery = true;

            this.MethodCollection = methodcollection;
        }

        private SmartObjectField SOEnvironmentField
        {
            get { return (SmartObjectField)EnvironmentFieldInstance; }
        }

        private SmartObjects.Client.SmartMethodCollection MethodCollection
        {
            get { return _methodcollection; }
            set { _methodcollection = value; }
        }

        /// <summary>
        /// Local Smart Object
        /// </summary>
        internal bool LocalSmartObject
        {
            get { return _isLocal; }
            set { _isLocal = value; }
        }

        public override void QueryMenu(ObjectBrowser.QueryMenuEventArgs e)
        {

        }

        protected override void OnLoadItems()
        {
            try
            {
                // Iterates the collection passed to the constructor, and each method node takes
                // this node's local flag.
                foreach (SmartObjects.Client.SmartMethod method in MethodCollection)
                {
                    SmartObjectBrowserSingleMethodItem item = new SmartObjectBrowserSingleMethodItem(this.ObjectBrowserPlugin, SOEnvironmentField, method);
                    item.LocalSmartObject = this._isLocal;
                    this.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported with only the exception message, and any method nodes
                // already added stay in the list.
                WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Exclamation, Properties.Resources.MessageBoxTitle_General, ex.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
        }
    }
}
