/*
 * Represents one node of an XML schema in the data browser tree: an element, a choice or a
 * sequence, holding the schema object and the XML field item that owns the schema. The constructor
 * picks the label, image, drag and query flags from the schema kind and repeat count, and stores
 * the node's own path steps. Full paths are built on demand by walking parent element nodes up to
 * the field item, and the drag payload uses them. The context-menu Add, Rename and Delete verbs
 * edit the schema inside a designer transaction, save it and update the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using System.Xml.Linq;
using System.Xml.Schema;
using SourceCode.Workflow.VisualDesigners;
using WHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
using System.Windows.Forms;
using System.ComponentModel.Design;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
  public class XmlElementItem : ObjectBrowserItem
  {
    public XmlElementItem(ObjectBrowserPlugin plugin, XmlSchemaObject schemaObject, XmlFieldItem xmlFieldItem)
      : base(plugin)
    {
      _schemaObject = schemaObject;
      _xmlFieldItem = xmlFieldItem;

      // A particle repeats only when maxOccurs is literally "unbounded", in any case, so
      // maxOccurs="5" leaves the node non-repeating. Non-particle schema objects never repeat.
      XmlSchemaParticle schemaParticle = schemaObject as XmlSchemaParticle;
       // IsRepeating
      if (schemaParticle != null && !string.IsNullOrEmpty(schemaParticle.MaxOccursString) &&
        schemaParticle.MaxOccursString.Equals("unbounded", StringComparison.InvariantCultureIgnoreCase))
      {
        _isRepeating = true;
      }

      XmlSchemaElement element = schemaObject as XmlSchemaElement;
      if (element != null)
      {
        // When the element has no namespace the plain Name is used, otherwise the qualified local
        // name; the namespace goes only into the extended path.
        SetXPaths(string.IsNullOrEmpty(element.QualifiedName.Namespace) ? element.Name : element.QualifiedName.Name, element.QualifiedName.Namespace);

        // text
        this.Text = element.QualifiedName.Name;

        // image
        XmlSchemaComplexType schemaComplexType = element.ElementSchemaType as XmlSchemaComplexType;
        // Complex types split two ways. With a content model, only simple content makes the node
        // queryable and draggable with an item image, and other content models leave the flags and
        // image at their defaults. With no content model the node is a group (the same test
        // IsGroup uses) and gets a group image.
        if (schemaComplexType != null)
        {
          if (schemaComplexType.ContentModel != null)
          {
            if (schemaComplexType.ContentModel is XmlSchemaSimpleContent)
            {
              // queryable
              this.AllowQuery = true;
              this.AllowDrag = true;
              // set the repeating images if necessary
              if (_isRepeating)
              {
                this.Image = ObjectBrowserPlugin.Images["XmlItemRepeating"];
              }
              else
              {
                this.Image = ObjectBrowserPlugin.Images["XmlItem"];
              }
            }
          }
          else
          {
            // queryable
            this.AllowQuery = true;
            this.AllowDrag = true;
            // set the repeating images if necessary
            if (_isRepeating)
            {
              this.Image = ObjectBrowserPlugin.Images["XmlGroupRepeating"];
            }
            else
            {
              this.Image = ObjectBrowserPlugin.Images["XmlGroup"];
            }
          }
        }

        XmlSchemaSimpleType schemaSimpleType = element.ElementSchemaType as XmlSchemaSimpleType;
        // Simple-typed elements are leaf values: draggable but not queryable, with an item image.
        if (schemaSimpleType != null)
        {
          // not queryable
          this.AllowQuery = false;
          this.AllowDrag = true;
          // set the repeating images if necessary
          if (_isRepeating)
          {
            this.Image = ObjectBrowserPlugin.Images["XmlItemRepeating"];
          }
          else
          {
            this.Image = ObjectBrowserPlugin.Images["XmlItem"];
          }
        }
      }
      else if (schemaObject is XmlSchemaChoice)
      {
        // not draggable
        this.AllowDrag = false;
        // no name edit allowed
        this.AllowNameEdit = false;
        // Choice and sequence nodes never call SetXPaths, so their path steps stay null and add
        // nothing when children concatenate paths through them.
        this.Text = "(Choice)";
        // set the repeating images if necessary
        if (_isRepeating)
        {
          this.Image = ObjectBrowserPlugin.Images["XmlGroupRepeating"];
        }
        else
        {
          this.Image = ObjectBrowserPlugin.Images["XmlGroup"];
        }
      }
      else if (schemaObject is XmlSchemaSequence)
      {
        // not draggable
        this.AllowDrag = false;
        // no name edit allowed
        this.AllowNameEdit = false;
        this.Text = "(Sequence)";
        // set the repeating images if necessary
        if (_isRepeating)
        {
          this.Image = ObjectBrowserPlugin.Images["XmlGroupRepeating"];
        }
        else
        {
          this.Image = ObjectBrowserPlugin.Images["XmlGroup"];
        }
      }
    }

    internal bool IsGroup
    {
      get
      {
        bool isGroup = false;
        // True only for an element whose type is complex with no content model; choices, sequences
        // and simple-content elements are not groups. Add and Rename use it to tell the form
        // whether this node is a group or a field element.
        if(this._schemaObject is XmlSchemaElement)
        {
          XmlSchemaComplexType complexType = ((XmlSchemaElement)this._schemaObject).ElementSchemaType as XmlSchemaComplexType;
          if(complexType != null && complexType.ContentModel == null)
          {
              isGroup = true;
          }
        }
        return isGroup;
      }
    }

    private System.Xml.Schema.XmlSchemaObject _schemaObject;
    internal System.Xml.Schema.XmlSchemaObject XmlSchemaObject
    {
      get { return _schemaObject; }
    }

    /// <summary>
    /// The owning field item: its XmlField supplies the imported flag, scope and service provider,
    /// and SaveSchema writes changes back.
    /// </summary>
    XmlFieldItem _xmlFieldItem;

    public override void QueryMenu(QueryMenuEventArgs e)
    {
      base.QueryMenu(e);

      // Imported schemas get only the base verbs, so their nodes cannot be added to, renamed or
      // deleted here.
      if (_xmlFieldItem.XmlField.ImportedSchema)
      {
        return;
      }

      // Add...
      ObjectBrowserVerb menuItem = new ObjectBrowserVerb("Add...", OnMenuItemClick);
      // OnMenuItemClick matches these verb texts, so any change to them must be made in both
      // places.
      e.Verbs.Add(menuItem);

      // Rename...
      menuItem = new ObjectBrowserVerb("Rename", OnMenuItemClick);
      e.Verbs.Add(menuItem);


      // A node whose parent is the field item itself is offered no Delete verb.
      if (!(Parent is XmlFieldItem))
      {
        // Delete
        menuItem = new ObjectBrowserVerb("Delete", OnMenuItemClick);
        e.Verbs.Add(menuItem);
      }
    }

    /// <summary>
    /// Dispatches on the clicked verb's text, case-insensitively. Each branch may open a designer
    /// transaction. The finally block commits it only when commitTrans was set and otherwise
    /// cancels it, then disposes it, so a cancelled dialog or an exception rolls the transaction
    /// back.
    /// </summary>
    private void OnMenuItemClick(object sender, EventArgs e)
    {
      SourceCode.Framework.ModalWindowButtonTypes buttonType;
      DesignerTransaction trans = null;
      bool commitTrans = false;
      try
      {
        if ((sender as ObjectBrowserVerb).Text.Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
        {
          buttonType = WHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Information,
            Properties.Resources.MessageBoxTitle_General,
            Properties.Resources.MessageBoxMessage_XmlFieldRemoveElement,
            new SourceCode.Framework.ModalWindowButtonTypes[]
          {
            SourceCode.Framework.ModalWindowButtonTypes.Yes, SourceCode.Framework.ModalWindowButtonTypes.No
          });

          // Declining returns before any transaction is opened, so the finally block has nothing
          // to do.
          if (buttonType == SourceCode.Framework.ModalWindowButtonTypes.No)
          {
            return;
          }

          trans = DataBrowserPlugin.CreateTransaction("Delete Xml Element", DataBrowserPlugin.GetServiceProvider(_xmlFieldItem.XmlField));

          // Only an element held in a sequence can be removed; for any other parent nothing
          // changes and the transaction is cancelled.
          XmlSchemaSequence parentSequence = _schemaObject.Parent as XmlSchemaSequence;
          if (parentSequence != null)
          {
            // remove the schema object from the sequence
            parentSequence.Items.Remove(_schemaObject);
            // save schema
            _xmlFieldItem.SaveSchema();
            // remove this item from the browser tree
            this.Parent.Items.Remove(this);

            // The schema is changed and saved before the tree node is removed, and commitTrans is
            // set only after all three steps succeed.
            commitTrans = true;
          }
        }
        else if ((sender as ObjectBrowserVerb).Text.Equals("Add...", StringComparison.InvariantCultureIgnoreCase))
        {
          AddFieldOrGroupForm2 form = new AddFieldOrGroupForm2();
          form.ParentSchemaObject = _schemaObject;
          // The form receives this node's schema object as the parent of the new item, and its
          // kind as group or field element.
          if (IsGroup)
            form.ParentItemType = XmlItemType.Group;
          else
            form.ParentItemType = XmlItemType.FieldElement;

          IModalWindow modalWindow = WHost.ModalWindow.ShowModalWindow(ObjectBrowserPlugin.WindowHandle, form, new System.Windows.Size(400.0d, 191.0d), false);
          modalWindow.SetTitle(Properties.Resources.FormTitleAdd_XmlFieldGroupAddForm);
          modalWindow.IsDefaultButtonBehaviourEnabled = true;
          modalWindow.CreateButtonArea(true);
          modalWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.OK);
          modalWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.Cancel);

          // The transaction is opened before the dialog is shown, and it is committed on OK even
          // if the form returns no schema object.
          trans = DataBrowserPlugin.CreateTransaction("Add Xml Element", DataBrowserPlugin.GetServiceProvider(_xmlFieldItem.XmlField));
          modalWindow.Show();
          // OK counts only when DialogResult is a Windows Forms DialogResult equal to OK; any
          // other value, including null, cancels.
          if (modalWindow.DialogResult is System.Windows.Forms.DialogResult && (System.Windows.Forms.DialogResult)modalWindow.DialogResult == System.Windows.Forms.DialogResult.OK)
          {
            commitTrans = true;
            if (form.XmlSchemaObject != null)
            {
              // update the schema
              _xmlFieldItem.SaveSchema();

              // insert into subtree
              if (form.ItemType == XmlItemType.FieldElement || form.ItemType == XmlItemType.Group || form.ItemType == XmlItemType.None)
              {
                // An ItemType of FieldElement, Group or None is shown as an element node.
                XmlElementItem newElementItem = new XmlElementItem(ObjectBrowserPlugin, form.XmlSchemaObject as XmlSchemaElement, _xmlFieldItem);
                this.Items.Add(newElementItem);
              }
              else
              {
                // Any other item type is shown as an attribute node under this element.
                XmlAttributeItem newAttributeItem = new XmlAttributeItem(ObjectBrowserPlugin, form.XmlSchemaObject as XmlSchemaAttribute, _xmlFieldItem);
                this.Items.Add(newAttributeItem);
              }
            }
          }
        }
        else if ((sender as ObjectBrowserVerb).Text.Equals("Rename", StringComparison.InvariantCultureIgnoreCase))
        {
          AddFieldOrGroupForm2 form = new AddFieldOrGroupForm2();

          // The form opens in rename mode, prefilled with the current label and this node's schema
          // object.
          form.FieldName = this.Text;
          if (IsGroup)
            form.ItemType = XmlItemType.Group;
          else
            form.ItemType = XmlItemType.FieldElement;
          form.XmlSchemaObject = this._schemaObject;
          form.RenameMode = true;

          IModalWindow modalWindow = WHost.ModalWindow.ShowModalWindow(ObjectBrowserPlugin.WindowHandle, form, new System.Windows.Size(400.0d, 191.0d), false);
          modalWindow.SetTitle(Properties.Resources.FormTitleAdd_XmlFieldGroupAddForm);
          modalWindow.IsDefaultButtonBehaviourEnabled = true;
          modalWindow.CreateButtonArea(true);
          modalWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.OK);
          modalWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.Cancel);

          trans = DataBrowserPlugin.CreateTransaction("Rename Xml Element", DataBrowserPlugin.GetServiceProvider(_xmlFieldItem.XmlField));
          modalWindow.Show();
          if (modalWindow.DialogResult is System.Windows.Forms.DialogResult && (System.Windows.Forms.DialogResult)modalWindow.DialogResult == System.Windows.Forms.DialogResult.OK)
          {
            commitTrans = true;
            // edit the object name in the parent xml field
            DataBrowserPlugin.ChangeXmlSchemaObjectName(_schemaObject, form.FieldName);
            // The schema name is changed before the tree text and the cached path steps, and the
            // whole schema of the field is saved afterwards.
            this.Text = form.FieldName;
            SetXPaths(form.FieldName, (_schemaObject as XmlSchemaElement).QualifiedName.Namespace);
            DataBrowserPlugin.SaveSchema(_xmlFieldItem.XmlField, _xmlFieldItem.XmlSchemaObject as XmlSchema);
          }
        }
      }
      finally
      {
        if (trans != null)
        {
          if (commitTrans)
            trans.Commit();
          else
            trans.Cancel();

          ((IDisposable)trans).Dispose();
        }
      }
    }

    #region Drag and drop support

    /// <summary>
    /// Packs the field and both full paths into a field part, sets its list flag and value type,
    /// and returns it serialized to a stream.
    /// </summary>
    public override object DragData
    {
      get
      {
        XmlFieldPart part = new XmlFieldPart(this._xmlFieldItem.XmlField, FullXPath, FullExtendedXPath);
        // For item-scoped fields the list flag depends only on the designer context: true for
        // succeeding, event succeeding and line rules, false elsewhere, whatever this node's
        // repeat count. Other scopes mark a list when this node or any element ancestor repeats.
        if (_xmlFieldItem.XmlField.Scope == FieldScope.Item)
        {
          // Conditions on item fields don't support IsList, so set list to true if it's on a rule.
          if (ObjectBrowserPlugin.Context is SucceedingRule || ObjectBrowserPlugin.Context is EventSucceedingRule || ObjectBrowserPlugin.Context is LineRule)
          {
            part.IsList = true;
          }
          else
          {
            part.IsList = false;
          }
        }
        else
          part.IsList = IsRepeating || HasRepeatingParent();

        part.ValueType = DataBrowserPlugin.GetXmlSchemaObjectType(this._schemaObject);
        return part.CloneToStream();
      }
    }

    /// <summary>
    /// Drag data is offered in the framework's persistable-object clipboard format, which matches
    /// the stream DragData returns.
    /// </summary>
    public override string DragDataFormat
    {
      get
      {
        return SourceCode.Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat;
      }
    }
    #endregion

    private string _extendedXPath;
    private string _xpath;

    /// <summary>
    /// This element's own path steps: its name, and a local-name step that names its namespace
    /// when it has one.
    /// </summary>
    private void SetXPaths(string name, string ns)
    {
      _xpath = string.Format("/{0}", name);
      _extendedXPath = string.IsNullOrEmpty(ns)
        ? string.Format("/*[local-name()='{0}']", name)
        : string.Format("/*[local-name()='{0}' and namespace-uri()='{1}']", name, ns);
    }

    public string FullXPath
    {
      get
      {
        // Concatenates steps from the nearest field item down: field, Order, Lines, Line yields
        // "/Order/Lines/Line". A node not under a field item returns an empty string.
        if ((Parent is XmlElementItem))
          return ((XmlElementItem)Parent).FullXPath + _xpath;
        else if (Parent is XmlFieldItem)
          return _xpath;
        else
          return "";
      }
    }

    public string FullExtendedXPath
    {
      get
      {
        // Built the same way as FullXPath but from the extended steps, so each level adds one
        // local-name predicate step.
        if (Parent is XmlElementItem)
          return ((XmlElementItem)Parent).FullExtendedXPath + _extendedXPath;
        else if (Parent is XmlFieldItem)
          return _extendedXPath;
        else
          return "";
      }
    }

    private bool _isRepeating;

    /// <summary>
    /// Gets a value indicating whether this element is repeating.
    /// </summary>
    /// <value><c>true</c> if this element is repeating; otherwise, <c>false</c>.</value>
    public bool IsRepeating
    {
      get { return _isRepeating; }
    }

    /// <summary>
    /// Determines whether this element has a repeating parent.
    /// </summary>
    /// <returns>
    /// 	<c>true</c> if this element has a repeating parent; otherwise, <c>false</c>.
    /// </returns>
    internal bool HasRepeatingParent()
    {
      // Climbs only through element nodes and stops at the first parent of another type, such as
      // the field item. Choice and sequence nodes count, since they are element items too.
      for (ObjectBrowserItem item = this.Parent; item != null && item is XmlElementItem; item = item.Parent)
      {
        if (((XmlElementItem)item).IsRepeating)
          return true;
      }
      return false;
    }
  }
}
