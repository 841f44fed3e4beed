/*
 * Provides the dialog body for adding a node to an XML schema: an element field, an attribute
 * field or a group, with a name, data type and repeating and blank flags. It must sit in a Canvas
 * whose parent is an IModalWindowCanvas, because on Loaded it hooks the modal window's OK and
 * Cancel events through that chain. On OK it validates the name and, unless RenameMode is set,
 * calls DataBrowserPlugin to create the schema object under ParentSchemaObject. It stores the
 * result in XmlSchemaObject and ItemType for the caller to read. In rename mode it only records
 * FieldName. The dataTypes table ties each display name in cboDataType to the XSD type name
 * written to the schema.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Framework;
using SourceCode.Workflow.Plugins.DataModel;
using W = System.Windows;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
  /// <summary>
  /// Interaction logic for AddFieldOrGroupForm2.xaml
  /// </summary>
  public partial class AddFieldOrGroupForm2 : Canvas
  {
    /// <summary>
    /// Existing schema object whose values prefill the form, or the object created on OK; null
    /// means a new entry.
    /// </summary>
    XmlSchemaObject _xmlSchemaObject;
    /// <summary>
    /// Schema node that new groups and fields are added under.
    /// </summary>
    XmlSchemaObject _parentSchemaObject;

    public XmlSchemaObject ParentSchemaObject
    {
      get
      {
        return _parentSchemaObject;
      }
      set
      {
        _parentSchemaObject = value;
      }
    }

    public XmlSchemaObject XmlSchemaObject
    {
      get
      {
        return _xmlSchemaObject;
      }
      set
      {
        _xmlSchemaObject = value;
      }
    }

    XmlItemType _itemType;
    XmlItemType _parentItemType;

    public XmlItemType ItemType
    {
      get
      {
        return _itemType;
      }
      set
      {
        _itemType = value;
      }
    }

    public XmlItemType ParentItemType
    {
      get
      {
        return _parentItemType;
      }
      set
      {
        _parentItemType = value;
      }
    }

    /// <summary>
    /// Gives the XSD type name of the current attribute or element, and "string" when there is none
    /// or it is of another kind; for a new entry this selects String.
    /// </summary>
    private string GetXmlSchemaObjectType()
    {
      if (_xmlSchemaObject == null)
        return "string";
      else if (_xmlSchemaObject is XmlSchemaAttribute)
        return ((XmlSchemaAttribute)_xmlSchemaObject).SchemaTypeName.Name;
      else if (_xmlSchemaObject is XmlSchemaElement)
        return ((XmlSchemaElement)_xmlSchemaObject).SchemaTypeName.Name;

      return "string";
    }

    public AddFieldOrGroupForm2(System.Xml.Schema.XmlSchemaObject parentSchemaObject): this()
    {
        _parentSchemaObject = parentSchemaObject;
        
    }
    


    /// <summary>
    /// Rows are display name and XSD type name; cboDataType is filled in row order, so its
    /// SelectedIndex indexes this table directly.
    /// </summary>
    string[,] dataTypes = new String[,]
    {
      {
        "Boolean",
        "boolean"
        },
      {
        "Date",
        "date"
        },
      {
        "DateTime",
        "dateTime"
        },
      {
        "Decimal",
        "decimal"
        },
      {
        "Double",
        "double"
        },
      {
        "Integer",
        "int"
        },
      {
        "Long",
        "long"
        },
      {
        "String",
        "string"
        }
    };

    public AddFieldOrGroupForm2()
    {
      InitializeComponent();
      this.Loaded += new RoutedEventHandler(AddFieldOrGroupForm2_Loaded);
    }

    /// <summary>
    /// Runs once: it hooks OK and Cancel on the hosting modal window, fills the combo boxes, hides
    /// the default namespace and value inputs, then reflects the existing schema object in the
    /// controls.
    /// </summary>
    private void AddFieldOrGroupForm2_Loaded(object sender, RoutedEventArgs e)
    {
        ((this.Parent as System.Windows.Controls.Canvas).Parent as SourceCode.Framework.IModalWindowCanvas).ModalWindow.OKClicked+= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_OKClicked);
        ((this.Parent as System.Windows.Controls.Canvas).Parent as SourceCode.Framework.IModalWindowCanvas).ModalWindow.CancelClicked+=  new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_CancelClicked);

      PopulateComboBoxes();



      // Hide DefNS and DefValue by default
      lblDefNS.Visibility = Visibility.Hidden;
      txtDefNS.Visibility = Visibility.Hidden;
      lblDefValue.Visibility = Visibility.Hidden;
      txtDefValue.Visibility = Visibility.Hidden;

      txtName.Focus();

      // If the field is existing get the DataType.
      String type = GetXmlSchemaObjectType();
      // Maps the XSD type back to a display name case-insensitively; for example SchemaTypeName
      // "dateTime" matches row 2 and selects "DateTime", and an unknown type leaves the default
      // String.
      for (int i = 0; i < dataTypes.GetLength(0); i++)
      {
        if (String.Compare(type, dataTypes[i, 1], true) == 0)
        {
          cboDataType.SelectedItem = dataTypes[i, 0];
          break;
        }
      }

      // If the field is existing get and parse chkRepeating and chkBlank.
      if (_xmlSchemaObject != null)
      {
        XmlSchemaParticle p = _xmlSchemaObject as XmlSchemaParticle;
        if (p != null)
        {
          // A MaxOccursString of "unbounded" ticks Repeating; a MinOccurs of 1 or more ticks
          // Blank.
          if (!String.IsNullOrEmpty(p.MaxOccursString) && p.MaxOccursString.Equals("unbounded", StringComparison.InvariantCultureIgnoreCase))
          {
            chkRepeating.IsChecked = true;
          }
          if (p.MinOccurs > 0)
            chkBlank.IsChecked = true;
        }
      }

      // Detaching itself keeps a second Loaded, for example after the control is re-parented, from
      // subscribing the window buttons twice.
      this.Loaded -= new RoutedEventHandler(AddFieldOrGroupForm2_Loaded);
    }



    /// <summary>
    /// Walks Parent, then that Canvas's Parent, to the modal window and sets its DialogResult; if
    /// any link in the chain is missing it does nothing.
    /// </summary>
    private void SetDialogResult(System.Windows.Forms.DialogResult dialogResult)
    {
      Canvas c = this.Parent as Canvas;
      if(c == null)
        return;
      else if(c.Parent ==null)
        return;

      IModalWindowCanvas canvas = c.Parent as IModalWindowCanvas;
      if (canvas == null)
        return;

      if (canvas.ModalWindow != null)
      {
        canvas.ModalWindow.DialogResult = dialogResult;
      }
    }

    void ModalWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
    {
        SetDialogResult(System.Windows.Forms.DialogResult.Cancel);
        UnsubscribeButtonEvents();
    }

    private void UnsubscribeButtonEvents()
    {
        ((this.Parent as System.Windows.Controls.Canvas).Parent as SourceCode.Framework.IModalWindowCanvas).ModalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_OKClicked);
        ((this.Parent as System.Windows.Controls.Canvas).Parent as SourceCode.Framework.IModalWindowCanvas).ModalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_CancelClicked);
    }

    /// <summary>
    /// Records the name, and outside rename mode validates it and builds the chosen schema object.
    /// </summary>
    private void ModalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
    {
        SetDialogResult(System.Windows.Forms.DialogResult.OK);
      FieldName = txtName.Text;

      if (!RenameMode)
      {

        if (ValidateForm())
        {

          if (cboType.SelectedItem.ToString().ToLower() == "group")
          {
            _itemType = XmlItemType.Group;
            // A group takes no data type, so the data type selection is not passed.
            _xmlSchemaObject = DataBrowserPlugin.AddGroup(_parentSchemaObject, txtName.Text, chkRepeating.IsChecked.Value, chkBlank.IsChecked.Value, false);
          }
          else if (cboType.SelectedItem.ToString().ToLower() == "field (attribute)")
          {
            _itemType = XmlItemType.FieldAttribute;
            // An attribute cannot repeat, so only the blank flag goes with the name and XSD type.
            _xmlSchemaObject = DataBrowserPlugin.AddAttributeField(_parentSchemaObject, txtName.Text, dataTypes[cboDataType.SelectedIndex, 1], chkBlank.IsChecked.Value, null);
          }
          else if (cboType.SelectedItem.ToString().ToLower() == "field (element)")
          {
            _itemType = XmlItemType.FieldElement;
            _xmlSchemaObject = DataBrowserPlugin.AddElementField(_parentSchemaObject, txtName.Text, dataTypes[cboDataType.SelectedIndex, 1], chkRepeating.IsChecked.Value, chkBlank.IsChecked.Value, null);
          }
        }
        else
        {
          // Cancelling the click keeps the dialog open, and returning before the unsubscribe keeps
          // the button handlers attached so the user can correct the name and press OK again.
          e.Cancelled = true;
          return;
        }
      }
        UnsubscribeButtonEvents();
    }

    /// <summary>
    /// Accepts a name that starts with a letter and goes on with letters, digits, underscores,
    /// hyphens or dots; on failure it shows an error on txtName and returns false.
    /// </summary>
    bool ValidateForm()
    {
      if (String.IsNullOrEmpty(txtName.Text))
      {

        (((this.Parent as Canvas).Parent as IModalWindowCanvas)).ModalWindow.ShowK2Error(txtName,
              Properties.Resources.ExceptionMessage_XmlFieldEmptyName);

        return false;
      }

      try
      {
        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[A-Za-z]+[A-Za-z0-9_\\-\\.]*");
        // The first match must cover the whole text: "Order.Total" matches all 11 characters and
        // passes, while "9Lives" matches only "Lives", 5 of 6 characters, and is rejected.
        if (regex.Match(txtName.Text).Value.Length != txtName.Text.Length)
        {
          (((this.Parent as Canvas).Parent as IModalWindowCanvas)).ModalWindow.ShowK2Error(txtName,
            Properties.Resources.ExceptionMessage_InvalidChars);
          return false;
        }
      }
      catch { }
     

      return true;
    }

    void PopulateComboBoxes()
    {
      // Populate cboType..
      String[] types = new string[] { "Field (element)", "Group", "Field (attribute)" };




      // Populate cboDataType..
      for (int i = 0; i < dataTypes.GetLength(0); i++)
      {

          cboDataType.Items.Add(dataTypes[i, 0]) ;
      }
 
      // The last row, String, is the default data type.
      cboDataType.SelectedIndex = dataTypes.GetLength(0) - 1;

      foreach (String s in types)
      {
          cboType.Items.Add(s);
      
      }
 

      // Indexes follow the types array: 0 is Field (element), 1 is Group and 2 is Field
      // (attribute), as used by the switch and the parent check below.
      cboType.SelectedIndex = 0;

      // Combo boxes cleared by the RenameMode setter are refilled here on load, but they stay
      // disabled, so the item type is only shown.
      if (RenameMode)
      {
        switch (ItemType)
        {
          case XmlItemType.Group:
            cboType.SelectedIndex = 1;
            break;
          case XmlItemType.FieldElement:
            cboType.SelectedIndex = 0;
            break;
          case XmlItemType.FieldAttribute:
            cboType.SelectedIndex = 2;
            break;
            
        }
      }
      else
      {
        if (ParentItemType == XmlItemType.FieldElement)
        {
          // A field can't have child nodes..
          cboType.SelectedIndex = 2;
          cboType.IsEnabled = false;
        }
      }
    }



    /// <summary>
    /// Enables the controls that fit the chosen item type; in rename mode all of them stay
    /// disabled.
    /// </summary>
    private void cboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (RenameMode)
        return;

      if (cboType.SelectedItem.ToString().Equals("group", StringComparison.InvariantCultureIgnoreCase))
      {
        chkRepeating.IsEnabled = true;
        cboDataType.IsEnabled = false;
        chkBlank.IsEnabled = true;
      }
      else if (cboType.SelectedItem.ToString().Equals("Field (element)", StringComparison.InvariantCultureIgnoreCase))
      {
        chkRepeating.IsEnabled = true;
        chkBlank.IsEnabled = true;
        cboDataType.IsEnabled = true;
      }
      else if (cboType.SelectedItem.ToString().Equals("Field (attribute)", StringComparison.InvariantCultureIgnoreCase))
      {
        chkRepeating.IsEnabled = false;
        chkBlank.IsEnabled = true;
        cboDataType.IsEnabled = true;
      }
    }

    private void AddFacet(XmlSchemaSimpleType simpleType, XmlSchemaFacet facet, String value)
    {
      XmlSchemaSimpleTypeRestriction restriction = null;
      if (simpleType != null)
        restriction = simpleType.Content as XmlSchemaSimpleTypeRestriction;

      if (restriction != null)
      {
        facet.Value = value;
        restriction.Facets.Add(facet);
      }
    }

    /// <summary>
    /// Setting the name also writes it into txtName, so the caller can prefill the text box; on OK
    /// it is read back from the box.
    /// </summary>
    internal string FieldName
    {
      get { return _name; }
      set
      {
        _name = value;
        txtName.Text = value;
      }
    }
    private string _name;

    /// <summary>
    /// Turning rename mode on clears and disables every control except the name box, so only the
    /// name can be edited.
    /// </summary>
    internal bool RenameMode
    {
      get { return _renameMode; }
      set
      {
        _renameMode = value;
        if (value)
        {
          cboType.Items.Clear();
          cboType.IsEnabled = false;
          cboDataType.Items.Clear();
          cboDataType.IsEnabled = false;
          txtDefNS.IsEnabled = false;
          txtDefValue.IsEnabled = false;
          chkRepeating.IsEnabled = false;
          chkBlank.IsEnabled = false;
        }
      }
    }
    private bool _renameMode;
  }
}
