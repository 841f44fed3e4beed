/*
 * Shows one XML schema attribute as a draggable leaf in the data browser tree and lets the user
 * rename or delete it. The constructor caches two path steps for the attribute: a plain "/@name"
 * step and an extended step that matches by local name and namespace URI. FullXPath and
 * FullExtendedXPath join those steps onto the parent element's paths, and DragData packs both into
 * an XmlFieldPart. Rename and Delete run inside a designer transaction. The transaction commits
 * only when the schema change was made, and is cancelled otherwise.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.VisualDesigners.ItemReferences;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Plugins.ItemReferences;
using SourceCode.Workflow.Plugins.ObjectBrowser.Forms;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    /// <summary>
    /// A leaf node for one attribute; it has no children and its Text is the attribute's name.
    /// </summary>
    public class XmlAttributeItem : ObjectBrowserItem
    {
        #region Fields
        /// <summary>
        /// The attribute's schema object; Delete removes it from its owner and Rename renames it.
        /// </summary>
        XmlSchemaAttribute _attribute;
        /// <summary>
        /// The field node that owns the schema; used to save changes, to reach the XmlField and its
        /// settings, and to get a service provider for transactions.
        /// </summary>
        XmlFieldItem _xmlFieldItem;
        /// <summary>
        /// This attribute's own path step, matched by local name and namespace URI; parent paths
        /// are prepended to it on read.
        /// </summary>
        string _extendedXPath;
        string _xpath;

        #endregion Fields

        #region Constructors

        public XmlAttributeItem(ObjectBrowserPlugin plugin, XmlSchemaAttribute attribute, XmlFieldItem xmlFieldItem)
            : base(plugin)
        {
            _attribute = attribute;
            _xmlFieldItem = xmlFieldItem;

            //The Name Attribute Is Specified.
            if (attribute.QualifiedName.IsEmpty)
            {
                Text = attribute.Name;
            }
            else
            {
                Text = attribute.QualifiedName.Name;
            }

            // With no namespace both cached steps are "/@name". With a namespace, only the
            // extended step carries it, so the match works whatever prefix the instance document
            // uses.
            if (string.IsNullOrEmpty(attribute.QualifiedName.Namespace))
            {
                _extendedXPath = string.Format(_xPathFormat, attribute.QualifiedName.Name);
            }
            else
            {
                _extendedXPath = string.Format(_extendedXPathFormat, attribute.QualifiedName.Name, attribute.QualifiedName.Namespace);
            }
            _xpath = string.Format(_xPathFormat, attribute.QualifiedName.Name);

            AllowQuery = false;
            AllowDrag = true;
            Image = ObjectBrowserPlugin.Images["XmlAttributeItem"];
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Example with name "id" and namespace "urn:a": "/@*[local-name()='id' and
        /// namespace-uri()='urn:a']".
        /// </summary>
        const string _extendedXPathFormat = "/@*[local-name()='{0}' and namespace-uri()='{1}']";
        const string _xPathFormat = "/@{0}";

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);
            // Attributes of an imported schema keep only the base verbs and get no Rename or
            // Delete.
            if (_xmlFieldItem.XmlField.ImportedSchema) { return; }

            //Edit
            ObjectBrowserVerb edit = new ObjectBrowserVerb("Rename", new EventHandler(OnMenuItemClick));
            e.Verbs.Add(edit);

            //Delete
            ObjectBrowserVerb mnuDelete = new ObjectBrowserVerb("Delete", new EventHandler(OnMenuItemClick));
            e.Verbs.Add(mnuDelete);
        }

        private void OnMenuItemClick(object sender, EventArgs e)
        {
            System.ComponentModel.Design.DesignerTransaction xmlFieldTransaction = null;
            bool commit = false;

            try
            {
                // Verbs are told apart by their display text, compared case-insensitively.
                if ((sender as ObjectBrowserVerb).Text.Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Answering No returns before a transaction exists, so the finally block has
                    // nothing to close.
                    if (SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Warning, Resources.MessageBoxTitle_General, Resources.MessageBoxMessage_XmlFieldRemoveAttribute, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No }) == ModalWindowButtonTypes.No)
                    {
                        return;
                    }

                    // Finds the schema object that holds the attribute. If the attribute has no
                    // schema parent, the owning element node's compiled ElementSchemaType is used
                    // instead, and the element itself when that type is null.
                    XmlSchemaObject parent = _attribute.Parent;
                    if (parent == null)
                    {
                        XmlElementItem parentItem = Parent as XmlElementItem;
                        if (parentItem != null)
                        {
                            parent = parentItem.XmlSchemaObject;
                            if (parentItem.XmlSchemaObject != null)
                            {
                                parent = (parentItem.XmlSchemaObject as XmlSchemaElement).ElementSchemaType;
                            }
                        }
                    }

                    // Opened before the schema is changed so that the removal and the save form
                    // one transaction; the finally block commits or cancels it.
                    xmlFieldTransaction = DataBrowserPlugin.CreateTransaction("Delete Xml Attribute", DataBrowserPlugin.GetServiceProvider(_xmlFieldItem.XmlField));

                    // Only complex types and simple-content extensions are handled; for any other
                    // owner commit stays false and the transaction is cancelled.
                    XmlSchemaComplexType complexType = parent as XmlSchemaComplexType;
                    if (complexType != null)
                    {
                        // The attribute leaves the schema, the schema is saved, and only then is
                        // the node taken out of the tree.
                        complexType.Attributes.Remove(_attribute);
                        _xmlFieldItem.SaveSchema();
                        Parent.Items.Remove(this);

                        commit = true;
                    }

                    XmlSchemaSimpleContentExtension simpleContentExtension = parent as XmlSchemaSimpleContentExtension;
                    if (simpleContentExtension != null)
                    {
                        simpleContentExtension.Attributes.Remove(_attribute);
                        _xmlFieldItem.SaveSchema();
                        Parent.Items.Remove(this);

                        commit = true;
                        // Returning here still runs the finally block, which commits.
                        return;
                    }

                }
                else if ((sender as ObjectBrowserVerb).Text.Equals("Rename", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The form opens in rename mode, prefilled with the current name and bound to
                    // this attribute.
                    AddFieldOrGroupForm2 form = new AddFieldOrGroupForm2();
                    form.FieldName = Text;
                    form.RenameMode = true;
                    form.ItemType = XmlItemType.FieldAttribute;
                    form.XmlSchemaObject = _attribute;
                    IModalWindow myAddWindow = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(ObjectBrowserPlugin.WindowHandle, form, new System.Windows.Size(400, 191), false);
                    myAddWindow.SetTitle(Resources.FormTitleAdd_XmlFieldGroupAddForm);
                    myAddWindow.IsDefaultButtonBehaviourEnabled = true;
                    myAddWindow.CreateButtonArea(true);
                    myAddWindow.ShowButton(ModalWindowButtonTypes.Ok);
                    myAddWindow.ShowButton(ModalWindowButtonTypes.Cancel);

                    // Opened before the window is shown; a Cancel or closed window leaves commit
                    // false, so the transaction is cancelled.
                    xmlFieldTransaction = DataBrowserPlugin.CreateTransaction("Rename Xml Attribute", DataBrowserPlugin.GetServiceProvider(_xmlFieldItem.XmlField));

                    myAddWindow.Show();
                    // The dialog result must be a Windows Forms OK value; any other or null result
                    // counts as a cancel.
                    if (myAddWindow.DialogResult != null && myAddWindow.DialogResult is System.Windows.Forms.DialogResult && (System.Windows.Forms.DialogResult)myAddWindow.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        commit = true;
                        // The schema object is renamed and saved, and the cached path strings here
                        // are rebuilt with the new name.
                        DataBrowserPlugin.ChangeXmlSchemaObjectName(_attribute, form.FieldName);
                        Text = form.FieldName;
                        _xpath = string.Format(_xPathFormat, form.FieldName);
                        // The namespace is read back from the renamed attribute. Example: renaming
                        // to "code" in "urn:a" gives "/@code" and "/@*[local-name()='code' and
                        // namespace-uri()='urn:a']".
                        _extendedXPath = string.IsNullOrEmpty(_attribute.QualifiedName.Namespace) ? _xpath : string.Format(_extendedXPathFormat, form.FieldName, _attribute.QualifiedName.Namespace);
                        DataBrowserPlugin.SaveSchema(_xmlFieldItem.XmlField, _xmlFieldItem.XmlSchemaObject as XmlSchema);
                    }

                }
            }
            finally
            {
                // Null when Delete was declined or the verb text matched neither branch.
                if (xmlFieldTransaction != null)
                {
                    if (commit)
                    {
                        xmlFieldTransaction.Commit();
                    }
                    else
                    {
                        xmlFieldTransaction.Cancel();
                    }

                    (xmlFieldTransaction as IDisposable)?.Dispose();
                }
            }
        }

        #endregion Query Menu

        #region Drag & Drop + Clipboard

        /// <summary>
        /// Builds an XmlFieldPart with both full paths, marks whether the value is a list, records
        /// the attribute's value type, and returns it serialized by CloneToStream.
        /// </summary>
        public override object DragData
        {
            get
            {
                XmlFieldPart returnValue = new XmlFieldPart(_xmlFieldItem.XmlField, this.FullXPath, this.FullExtendedXPath);
                bool isList = false;
                if (Parent is XmlElementItem)
                {
                    // For rule-scoped fields the list flag depends on the rule kind: it is true
                    // for succeeding, event-succeeding and line rules and false for other rule
                    // contexts.
                    if (_xmlFieldItem.XmlField.Scope == FieldScope.Rule)
                    {
                        if (ObjectBrowserPlugin.Context is SucceedingRule ||
                            ObjectBrowserPlugin.Context is EventSucceedingRule ||
                            ObjectBrowserPlugin.Context is LineRule)
                        {
                            isList = true;
                        }
                        else
                        {
                            isList = false;
                        }
                    }
                    else
                    {
                        // Outside rules, the attribute counts as a list when its element, or any
                        // element above it, repeats.
                        isList = (Parent as XmlElementItem).IsRepeating || (Parent as XmlElementItem).HasRepeatingParent();
                    }
                }

                returnValue.IsList = isList;
                returnValue.ValueType = DataBrowserPlugin.GetXmlSchemaObjectType(_attribute);
                return returnValue.CloneToStream();
            }
        }

        public override string DragDataFormat
        {
            get { return ClipBoardFormats.CF_PersistableObjectFormat; }
        }

        public string FullXPath
        {
            get
            {
                if (Parent is XmlElementItem)
                {
                    return (Parent as XmlElementItem).FullXPath + _xpath;
                }
                else if (Parent is XmlFieldItem)
                {
                    return _xpath;
                }

                // Any other parent, including none, yields an empty path.
                return "";
            }
        }

        /// <summary>
        /// Same joining as FullXPath but with the namespace-aware steps, so the result is built
        /// entirely from extended steps.
        /// </summary>
        public string FullExtendedXPath
        {
            get
            {
                if (Parent is XmlElementItem)
                {
                    return (Parent as XmlElementItem).FullExtendedXPath + _extendedXPath;
                }
                else if (Parent is XmlFieldItem)
                {
                    return _extendedXPath;
                }

                return "";
            }
        }

        #endregion Drag & Drop + Clipboard
    }
}
