/*
 * Presents one XML field of a workflow process or activity as an object browser node, with child
 * nodes built from the field's XML schema. On load, the data browser plugin supplies a schema set;
 * the first schema is kept in _xmlSchemaObject with its namespace declarations, and TraverseSchema
 * turns the first non-imported global element into element, attribute, choice and sequence nodes.
 * Context menu verbs open an edit window or remove the field inside a designer transaction.
 * Dragging yields a serialized XmlFieldPart rooted at "/". The node follows the field's renames
 * and the plugin's category visibility through event subscriptions, which OnContextChanged and
 * Dispose remove again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Schema;
using System.Xml;
using System.ComponentModel.Design;
using Microsoft.Win32;
using System.Windows;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    /// <summary>
    /// Defines an Xml schema field within an ObjectBrowser object.
    /// </summary>
    public class XmlFieldItem : ObjectBrowserItem
    {
        /// <summary>
        /// The workflow field this node shows; its Name drives Text, its Category drives visibility
        /// and its SchemaURI receives saved schema text.
        /// </summary>
        private XmlField _xmlField;
        /// <summary>
        /// The first schema found by OnLoadItems, or null before loading or when the set holds no
        /// schema; SaveSchema() expects it to be set.
        /// </summary>
        private XmlSchemaObject _xmlSchemaObject;
        /// <summary>
        /// Prefix/namespace pairs declared on the loaded schema, used by GetNamespacePrefix; null
        /// until OnLoadItems finds a schema.
        /// </summary>
        private XmlQualifiedName[] _namespaces;
        private ObjectBrowserVerb _mnuEdit;
        private ObjectBrowserVerb _mnuRemove;
        /// <summary>
        /// Filled from the out parameter of GetSchemas in OnLoadItems and stays false until items
        /// are loaded.
        /// </summary>
        private bool _isK22003Schema = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFieldItem"/> class.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="xmlField">The xml field.</param>
        public XmlFieldItem(ObjectBrowserPlugin plugin, XmlField xmlField)
            : base(plugin)
        {
            // Stored before anything else because Text, the event subscription and the visibility
            // check below all read the field.
            _xmlField = xmlField;

            this.Text = _xmlField.Name;

            this.AllowNameEdit = true;
            this.AllowDrag = true;

            // Keeps Text in step with renames; this handler is detached again in OnContextChanged
            // and Dispose.
            _xmlField.PropertyChanged += OnXmlFieldPropertyChanged;

            _mnuEdit = new ObjectBrowserVerb(Resources.MenuItemText_Edit, Edit_Click);
            _mnuRemove = new ObjectBrowserVerb(Resources.MenuItemText_Remove, Remove_Click);

            // Visibility is computed before the plugin lookup below, so when no plugin was passed
            // in, DataBrowserPlugin is null here and CheckIfVisible returns true.
            this.IsVisible = CheckIfVisible(_xmlField.Category);
            // With no plugin given, one is found through the field's owning process: the parent
            // itself when it is a Process, otherwise the parent activity's Process.
            if (ObjectBrowserPlugin == null)
            {
                Process process = xmlField.Parent is Process ? xmlField.Parent as Process : (xmlField.Parent as Activity).Process;
                ObjectBrowserService objectBrowserService = (ObjectBrowserService)process.GetService(typeof(IObjectBrowserService));
                // Takes the first registered plugin that is a DataBrowserPlugin and stops
                // searching there.
                foreach (var plugin1 in objectBrowserService.ObjectBrowserPluginsManager.ObjectBrowserPlugins)
                {
                    if (plugin1 is DataBrowserPlugin)
                    {
                        plugin = (ObjectBrowserPlugin)plugin1;
                        ObjectBrowserPlugin = plugin;
                        break;
                    }
                }
            }

            // Assumes the plugin, either passed in or found above, is a DataBrowserPlugin, because
            // the property casts with "as" and is dereferenced here.
            this.DataBrowserPlugin.FieldCategoryVisibilityChanged += OnFieldCategoryVisibilityChanged;
        }

        /// <summary>
        /// Re-evaluates this node's own category whenever any category's visibility setting
        /// changes.
        /// </summary>
        private void OnFieldCategoryVisibilityChanged(object sender, FieldCategoryVisibilityEventArgs e)
        {
            this.IsVisible = CheckIfVisible(_xmlField.Category);
        }

        /// <summary>
        /// A category is hidden only when the plugin lists it with false. For example, with
        /// {"Audit": false}, "Audit" is hidden, "Other" (not listed) is shown, and a null category
        /// or missing plugin is shown.
        /// </summary>
        private bool CheckIfVisible(string category)
        {
            if (this.DataBrowserPlugin == null || category == null)
                return true;

            return !this.DataBrowserPlugin.FieldCategoryVisibility.ContainsKey(category) ||
                this.DataBrowserPlugin.FieldCategoryVisibility[category];
        }

        /// <summary>
        /// Null when the owning plugin is some other ObjectBrowserPlugin type.
        /// </summary>
        private DataBrowserPlugin DataBrowserPlugin
        {
            get
            {
                return ObjectBrowserPlugin as DataBrowserPlugin;
            }
        }

        /// <summary>
        /// Only a change of the property named "name", compared without regard to case, updates the
        /// displayed text; a null new value leaves the old text.
        /// </summary>
        private void OnXmlFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "name", StringComparison.CurrentCultureIgnoreCase))
            {
                if (e.NewValue != null)
                    this.Text = (e.NewValue).ToString();
            }
        }

        /// <summary>
        /// Serializes the schema through the plugin and stores the resulting text in the field's
        /// SchemaURI.
        /// </summary>
        private void SaveSchema(XmlSchema schema)
        {
            _xmlField.SchemaURI = DataBrowserPlugin.GetSchemaString(schema);
        }

        /// <summary>
        /// Wraps the loaded schema in a fresh schema set and compiles it before writing it back.
        /// OnLoadItems must already have set _xmlSchemaObject.
        /// </summary>
        internal void SaveSchema()
        {
            XmlSchemaSet xmlSchemaSet = new XmlSchemaSet();
            xmlSchemaSet.Add(_xmlSchemaObject as XmlSchema);
            CompileSchemas(xmlSchemaSet);
            this.SaveSchema(_xmlSchemaObject as XmlSchema);
        }

        /// <summary>
        /// Gets the xml schema object.
        /// </summary>
        /// <value>The xml schema object.</value>
        public XmlSchemaObject XmlSchemaObject
        {
            get { return _xmlSchemaObject; }
        }

        /// <summary>
        /// Gets the xml field.
        /// </summary>
        /// <value>The xml field.</value>
        public XmlField XmlField
        {
            get { return _xmlField; }
        }

        /// <summary>
        /// The handler is attached only for the duration of Compile; while attached, XmlSchemaSet
        /// reports validation problems to it instead of throwing.
        /// </summary>
        private void CompileSchemas(XmlSchemaSet xmlSchemaSet)
        {
            xmlSchemaSet.ValidationEventHandler += new ValidationEventHandler(SchemaSetValidationEventHandler);
            xmlSchemaSet.Compile();
            // Removing a new delegate instance works because delegates with the same target and
            // method compare equal.
            xmlSchemaSet.ValidationEventHandler -= new ValidationEventHandler(SchemaSetValidationEventHandler);
        }

        private void SchemaSetValidationEventHandler(object sender, ValidationEventArgs e)
        {
        }

        /// <summary>
        /// Recursively turns schema objects into XmlItem nodes under the given parent. A schema
        /// expands into its top-level items; an element becomes a Group when its complex type has a
        /// particle or attributes, or a FieldElement when it has simple content; an attribute
        /// becomes a FieldAttribute.
        /// </summary>
        private void DecodeSchemaWalker(XmlSchemaObject obj, ObjectBrowserItem parent)
        {
            if (obj is XmlSchema)
            {
                foreach (XmlSchemaObject schemaObject in (obj as XmlSchema).Items)
                {
                    this.DecodeSchemaWalker(schemaObject, parent);
                }
            }
            else if (obj is XmlSchemaElement)
            {
                XmlItem xmlItem = null;
                XmlSchemaElement schemaElement = obj as XmlSchemaElement;
                // ElementSchemaType is only filled after compilation, so elements of an uncompiled
                // schema produce no node here.
                if (schemaElement.ElementSchemaType != null && schemaElement.ElementSchemaType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType xmlSchemaComplexType = schemaElement.ElementSchemaType as XmlSchemaComplexType;
                    xmlItem = new XmlItem(this.ObjectBrowserPlugin, this, schemaElement, XmlItemType.Group);

                    //Check the attributes of complex type.
                    foreach (XmlSchemaObject item in xmlSchemaComplexType.Attributes)
                    {
                        XmlSchemaAttribute schemaAttribute = (XmlSchemaAttribute)item;
                        this.DecodeSchemaWalker(schemaAttribute, xmlItem);
                    }

                    // Only sequence particles are walked; a choice or all particle leaves the
                    // group with just its attribute children.
                    if (xmlSchemaComplexType.Particle != null)
                    {
                        //Check the sequence of complex type.
                        if (xmlSchemaComplexType.Particle is XmlSchemaSequence)
                        {
                            foreach (XmlSchemaObject schemaObject in (xmlSchemaComplexType.Particle as XmlSchemaSequence).Items)
                            {
                                this.DecodeSchemaWalker(schemaObject, xmlItem);
                            }
                        }
                    }
                    else if (xmlSchemaComplexType.ContentModel != null && xmlSchemaComplexType.ContentModel is XmlSchemaSimpleContent)
                    {
                        xmlItem = new XmlItem(this.ObjectBrowserPlugin, this, schemaElement, XmlItemType.FieldElement);

                        if ((xmlSchemaComplexType.ContentModel as XmlSchemaSimpleContent).Content != null && (xmlSchemaComplexType.ContentModel as XmlSchemaSimpleContent).Content is XmlSchemaSimpleContentExtension)
                        {
                            //Check the attributes of complex type.
                            foreach (XmlSchemaObject item in ((xmlSchemaComplexType.ContentModel as XmlSchemaSimpleContent).Content as XmlSchemaSimpleContentExtension).Attributes)
                            {
                                XmlSchemaAttribute schemaAttribute = (XmlSchemaAttribute)item;
                                this.DecodeSchemaWalker(schemaAttribute, xmlItem);
                            }
                        }

                    }
                }

                // Elements with a simple or untyped type leave xmlItem null and add nothing.
                if (xmlItem != null)
                    parent.Items.Add(xmlItem);

            }
            else if (obj is XmlSchemaAttribute)
            {
                XmlSchemaAttribute schemaAttribute = obj as XmlSchemaAttribute;
                XmlItem xmlItem = new XmlItem(this.ObjectBrowserPlugin, this, schemaAttribute, XmlItemType.FieldAttribute);
                parent.Items.Add(xmlItem);
            }
        }

        /// <summary>
        /// Adds the menu verbs of this item.
        /// </summary>
        /// <param name="e">Information about the mouse position at the time of the query.</param>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(_mnuEdit);
            e.Verbs.Add(_mnuRemove);
        }

        /// <summary>
        /// Opens XmlFieldAddEditForm3 for this field in a 440 by 380 modal window with OK and
        /// Cancel, then refreshes the node's children.
        /// </summary>
        private void Edit_Click(object sender, System.EventArgs e)
        {
            IServiceProvider serviceProvider = DataBrowserPlugin.GetServiceProvider(_xmlField);
            XmlFieldAddEditForm3 xmlField = new XmlFieldAddEditForm3(_xmlField);
            IModalWindow wnd = WizardHost.ModalWindow.ShowModalWindow(this.ObjectBrowserPlugin.WindowHandle,
                xmlField,
                new System.Windows.Size(440, 380),
                false);

            // The form receives its hosting window so it can interact with it.
            xmlField.ThisWindow = wnd;

            wnd.SetTitle(Resources.FormTitleEdit_XmlFieldAddEditForm);

            // Undo support is enabled only when the plugin can supply a service provider for the
            // field.
            if (serviceProvider != null)
                wnd.EnabledUndoTransaction(serviceProvider);

            wnd.IsDefaultButtonBehaviourEnabled = true;
            wnd.CreateButtonArea(true);
            wnd.ShowButton(ModalWindowButtonTypes.Ok);
            wnd.ShowButton(ModalWindowButtonTypes.Cancel);

            wnd.Show();
            this.Refresh();
        }

        /// <summary>
        /// A designer transaction is opened before the confirmation; it is committed only when the
        /// user answers Yes, and cancelled on No or if anything throws.
        /// </summary>
        private void Remove_Click(object sender, System.EventArgs e)
        {
            DesignerTransaction wfTransaction = null;
            bool accepted = false;
            try
            {
                wfTransaction = DataBrowserPlugin.CreateTransaction("Delete Xml Field", DataBrowserPlugin.GetServiceProvider(_xmlField));

                if (WizardHost.ModalWindow.ShowMessage(
                    this.ObjectBrowserPlugin.WindowHandle,
                    ModalWindowIconTypes.Warning,
                    Resources.MessageBoxTitle_General,
                    Resources.MessageBoxMessage_XmlFieldRemove,
                    new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No }
                    ) == ModalWindowButtonTypes.Yes)
                {
                    // The field is removed from whichever collection owns it; a parent that is
                    // neither a Process nor an Activity is left untouched but the transaction
                    // still commits.
                    if (_xmlField.Parent != null)
                    {
                        if (_xmlField.Parent is Process)
                            ((_xmlField.Parent as Process).XmlFields).Remove(_xmlField);
                        else if (_xmlField.Parent is Activity)
                            ((_xmlField.Parent as Activity).XmlFields).Remove(_xmlField);
                    }

                    accepted = true;
                }
            }
            finally
            {
                // No transaction means nothing to commit or cancel, for example when
                // CreateTransaction threw.
                if (wfTransaction != null)
                {
                    if (accepted)
                        wfTransaction.Commit();
                    else
                        wfTransaction.Cancel();

                    if (wfTransaction != null)
                        ((IDisposable)wfTransaction).Dispose();
                }
            }
        }

        /// <summary>
        /// Reacts only to a DesignerVerb whose text equals the add-existing menu text, ignoring
        /// case.
        /// </summary>
        private void AddExisting_Click(object sender, System.EventArgs e)
        {
            DesignerVerb verb = sender as DesignerVerb;
            if (verb != null)
            {
                if (verb.Text.ToLower().CompareTo(Resources.MenuItemText_AddExisting.ToLower()) == 0)
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.Filter = "*.xsd|*.xsd|*.xml|*.xml";
                    openFileDialog.Multiselect = false;
                    openFileDialog.CheckFileExists = true;
                    openFileDialog.CheckPathExists = true;
                    openFileDialog.DefaultExt = "*.xsd";
                    bool? res = openFileDialog.ShowDialog();
                    // The filter offers .xml files, but only a chosen file whose extension is .xsd
                    // (any case) is read; other choices change nothing.
                    if (res.Value == true && string.Compare(System.IO.Path.GetExtension(openFileDialog.FileName), ".xsd", true) == 0)
                    {
                        using (FileStream fs = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                        {
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                // The raw file text is stored as the field's SchemaURI, then the
                                // node is refreshed so its children are rebuilt from the new
                                // schema.
                                _xmlField.SchemaURI = sr.ReadToEnd();
                                sr.Close();
                                fs.Close();
                                this.Refresh();
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Parses a schema from a file path; schema read problems go to the empty ValidationHandler
        /// instead of raising exceptions.
        /// </summary>
        private XmlSchema ReadSchema(string path)
        {
            StreamReader reader = new StreamReader(path);
            return XmlSchema.Read(reader, new ValidationEventHandler(this.ValidationHandler));
        }

        private string ReadSchemaString(string path)
        {
            StreamReader reader = new StreamReader(path);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Loads the items.
        /// </summary>
        protected override void OnLoadItems()
        {
            // The plugin builds the schema set for this field and reports through the out
            // parameter whether it is a K22003 schema.
            XmlSchemaSet xmlSchemaSet = DataBrowserPlugin.GetSchemas(_xmlField, out _isK22003Schema);

            XmlSchema xmlSchema = null;
            // Only the first schema in the set is used; the loop exits after one pass.
            foreach (object schema in xmlSchemaSet.Schemas())
            {
                xmlSchema = (XmlSchema)schema;
                break; //There should only be one schema (the complete one)
            }
            _xmlSchemaObject = xmlSchema;

            // With no schema, _namespaces and the child list stay empty.
            if (xmlSchema != null)
                _namespaces = xmlSchema.Namespaces.ToArray();

            if (xmlSchema != null)
                this.TraverseSchema(xmlSchema, this);
        }

        internal bool IsK22003Schema
        {
            get { return _isK22003Schema; }
        }

        /// <summary>
        /// Builds XmlElementItem and XmlAttributeItem nodes from a compiled schema. For a whole
        /// schema, only the first global element not belonging to an imported namespace becomes the
        /// root; its complex type's attributes come first, then the content of its sequence, choice
        /// or all particle, recursing into nested choices and sequences.
        /// </summary>
        private void TraverseSchema(XmlSchemaObject schemaObject, ObjectBrowserItem parent)
        {
            if (schemaObject is XmlSchema)
            {
                XmlSchema xmlSchema = schemaObject as XmlSchema;
                foreach (XmlSchemaElement schemaElement in xmlSchema.Elements.Values)
                {
                    // Elements.Values holds global elements from included and imported schemas
                    // too, so elements whose namespace matches an xs:import are skipped.
                    if (!XmlFieldItem.IsImportedSchema(schemaElement, xmlSchema))
                    {
                        this.TraverseSchema(schemaElement, parent);
                        // Returning here stops after one root element, so further top-level
                        // elements are not shown.
                        return;
                    }
                }
            }
            else if (schemaObject is XmlSchemaElement)
            {
                XmlSchemaElement schemaElement = schemaObject as XmlSchemaElement;
                XmlElementItem item = new XmlElementItem(this.ObjectBrowserPlugin, schemaElement, this);
                parent.Items.Add(item);

                // Elements with simple types get a node but no children.
                if (schemaElement.ElementSchemaType as XmlSchemaComplexType != null)
                {
                    Console.WriteLine("Complex Type: {0}", schemaElement.QualifiedName.Name);
                    XmlSchemaComplexType schemaComplexType = schemaElement.ElementSchemaType as XmlSchemaComplexType;
                    // AttributeUses is the compiled view, so it includes attributes inherited from
                    // base types and attribute groups, not only those declared directly.
                    if (schemaComplexType.AttributeUses.Count > 0)
                    {
                        System.Collections.IDictionaryEnumerator iDictionaryEnumerator = schemaComplexType.AttributeUses.GetEnumerator();
                        for (; iDictionaryEnumerator.MoveNext(); )
                        {
                            XmlSchemaAttribute attItem = (XmlSchemaAttribute)iDictionaryEnumerator.Value;

                            XmlAttributeItem subItem = new XmlAttributeItem(this.ObjectBrowserPlugin, attItem, this);
                            item.Items.Add(subItem);
                        }
                    }
                    
                    // ContentTypeParticle is the compiled effective particle; at most one of the
                    // three casts below succeeds, so only one content branch runs.
                    XmlSchemaSequence schemaComplexSequence = schemaComplexType.ContentTypeParticle as XmlSchemaSequence;

                    if (schemaComplexSequence != null)
                    {
                        foreach (XmlSchemaObject schemaObj in schemaComplexSequence.Items)
                        {
                            this.TraverseSchema(schemaObj, item);
                        }
                    }
                    
                    XmlSchemaChoice schemaComplexChoice = schemaComplexType.ContentTypeParticle as XmlSchemaChoice;
                    if (schemaComplexChoice != null)
                    {
                        foreach (XmlSchemaObject schemaObj in schemaComplexChoice.Items)
                        {
                            this.TraverseSchema(schemaObj, item);
                        }
                    }

                    XmlSchemaAll schemaComplexAll = schemaComplexType.ContentTypeParticle as XmlSchemaAll;
                    if (schemaComplexAll != null)
                    {
                        foreach (XmlSchemaObject schemaObj in schemaComplexAll.Items)
                        {
                            this.TraverseSchema(schemaObj, item);
                        }
                    }
                }
            }
            else if (schemaObject is XmlSchemaChoice)
            {
                XmlSchemaChoice schemaChoice = schemaObject as XmlSchemaChoice;
                XmlElementItem item = new XmlElementItem(this.ObjectBrowserPlugin, schemaChoice, this);
                parent.Items.Add(item);

                foreach (XmlSchemaObject schemaObj in schemaChoice.Items)
                {
                    this.TraverseSchema(schemaObj, item);
                }

            }
            else if (schemaObject is XmlSchemaSequence)
            {
                XmlSchemaSequence schemaSequence = schemaObject as XmlSchemaSequence;
                XmlElementItem item = new XmlElementItem(this.ObjectBrowserPlugin, schemaSequence, this);
                parent.Items.Add(item);

                foreach (XmlSchemaObject schemaObj in schemaSequence.Items)
                {
                    this.TraverseSchema(schemaObj, item);
                }

            }
        }

        /// <summary>
        /// An element counts as imported when its namespace matches the namespace of any include.
        /// Only XmlSchemaImport entries are considered; xs:include and xs:redefine entries are
        /// skipped.
        /// </summary>
        private static bool IsImportedSchema(XmlSchemaElement element, XmlSchema xmlSchema)
        {
            // Entries in Includes that are not XmlSchemaImport give null from the cast and are
            // passed over.
            foreach (XmlSchemaObject imported in xmlSchema.Includes)
            {
                XmlSchemaImport importSchema = imported as XmlSchemaImport;
                if (importSchema != null && element.QualifiedName.Namespace == importSchema.Namespace)
                    return true;
            }
            return false;
        }

        private void ValidationHandler(object o, ValidationEventArgs e)
        {
        }

        /// <summary>
        /// Gets the drag data.
        /// </summary>
        /// <value>The drag data.</value>
        public override object DragData
        {
            // Each call builds a new XmlFieldPart for the whole field, addressed by the root path
            // "/", and returns it serialized.
            get
            {
                XmlFieldPart part = new XmlFieldPart(_xmlField, "/");
                
                // Process-scoped fields are marked as lists when the browser's context is a
                // succeeding rule, event succeeding rule or line rule; other scopes keep IsList as
                // the part was constructed.
                if (_xmlField.Scope == FieldScope.Process)
                {
                    if (ObjectBrowserPlugin.Context is SucceedingRule || ObjectBrowserPlugin.Context is EventSucceedingRule || ObjectBrowserPlugin.Context is LineRule)
                        part.IsList = true;
                    else
                        part.IsList = false;
                }

                part.SaveParentProcessInfo = true;

                return part.CloneToStream();
            }
        }

        /// <summary>
        /// Gets the drag data format.
        /// </summary>
        /// <value>The drag data format.</value>
        public override string DragDataFormat
        {
            get
            {
                return ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }

        /// <summary>
        /// Gets the namespace prefix.
        /// </summary>
        /// <param name="fullyQualifiedNamespace">The fully qualified namespace.</param>
        /// <returns></returns>
        public string GetNamespacePrefix(string fullyQualifiedNamespace)
        {
            // Compares namespaces ignoring case and returns the first matching prefix, or an empty
            // string when none matches. OnLoadItems must have loaded a schema first, because
            // _namespaces is null until then.
            foreach (XmlQualifiedName qName in _namespaces)
            {
                if (string.Compare(fullyQualifiedNamespace, qName.Namespace, true) == 0)
                {
                    return qName.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Raises the <see cref="E:SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserItem.ContextChanged"/> event.
        /// </summary>
        /// <param name="oldContext">The old context.</param>
        /// <param name="newContext">The new context.</param>
        protected override void OnContextChanged(object oldContext, object newContext)
        {
            base.OnContextChanged(oldContext, newContext);

            // The subscriptions made in the constructor are removed once the context object
            // changes; they are not added back here.
            if (oldContext != newContext)
            {
                if (_xmlField != null)
                    _xmlField.PropertyChanged -= new System.EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(this.OnXmlFieldPropertyChanged);

                if (this.DataBrowserPlugin != null)
                    this.DataBrowserPlugin.FieldCategoryVisibilityChanged -= OnFieldCategoryVisibilityChanged;
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Event handlers are detached only on explicit disposal; the references are cleared
            // either way so the node no longer holds the field or schema.
            if (disposing)
            {
                if (_xmlField != null)
                    _xmlField.PropertyChanged -= new System.EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(this.OnXmlFieldPropertyChanged);

                if (this.DataBrowserPlugin != null)
                    this.DataBrowserPlugin.FieldCategoryVisibilityChanged -= this.OnFieldCategoryVisibilityChanged;
            }

            _namespaces = null;
            _xmlSchemaObject = null;
            _xmlField = null;
            _mnuEdit = null;
            _mnuRemove = null;

            base.Dispose(disposing);
        }
        #endregion
    }
}
