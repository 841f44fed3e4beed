/*
 * Lets the user pick two execution blocks of a SmartObject method and a join type, then pair
 * return properties of the first block's service object with properties of the second. A DataSet
 * holds the tables behind the list view and the three combo boxes. Choosing the first method
 * rebuilds the linkproperties rows and reapplies any pairs passed to AddConditions, while choosing
 * the second shows the assign ribbon. Assigning opens a SvcJoinMap dialog whose OK handler writes
 * the chosen property into the matching row, and the clear commands blank the second-side columns
 * of one row or all rows. The host must set Window first, because every message box and dialog
 * uses its handle as parent.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Framework.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Wizards.Methods.Resources;
using SourceCode.SmartObjects.Wizards.Properties;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using smo = SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
  /// <summary>
  /// Interaction logic for EditSvcJoin.xaml
  /// </summary>
  public partial class EditSvcJoin : WizardPage
  {
    /// <summary>
    /// Method whose ExecutionBlocks feed the combos and are looked up by name when rows are filled.
    /// </summary>
    private SmartMethodDefinition _soMethod;
    /// <summary>
    /// Holds the tables "svc", "svcmethodscombo", "linktypes" and "linkproperties", all created in
    /// InitializeDataSet.
    /// </summary>
    private DataSet _set;
    /// <summary>
    /// Mapping dialog content for the current assignment; it is disposed and replaced on each new
    /// assignment and after a valid OK.
    /// </summary>
    private SvcJoinMap _svcJoinMapping = null;
    /// <summary>
    /// Parent window whose WindowHandle owns every message box and dialog raised here, so it must
    /// be assigned before any handler runs.
    /// </summary>
    private ModalWindow _window;
    /// <summary>
    /// Property system names on the first side; entry i is paired with entry i of _svcprops2 when
    /// mappings are reapplied.
    /// </summary>
    private string[] _svcprops1 = null;
    private string[] _svcprops2 = null;
    /// <summary>
    /// Only non-null while the mapping dialog is open in Assign_Property.
    /// </summary>
    private ModalWindow _propertyWindow = null;
    
    /// <summary>
    /// Constructor for the page that joins the execution blocks of a SmartObject method.
    /// </summary>
    /// <param name="method">SmartObject method whose execution blocks are joined.</param>
    public EditSvcJoin(SmartMethodDefinition method)
    {
      // Stored before InitializeDataSet runs, because the combo table is filled from this method's
      // execution blocks.
      this._soMethod = method;
      // Must come before InitializeDataSet, which sets DataContext on the list view and combos
      // that this call creates.
      this.InitializeComponent();
      this.InitializeDataSet();
      this.listView1.SelectionMode = SelectionMode.Single;
      this.SvcObjMethod1.Text = Resource.SvcObjMethod1;
      this.SvcObjMethod2.Text = Resource.SvcObjMethod2;
      this.LinkTypeHead.Text = Resource.LinkTypeHead;
      this.TitleBarContent = Resource.addSvcMethodTitle;
      this.InfoBarContent = Resource.EditSvcJoinInfo;
      // Headers are set by index, so the view must define at least four columns in this order.
      GridView grid = (GridView)this.listView1.View;
      grid.Columns[0].Header = Resource.SvcObjHead;
      grid.Columns[1].Header = Resource.SvcPropHead;
      grid.Columns[2].Header = Resource.SvcType;
      grid.Columns[3].Header = Resource.SvcJoinBound;
      this.AssignMapping.Content = Resource.AssignMapping;
      this.ClearMapping.Content = Resource.ClearMapping;
      this.ClearAllMappings.Content = Resource.ClearAllMappings;
      
      // Kept hidden until a second method is chosen, so Assign_Property does nothing before then.
      this.AssignPropRibbon.Visibility = Visibility.Hidden;
      this.AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.AddDim, System.Drawing.Imaging.ImageFormat.Gif);
      this.RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, System.Drawing.Imaging.ImageFormat.Gif);
      this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
      // Assign and Clear are enabled only once a row is selected; Remove All is enabled only after
      // a mapping exists.
      this.AssignButton.IsEnabled = false;
      this.ClearButton.IsEnabled = false;
      this.RemoveAllButton.IsEnabled = false;
    }

    /// <summary>
    /// Modal window associated with add property page.
    /// </summary>
    internal ModalWindow Window
    {
      set 
      {
        this._window = value;
      }
    }

    /// <summary>
    /// Data table of current linked properties for the relationship.
    /// </summary>
    internal DataTable LinkedProperties
    {
      get
      {
        return this._set.Tables["linkproperties"];
      }   
    }
    /// <summary>
    /// Disposes of memory
    /// </summary>
    /// <param name="disposing">determines if called externally</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this._set != null)
        {
          // Rows are emptied table by table before the set itself is disposed.
          for (int x = 0; x < _set.Tables.Count; x++)
          {
            this._set.Tables[x].Rows.Clear();
          }
          this._set.Dispose();
        }

        if (this._svcJoinMapping != null)
          this._svcJoinMapping.Dispose();

        if (this._svcprops1 != null)
        {
          for (int x = 0; x < this._svcprops1.Length; x++)
            this._svcprops1[x] = null;
        }
        
        if (this._svcprops2 != null)
        {
          for (int x = 0; x < this._svcprops2.Length; x++)
            this._svcprops2[x] = null;
        }

        if (this._propertyWindow != null)
        {
          // The OK handler is detached before disposal, so a disposed window keeps no reference to
          // this page.
          this._propertyWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
          _propertyWindow.Dispose();
        }
        // Both combo handlers are detached on disposal.
        SvcObjMethodCombo1.SelectionChanged -= new SelectionChangedEventHandler(SvcMethod1_SelectionChanged);
        SvcObjMethodCombo2.SelectionChanged -= new SelectionChangedEventHandler(SvcMethod2_SelectionChanged);
      }

      // These fields are set to null whether disposing is true or false.
      this._soMethod = null;
      this._window = null;
      this._svcprops1 = null;
      this._svcprops1 = null;
      this._propertyWindow = null;
      this._svcJoinMapping = null;
      this._set = null;
      base.Dispose(disposing);
    }

    /// <summary>
    /// Add conditions to edit for duplicate service objects.
    /// </summary>
    /// <param name="svcprops1">Service object properties of the first method.</param>
    /// <param name="svcprops2">Service object properties of the second method.</param>
    internal void AddConditions(string[] svcprops1, string[] svcprops2)
    {
      // Stores the arrays as given; they are only read later, when the first method's selection
      // changes.
      this._svcprops1 = svcprops1;
      this._svcprops2 = svcprops2;
    }
    /// <summary>
    /// Check if valid
    /// </summary>
    internal bool CheckIfValid()
    {
      // The checks run in order and only the first failure is reported: a missing first method,
      // then a missing second method, then a missing join type.
      string error = "";
      if (this.SvcObjMethodCombo1.SelectedValue == null)
      {
        error = Resource.InvalidSvcObjMethod;
      }
      else if (this.SvcObjMethodCombo2.SelectedValue == null)
      {
        error = Resource.InvalidSvcObjMethod;
      }
      else if (this.LinkTypeCombo.SelectedValue == null)
      {
        error = Resource.InvalidSvcLinkType;
      }

      // Only the first slot is set, so each warning here is shown with an OK button.
      ModalWindowButtonTypes[] btnTypes = new ModalWindowButtonTypes[2];
      btnTypes[0] = ModalWindowButtonTypes.Ok;
      if (error != "")
      {
        ModalWindow.ShowMessage(this._window.WindowHandle, ModalWindowIconTypes.Warning, Resource.ErrorHead, error, btnTypes);
        return false;
      }

      //ensure that atleast one mapping is selected
      bool hasValue=false;
      // One row with a non-empty svcpropsys2 is enough to pass; the scan stops at the first such
      // row.
      for (int x=0; x < this._set.Tables["linkproperties"].Rows.Count; x++)
      {
        if (!string.IsNullOrEmpty(this._set.Tables["linkproperties"].Rows[x]["svcpropsys2"].ToString()))
        {
          hasValue = true;
          break;
        }
      }

      if (!hasValue)
      { 
        error =  Resource.InvalidSvcLinkMapping;
        ModalWindow.ShowMessage(this._window.WindowHandle, ModalWindowIconTypes.Warning, Resource.ErrorHead, error, btnTypes);       
      }
      // Returns false and warns when no row is mapped, including when linkproperties has no rows
      // at all.
      return hasValue;  
    }

    /// <summary>
    /// Inits the data set
    /// </summary>
    private void InitializeDataSet()
    {
      //method grid
      this._set = new DataSet();
      // Columns for this table are defined here; nothing else in this class reads or writes it.
      DataTable table = new DataTable("svc");
      table.Columns.Add("execName");
      table.Columns.Add("svcinstancesys");
      table.Columns.Add("svcinstance");
      table.Columns.Add("svcobj");
      table.Columns.Add("svcobjsys");
      table.Columns.Add("svcmethod");
      table.Columns.Add("svcmethodsys");
      this._set.Tables.Add(table);

      //combo box for methods
      table = new DataTable("svcmethodscombo");
      table.Columns.Add("name");
      table.Columns.Add("display");
      DataRow row1;

      //service object to map
      for (int i = 0; i < this._soMethod.ExecutionBlocks.Count; i++)
      {
        row1 = table.NewRow();
        row1["name"] = this._soMethod.ExecutionBlocks[i].Name;
        row1["display"] = this._soMethod.ExecutionBlocks[i].ServiceInstance.Metadata.DisplayName
            + "." + this._soMethod.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Metadata.DisplayName
            + "." + this._soMethod.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Methods[0].Metadata.DisplayName;

        table.Rows.Add(row1);
      }
      this._set.Tables.Add(table);

      //combo box for link types
      table = new DataTable("linktypes");
      table.Columns.Add("name");
      table.Columns.Add("display");
      // Each join type pairs a fixed key in "name" with localized text in "display".
      row1 = table.NewRow();
      row1["name"] = "innerjoin";
      row1["display"] = Resource.InnerJoin;
      table.Rows.Add(row1);

      row1=table.NewRow();
      row1["name"] ="leftouterjoin";
      row1["display"] = Resource.LeftOuterJoin;
      table.Rows.Add(row1);

      row1=table.NewRow();
      row1["name"] ="rightouterjoin";
      row1["display"] = Resource.RightOuterJoin;
      table.Rows.Add(row1);

       row1 = table.NewRow();
      row1["name"] ="fullouterjoin";
      row1["display"] = Resource.FullOuterJoin;
      table.Rows.Add(row1);
      this._set.Tables.Add(table);

      //list view service objects
      table = new DataTable("linkproperties");
      table.Columns.Add("exec1");
      table.Columns.Add("svc1");
      table.Columns.Add("svcobj1");
      table.Columns.Add("svcprop1");
      table.Columns.Add("svcpropsys1");
      table.Columns.Add("svctype1");
      table.Columns.Add("exec2");
      table.Columns.Add("svc2");
      table.Columns.Add("svcobj2");
      table.Columns.Add("svcprop2");
      table.Columns.Add("svcpropsys2");
      table.Columns.Add("svctype2");
      this._set.Tables.Add(table);

      this.listView1.DataContext = this._set.Tables["linkproperties"];
      // Both method combos share one table, so the same execution block can be chosen on either
      // side.
      this.SvcObjMethodCombo1.DataContext = this._set.Tables["svcmethodscombo"];
      this.SvcObjMethodCombo2.DataContext = this._set.Tables["svcmethodscombo"];
      this.LinkTypeCombo.DataContext = this._set.Tables["linktypes"];
    }

    /// <summary>
    /// Gets the display name of a property type.
    /// </summary>
    /// <param name="propertyDefinitionType">The property definition type.</param>
    /// <param name="propertyTypes">The property types.</param>
    private string GetDisplayType(PropertyDefinitionType propertyDefinitionType, DataTable propertyTypes)
    {
      // Filters the given table on its name column using the enum name, then returns the second
      // column of the first matching row; indexing [0] throws IndexOutOfRangeException if no row
      // matches.
      return propertyTypes.Select("name = '" + propertyDefinitionType.ToString() + "'")[0][1].ToString();
    }



    /// <summary>
    /// assign property
    /// </summary>
    private void Assign_Property(object sender, EventArgs e)
    {
      // Runs only with a row selected and the ribbon showing, which means a second method has been
      // chosen.
      if (this.listView1.SelectedIndex > -1 && this.AssignPropRibbon.Visibility == Visibility.Visible)
      {
        // Any earlier mapping content is disposed first, so only one SvcJoinMap is alive at a
        // time.
        if (this._svcJoinMapping != null)
        {
          this._svcJoinMapping.Dispose();          
          this._svcJoinMapping = null;
        }

        // The target block is the one chosen in the second combo, and the source property is found
        // through the selected row's exec1 and svcpropsys1, so the dialog starts with the row's
        // current svcpropsys2 value.
        smo.ExecutionBlock exec = this._soMethod.ExecutionBlocks[((DataRowView)this.SvcObjMethodCombo2.SelectedItem)["name"].ToString()];
        smo.ServiceObjectProperty currentPro = this._soMethod.ExecutionBlocks[((DataRowView)this.listView1.SelectedItem)["exec1"].ToString()].ServiceInstance.ServiceObjects[0].Properties[((DataRowView)this.listView1.SelectedItem)["svcpropsys1"].ToString()];
        this._svcJoinMapping = new SvcJoinMap(currentPro, exec, ((DataRowView)this.listView1.SelectedItem)["svcpropsys2"].ToString());
        this._propertyWindow = (ModalWindow)ModalWindow.ShowModalWindow(this._window.WindowHandle, this._svcJoinMapping, new System.Windows.Size(this._svcJoinMapping.Width, this._svcJoinMapping.Height), false);
        this._svcJoinMapping.Window = this._propertyWindow;
        this._propertyWindow.CreateButtonArea(true);
        // The OK handler is attached only for the lifetime of this dialog and is detached right
        // after Show returns, just before the window is disposed.
        this._propertyWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
        // The title is formatted with the display name of the first-side property being mapped.
        this._propertyWindow.SetTitle(string.Format(Resource.MapSvcPropHead, ((DataRowView)this.listView1.SelectedValue)["svcprop1"]));
        this._propertyWindow.ShowButton(ModalWindowButtonTypes.Ok);
        this._propertyWindow.ShowButton(ModalWindowButtonTypes.Cancel);
        this._propertyWindow.Show();
        this._propertyWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
        this._propertyWindow.Dispose();
        this._propertyWindow = null;
      }
    }

    /// <summary>
    /// when ok is clicked for window
    /// </summary>
    private void propertyWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
    {
      // An invalid choice sets e.Cancelled instead of writing anything to the table.
      if (this._svcJoinMapping.CheckIfValid())
      {
        // The row is found by the source property's system name, which is assumed to occur once in
        // linkproperties; only the first match is updated.
        DataRow[] rows = this._set.Tables["linkproperties"].Select("svcpropsys1 ='" + this._svcJoinMapping.CurrentProp.Name + "'");
        rows[0]["exec2"] = this._svcJoinMapping.Exec.Name;
        // The service object display name is stored with a trailing period, which matches what
        // SvcMethod1_SelectionChanged writes when it reapplies pairs.
        rows[0]["svcobj2"] = this._svcJoinMapping.Exec.ServiceInstance.ServiceObjects[0].Metadata.DisplayName + ".";
        rows[0]["svcprop2"] = this._svcJoinMapping.MappedValue.Text;
        rows[0]["svcpropsys2"] = this._svcJoinMapping.MappedValue.SelectedValue.ToString(); ;
        // The type is read from the target service object's property whose name is the selected
        // value of the mapped combo.
        rows[0]["svctype2"] = this._svcJoinMapping.Exec.ServiceInstance.ServiceObjects[0].Properties[this._svcJoinMapping.MappedValue.SelectedValue.ToString()].Type;
        // After any successful mapping, the Remove All command becomes active.
        this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, System.Drawing.Imaging.ImageFormat.Gif);
        this.RemoveAllButton.IsEnabled = true;
       
        if (this._svcJoinMapping != null)
        {
          this._svcJoinMapping.Dispose();
          this._svcJoinMapping = null;
        }
      }
      else
        e.Cancelled = true;
    }

    /// <summary>
    /// Clears a property
    /// </summary>
    private void Clear_Property(object sender, EventArgs e)
    {

      // The selected index is used directly as the row index into linkproperties, so the list view
      // order must match the table order.
      if (this.listView1.SelectedIndex > -1)
      {
        ModalWindowButtonTypes[] btnTypes = new ModalWindowButtonTypes[2];
        btnTypes[0] = ModalWindowButtonTypes.Ok;
        btnTypes[1] = ModalWindowButtonTypes.Cancel;

        // Nothing is cleared unless the user confirms; the message names the currently mapped
        // second-side property.
        ModalWindowButtonTypes source = ModalWindow.ShowMessage(this._window.WindowHandle, ModalWindowIconTypes.Question, Resource.WarningHead, string.Format(Resource.ClearMappingMessage, this._set.Tables["linkproperties"].Rows[this.listView1.SelectedIndex]["svcprop2"].ToString()), btnTypes);

        if (source == ModalWindowButtonTypes.Ok)
        {
          DataRow row;
          row = this._set.Tables["linkproperties"].Rows[this.listView1.SelectedIndex];
          // All second-side columns are blanked, which CheckIfValid treats as unmapped because it
          // tests svcpropsys2.
          row["exec2"] = "";
          row["svc2"] = "";
          row["svcobj2"] = "";
          row["svcprop2"] = "";
          row["svcpropsys2"] = "";
          row["svctype2"] = "";
        }
      }

      // Remove All is dimmed and disabled here only when no row is selected.
      if (this.listView1.SelectedIndex == -1)
      {
        this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
        this.RemoveAllButton.IsEnabled = false;
      }
    }

    /// <summary>
    /// Clears All properties
    /// </summary>
    private void ClearAll_Properties(object sender, EventArgs e)
    {
      ModalWindowButtonTypes[] btnTypes = new ModalWindowButtonTypes[2];
      btnTypes[0] = ModalWindowButtonTypes.Ok;
      btnTypes[1] = ModalWindowButtonTypes.Cancel;

      ModalWindowButtonTypes source = ModalWindow.ShowMessage(this._window.WindowHandle, ModalWindowIconTypes.Question, Resource.WarningHead, Resource.ClearAllMappingsMessage, btnTypes);

      if (source == ModalWindowButtonTypes.Ok)
      {
        // Every row keeps its first-side columns and loses its mapping, so the list keeps the same
        // length.
        for (int i = 0; i < this._set.Tables["linkproperties"].Rows.Count; i++)
        {
          this._set.Tables["linkproperties"].Rows[i]["exec2"] = "";
          this._set.Tables["linkproperties"].Rows[i]["svc2"] = "";
          this._set.Tables["linkproperties"].Rows[i]["svcobj2"] = "";
          this._set.Tables["linkproperties"].Rows[i]["svcprop2"] = "";
          this._set.Tables["linkproperties"].Rows[i]["svcpropsys2"] = "";
          this._set.Tables["linkproperties"].Rows[i]["svctype2"] = "";
        }
        this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
        this.RemoveAllButton.IsEnabled = false;
      }
    }

    /// <summary>
    /// Selection changed for list view remove/add service objects
    /// </summary>
    private void listView1_SelectionChanged(object sender, EventArgs e)
    {
      // Selecting a row switches the Add and Remove images from dimmed to active and enables their
      // buttons; clearing the selection does not disable them here.
      if (this.listView1.SelectedIndex > -1)
      {
        this.AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Add, System.Drawing.Imaging.ImageFormat.Gif);
        this.RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Remove, System.Drawing.Imaging.ImageFormat.Gif);
        this.AssignButton.IsEnabled = true;
        this.ClearButton.IsEnabled = true;
      }
    }

    /// <summary>
    /// Listview double click.
    /// </summary>
    private void listView_DoubleClick(object sender, MouseEventArgs e)
    {
      if (this.listView1.SelectedIndex > -1)
      {
        // A double click counts only when it starts on a Border or TextBlock, and a Border with a
        // LinearGradientBrush background is excluded; the remaining cases act like the Assign
        // command.
        if (e.OriginalSource is Border || e.OriginalSource is TextBlock)
        {
          if (!(e.OriginalSource is Border && ((Border)e.OriginalSource).Background is 
              System.Windows.Media.LinearGradientBrush))
            Assign_Property(sender, e);
        }
      }
    }

    /// <summary>
    /// On method 2 change.
    /// </summary>
    private void SvcMethod2_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Only reveals the ribbon; the rows are not rebuilt when the second method changes.
      this.AssignPropRibbon.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Method 1 has changed.
    /// </summary>
    private void SvcMethod1_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.SvcObjMethodCombo1.SelectedIndex > -1)
      {
       
        // The selected combo row's "name" is the execution block key, and the first service object
        // of that block supplies the properties.
        string execName =((DataRowView)this.SvcObjMethodCombo1.SelectedItem)["name"].ToString();
        ServiceObject svc = this._soMethod.ExecutionBlocks[execName].ServiceInstance.ServiceObjects[0];
        DataTable _propertyTypes = Common.CreatePropertyTypes();
        // Clearing the table drops every earlier mapping whenever the first method changes.
        this._set.Tables["linkproperties"].Clear();
        for (int x = 0; x < svc.Properties.Count; x++)
        {
          // A property gets a row only if it is a return property of the first method of its
          // service object.
          if (svc.Methods[0].ReturnProperties.Contains(svc.Properties[x].Name))
          {
            DataRow row = this._set.Tables["linkproperties"].NewRow();
            row["exec1"] = execName;
            row["svcobj1"] = svc.Metadata.DisplayName;
            row["svcprop1"] = svc.Properties[x].Metadata.DisplayName;
            row["svcpropsys1"] = svc.Properties[x].Name;
            row["svctype1"] = this.GetDisplayType(svc.Properties[x].Type, _propertyTypes);
            this._set.Tables["linkproperties"].Rows.Add(row);
          }
        }


        // Preset pairs are reapplied only when AddConditions supplied arrays and a second method
        // is already chosen. SelectedValue is used directly as the execution block key.
        if (this._svcprops1 != null && this.SvcObjMethodCombo2.SelectedValue!=null)
        {
          this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, System.Drawing.Imaging.ImageFormat.Gif);
          this.RemoveAllButton.IsEnabled = true;
          // The loop runs over the whole array length, so every pair in _svcprops1 and
          // _svcprops2 is reapplied; with arrays of 3, indices 0, 1 and 2 are mapped.
          for (int i = 0; i < this._svcprops1.Length; i++)
          {
            // A preset whose first-side name has no row is skipped, so stale names in _svcprops1
            // are ignored.
            DataRow[] rows = this._set.Tables["linkproperties"].Select("svcpropsys1 ='" + this._svcprops1[i] + "'");

            if (rows.Length != 0)
            {
              rows[0]["exec2"] = this._soMethod.ExecutionBlocks[this.SvcObjMethodCombo2.SelectedValue.ToString()].Name;
              rows[0]["svcobj2"] = this._soMethod.ExecutionBlocks[this.SvcObjMethodCombo2.SelectedValue.ToString()].ServiceInstance.ServiceObjects[0].Metadata.DisplayName + ".";
              // The partner's display name is looked up by the name at the same index in
              // _svcprops2, so both arrays must have the same length.
              rows[0]["svcprop2"] = this._soMethod.ExecutionBlocks[this.SvcObjMethodCombo2.SelectedValue.ToString()].ServiceInstance.ServiceObjects[0].Properties[this._svcprops2[i]].Metadata.DisplayName;
              rows[0]["svcpropsys2"] = this._svcprops2[i];
            }
          }
        }
        else
          this.AssignPropRibbon.Visibility = Visibility.Hidden;
      }
    }
  }
}
