/*
 * Shows one node of an XML field's schema tree, wrapping an element, complex type, simple type,
 * wildcard or attribute. The constructor sets the node's text, image and drag and query flags, and
 * for elements and attributes it caches a plain and a namespace-aware path step. FullXPath and
 * FullExtendedXPath build full paths by joining these steps up the chain of XmlItem parents to the
 * XmlFieldItem root. The context menu offers Add on elements and Delete below the top level. Each
 * edit goes through DataBrowserPlugin helpers, then the owning field node saves the schema and the
 * tree's Items are updated to match.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Plugins.Properties;
using System.ComponentModel.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners.ItemReferences;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ItemReferences;
using SourceCode.Workflow.Plugins.ObjectBrowser.Forms;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    /// <summary>
    /// A general schema tree node; the kind of schema object passed in decides how it looks and
    /// behaves.
    /// </summary>
    public class XmlItem : ObjectBrowserItem
    {
        /// <summary>
        /// Also stored in Tag. Child nodes read a parent's Tag as the owner when they delete
        /// themselves.
        /// </summary>
        XmlSchemaObject _xmlSchemaObject;
        XmlFieldItem _xmlFieldItem;
        /// <summary>
        /// Created once and added to every menu query for elements; its text is what the click
        /// handler matches for Add.
        /// </summary>
        ObjectBrowserVerb mnuAdd;

        /// <summary>
        /// This node's namespace-aware path step; it stays null for complex types, simple types and
        /// wildcards.
        /// </summary>
        private string _extendedXPath;
        private string _xpath;
        private XmlItemType _itemType;
        /// <summary>
        /// Kept in a field so Dispose can release the last Add window.
        /// </summary>
        IModalWindow myAddWindow;

        #region Constructors

        public XmlItem(ObjectBrowserPlugin plugin, XmlFieldItem xmlFieldItem, XmlSchemaObject xmlSchemaObject, XmlItemType itemType)
            : base(plugin)
        {
            _itemType = itemType;

            mnuAdd = new ObjectBrowserVerb(Resources.MenuItemText_Add, new EventHandler(OnMenuItemClick));
            _xmlSchemaObject = xmlSchemaObject;
            _xmlFieldItem = xmlFieldItem;
            // Tag holds the schema object that Add passes to the form as the parent and that child
            // nodes use on Delete.
            Tag = _xmlSchemaObject;
            AllowNameEdit = true;

            // For an element, Text starts as Name and is replaced by QualifiedName.Name when that
            // is non-empty.
            if (_xmlSchemaObject is XmlSchemaElement)
            {
                XmlSchemaElement xse = _xmlSchemaObject as XmlSchemaElement;
                //The Name Attribute Is Specified.
                Text = xse.Name;
                //The QualifiedName Attribute Is Specified.
                if (xse.QualifiedName != null)
                {
                    if (!string.IsNullOrEmpty(xse.QualifiedName.Name))
                    {
                        Text = xse.QualifiedName.Name;
                    }
                    if (string.IsNullOrEmpty(xse.QualifiedName.Namespace))
                    {
                        if (string.IsNullOrEmpty(xse.QualifiedName.Name))
                        {
                            _extendedXPath = string.Format("/*[local-name()='{0}']", xse.Name);
                            _xpath = string.Format("/{0}", xse.Name);
                        }
                        else
                        {
                            _extendedXPath = string.Format("/*[local-name()='{0}']", xse.QualifiedName.Name);
                            _xpath = string.Format("/{0}", xse.QualifiedName.Name);
                        }
                    }
                    else
                    {
                        _extendedXPath = string.Format("/*[local-name()='{0}' and namespace-uri()='{1}']", xse.QualifiedName.Name, xse.QualifiedName.Namespace);
                        // A prefix is only looked up when the field node holds a schema object;
                        // otherwise the plain step has no prefix.
                        if (XmlFieldItem.XmlSchemaObject != null)
                        {
                            string prefix = _xmlFieldItem.GetNamespacePrefix(xse.QualifiedName.Namespace);
                            _xpath = string.Format("/{0}:{1}", prefix, xse.QualifiedName.Name);
                        }
                        else
                        {
                            _xpath = string.Format("/{0}", xse.QualifiedName.Name);
                        }
                    }
                }

                // The inline SchemaType is preferred, and the compiled ElementSchemaType is the
                // fallback when it is null.
                XmlSchemaType type = (_xmlSchemaObject as XmlSchemaElement).SchemaType;
                if (type == null) type = (_xmlSchemaObject as XmlSchemaElement).ElementSchemaType;
                if (type == null) type = (_xmlSchemaObject as XmlSchemaElement).SchemaType;

                // An element with no resolved type is shown like a simple-typed leaf.
                if (type == null)
                {
                    AllowQuery = false;
                    AllowDrag = true;
                    Image = ObjectBrowserPlugin.Images["XmlItem"];
                }

                if (type is XmlSchemaSimpleType)
                {
                    AllowQuery = false;
                    AllowDrag = true;
                    Image = ObjectBrowserPlugin.Images["XmlItem"];
                }
                else if (type is XmlSchemaComplexType)
                {
                    // Complex-typed elements are shown as groups with querying allowed.
                    AllowQuery = true;
                    AllowDrag = true;
                    Image = ObjectBrowserPlugin.Images["XmlGroup"];
                }
                else
                {
                    //We will do this for display for unknown items.
                    AllowQuery = false;
                    Console.WriteLine(_xmlSchemaObject.GetType().ToString());
                }
            }
            else if (_xmlSchemaObject is XmlSchemaComplexType)
            {
                //Setting the drag data of complexType causes an exception in the dispatch.ModifyXMLFields.
                AllowDrag = false;
                AllowQuery = true;
                Text = (_xmlSchemaObject as XmlSchemaComplexType).Name;
                Image = ObjectBrowserPlugin.Images["XmlGroup"];
            }
            else if (_xmlSchemaObject is XmlSchemaSimpleType)
            {
                AllowDrag = false;
                AllowQuery = false;
                Text = (_xmlSchemaObject as XmlSchemaSimpleType).Name;
                Image = ObjectBrowserPlugin.Images["XmlItem"];
                AllowDrag = false;

            }
            else if (_xmlSchemaObject is XmlSchemaAny)
            {
                AllowDrag = false;
                AllowQuery = false;
                // Example: a wildcard with namespace "##other" is shown as "any ##other"; it can
                // be neither dragged nor queried.
                Text = "any " + (_xmlSchemaObject as XmlSchemaAny).Namespace;
                Image = ObjectBrowserPlugin.Images["XmlItem"];
            }
            else if (_xmlSchemaObject is XmlSchemaAttribute)
            {
                XmlSchemaAttribute xse = _xmlSchemaObject as XmlSchemaAttribute;
                AllowDrag = true;
                AllowQuery = false;
                Text = xse.Name;

                // Attributes use "/@name" for both steps. The namespace is not part of the
                // extended step here, and the qualified name is used when it has one.
                if ((_xmlSchemaObject as XmlSchemaAttribute).QualifiedName != null && !String.IsNullOrEmpty(xse.QualifiedName.Name))
                {
                    if (!String.IsNullOrEmpty(xse.QualifiedName.Name))
                    {
                        Text = xse.QualifiedName.Name;
                    }
                    _extendedXPath = string.Format("/@{0}", xse.QualifiedName.Name);
                    _xpath = string.Format("/@{0}", xse.QualifiedName.Name);
                }
                else
                {
                    _extendedXPath = string.Format("/@{0}", xse.Name);
                    _xpath = string.Format("/@{0}", xse.Name);
                }

                Image = ObjectBrowserPlugin.Images["XmlAttributeItem"];
            }
            else
            {
                Console.WriteLine(_xmlSchemaObject.GetType().ToString());
            }
        }

        #endregion Constructors

        /// <summary>
        /// Rebuilds the cached steps from the schema object's current names, using the same rules
        /// as the constructor. Text, image and flags are left as they are, and nodes that are
        /// neither elements nor attributes keep their cached paths.
        /// </summary>
        internal void UpdateXPath()
        {
            //Only Element Or Attribute Classes Should Get Here.
            if (_xmlSchemaObject is XmlSchemaElement)
            {
                XmlSchemaElement xse = _xmlSchemaObject as XmlSchemaElement;
                if (xse.QualifiedName != null)//The QualifiedName Attribute Is Specified.
                {
                    if (string.IsNullOrEmpty(xse.QualifiedName.Namespace))
                    {
                        if (string.IsNullOrEmpty(xse.QualifiedName.Name))
                        {
                            _extendedXPath = string.Format("/*[local-name()='{0}']", xse.Name);
                            _xpath = string.Format("/{0}", xse.Name);
                        }
                        else
                        {
                            _extendedXPath = string.Format("/*[local-name()='{0}']", xse.QualifiedName.Name);
                            _xpath = string.Format("/{0}", xse.QualifiedName.Name);
                        }
                    }
                    else
                    {
                        _extendedXPath = string.Format("/*[local-name()='{0}' and namespace-uri()='{1}']", xse.QualifiedName.Name, xse.QualifiedName.Namespace);
                        if (XmlFieldItem.XmlSchemaObject != null)
                        {
                            string prefix = _xmlFieldItem.GetNamespacePrefix(xse.QualifiedName.Namespace);
                            _xpath = string.Format("/{0}:{1}", prefix, xse.QualifiedName.Name);
                        }
                        else
                        {
                            _xpath = string.Format("/{0}", xse.QualifiedName.Name);
                        }
                    }
                }
            }
            else if (_xmlSchemaObject is XmlSchemaAttribute)
            {
                XmlSchemaAttribute xse = _xmlSchemaObject as XmlSchemaAttribute;
                if ((_xmlSchemaObject as XmlSchemaAttribute).QualifiedName != null && !String.IsNullOrEmpty(xse.QualifiedName.Name))
                {
                    _extendedXPath = string.Format("/@{0}", xse.QualifiedName.Name);
                    _xpath = string.Format("/@{0}", xse.QualifiedName.Name);
                }
                else
                {
                    _extendedXPath = string.Format("/@{0}", xse.Name);
                    _xpath = string.Format("/@{0}", xse.Name);
                }
            }
        }

        #region Properties

        public XmlFieldItem XmlFieldItem
        {
            get { return _xmlFieldItem; }
        }

        public XmlSchemaObject XmlSchemaObject
        {
            get { return _xmlSchemaObject; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Loads nothing; children show up when code adds them to Items, as the Add handlers below
        /// do.
        /// </summary>
        protected override void OnLoadItems()
        {
        }


        public override void QueryMenu(QueryMenuEventArgs e)
        {
            BuildMenu(_xmlSchemaObject, e);
        }

        /// <summary>
        /// Schema-set fields get no verbs at all, and this check is skipped when XmlField is null.
        /// Elements get Add. Delete is offered unless the object sits directly under the XmlSchema
        /// root.
        /// </summary>
        private void BuildMenu(XmlSchemaObject obj, QueryMenuEventArgs e)
        {
            if (_xmlFieldItem.XmlField != null)
            {
                if (_xmlFieldItem.XmlField.IsSchemaSet)
                {
                    return;
                }
            }

            if (obj is XmlSchemaElement)
            {
                XmlSchemaElement elem = obj as XmlSchemaElement;

                e.Verbs.Add(mnuAdd);
            }

            if (!(obj.Parent is XmlSchema))
            {
                ObjectBrowserVerb mnuDelete = new ObjectBrowserVerb("Delete", new EventHandler(OnMenuItemClick));
                e.Verbs.Add(mnuDelete);
            }
        }

        /// <summary>
        /// Sets the text and returns the same item so calls can be chained.
        /// </summary>
        ObjectBrowserMenuItem changeText(ObjectBrowserMenuItem item, string text)
        {
            item.Text = text;
            return item;
        }

        /// <summary>
        /// Dispatches on the verb's display text compared against the resource strings; a verb
        /// matching none of them does nothing.
        /// </summary>
        private void OnMenuItemClick(object sender, EventArgs e)
        {
            if (sender is ObjectBrowserVerb)
            {
                if ((sender as ObjectBrowserVerb).Text.CompareTo(Resources.MenuItemText_Add) == 0)
                {
                    AddFieldOrGroupForm2 form = new AddFieldOrGroupForm2();
                    // The form builds the new object under this node's schema object.
                    form.ParentSchemaObject = (XmlSchemaObject)Tag;
                    myAddWindow = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(ObjectBrowserPlugin.WindowHandle, form, new System.Windows.Size(400, 191), false);
                    myAddWindow.SetTitle(Resources.FormTitleAdd_XmlFieldGroupAddForm);
                    myAddWindow.IsDefaultButtonBehaviourEnabled = true;
                    myAddWindow.CreateButtonArea(true);
                    myAddWindow.ShowButton(ModalWindowButtonTypes.Ok);
                    myAddWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                    myAddWindow.Show();

                    // A node is added only when the form exposes a schema object after the window
                    // closes; the dialog result itself is not checked.
                    if (form.XmlSchemaObject != null)
                    {
                        XmlItem newItem = new XmlItem(ObjectBrowserPlugin, _xmlFieldItem, form.XmlSchemaObject, form.ItemType);
                        Items.Add(newItem);
                        _xmlFieldItem.SaveSchema();
                    }
                }
                else if ((sender as ObjectBrowserVerb).Text.CompareTo(Resources.MenuItemText_AddField) == 0)
                {
                    // Adds a non-repeating string element named "Field" under this schema object
                    // and a node for it.
                    XmlSchemaObject obj = DataBrowserPlugin.AddElementField(_xmlSchemaObject, "Field", "string", false, false, null);
                    XmlItem newItem = new XmlItem(ObjectBrowserPlugin, _xmlFieldItem, obj, XmlItemType.FieldElement);
                    Items.Add(newItem);
                    _xmlFieldItem.SaveSchema();
                }
                else if ((sender as ObjectBrowserVerb).Text.CompareTo(Resources.MenuItemText_AddGroup) == 0)
                {
                    // Adds a group named "Group" with every flag false.
                    XmlSchemaObject obj = DataBrowserPlugin.AddGroup(_xmlSchemaObject, "Group", false, false, false);
                    XmlItem newItem = new XmlItem(ObjectBrowserPlugin, _xmlFieldItem, obj, XmlItemType.Group);
                    Items.Add(newItem);
                    _xmlFieldItem.SaveSchema();
                }
                else if ((sender as ObjectBrowserVerb).Text.CompareTo(Resources.MenuItemText_AddAttribute) == 0)
                {
                    // Adds a string attribute named "Attribute".
                    XmlSchemaObject obj = DataBrowserPlugin.AddAttributeField(_xmlSchemaObject, "Attribute", "string", false, null);
                    XmlItem newItem = new XmlItem(ObjectBrowserPlugin, _xmlFieldItem, obj, XmlItemType.FieldAttribute);
                    Items.Add(newItem);
                    _xmlFieldItem.SaveSchema();
                }
                else if ((sender as ObjectBrowserVerb).Text.CompareTo("Delete") == 0)
                {
                    // The parent node's Tag is passed as the owner. Attributes go through
                    // RemoveAttributeField and all other kinds through RemoveGroup. The schema is
                    // saved before the node leaves the tree.
                    if (_xmlSchemaObject is XmlSchemaAttribute)
                    {
                        DataBrowserPlugin.RemoveAttributeField(_xmlSchemaObject, (Parent.Tag as XmlSchemaObject));
                        _xmlFieldItem.SaveSchema();
                        Parent.Items.Remove(this);
                    }
                    else
                    {
                        DataBrowserPlugin.RemoveGroup(_xmlSchemaObject, (Parent.Tag as XmlSchemaObject));
                        _xmlFieldItem.SaveSchema();
                        Parent.Items.Remove(this);
                    }
                }
            }
        }

        #endregion Methods

        #region Drag and Drop + Clipboard

        /// <summary>
        /// Unlike the attribute node, no list flag or value type is set here. SaveParentProcessInfo
        /// is turned on before the part is serialized.
        /// </summary>
        public override object DragData
        {
            get
            {
                return new XmlFieldPart(XmlFieldItem.XmlField, this.FullXPath, this.FullExtendedXPath) { SaveParentProcessInfo = true }.CloneToStream();
            }
        }

        public override string DragDataFormat
        {
            get { return ClipBoardFormats.CF_PersistableObjectFormat; }
        }

        /// <summary>
        /// Recursive: a parent XmlItem at "/Order" with a step "/p:Line" gives "/Order/p:Line".
        /// Directly under the field node only the own step is returned, and any other parent gives
        /// "".
        /// </summary>
        public string FullXPath
        {
            get
            {
                if (Parent is XmlItem)
                {
                    return (Parent as XmlItem).FullXPath + _xpath;
                }
                else if (Parent is XmlFieldItem)
                {
                    return _xpath;
                }

                return "";
            }
        }

        /// <summary>
        /// Same recursion over the namespace-aware steps.
        /// </summary>
        public string FullExtendedXPath
        {
            get
            {
                if (Parent is XmlItem)
                {
                    return (Parent as XmlItem).FullExtendedXPath + _extendedXPath;
                }
                else if (Parent is XmlFieldItem)
                {
                    return _extendedXPath;
                }

                return "";
            }
        }
        #endregion

        /// <summary>
        /// Disposes the Add window only on the disposing path. References are cleared in both cases
        /// before the base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (myAddWindow != null) { myAddWindow.Dispose(); }
            }

            _xmlSchemaObject = null;
            _xmlFieldItem = null;
            mnuAdd = null;
            _extendedXPath = null;
            _xpath = null;
            myAddWindow = null;
            base.Dispose(disposing);
        }
    }
}
