/*
 * One row of the process rights list, showing a destination's name and type and four check boxes
 * for the Start, View, ViewParticipate and Admin rights. A row is built either from a saved
 * ProcessStartRight, which sets the check boxes and remembers their loaded values, or from a
 * DestinationTemplate for a new entry. The parent ProcessRightsControl supplies column widths and
 * handles selection. GetProcessStartRight turns the row's current state back into a
 * ProcessStartRight.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;

namespace SourceCode.WebDesigner.DesignerPlugin.General.ProcessRights
{
  public partial class ProcessRightsItemControl : UserControl
  {
    private ProcessRightsControl _parent;
    private DestinationTemplate _destinationTemplate;
    private bool _loadedStartRight;
    private bool _loadedViewRight;
    private bool _loadedViewparticipateRight;
    private bool _loadedAdminRight;
    private bool _isSelected;
    private string _action;
    /// <summary>
    /// PluginData from a loaded right; GetProcessStartRight uses it when the template has no
    /// plugin.
    /// </summary>
    private string _loadedPluginData;

    public ProcessRightsItemControl(ProcessRightsControl parent, ProcessStartRight right)
    {
      // Copies the saved destination into a fresh template with id 0 and no plugin, so the
      // saved PluginData is kept aside for GetProcessStartRight to write back for rows built
      // this way.
      _destinationTemplate = new DestinationTemplate(0, right.Destination.Name, right.Destination.DisplayName, right.Destination.Type, right.Destination.DisplayType, right.Destination.DestinationType, right.Destination.Email, right.Destination.Label, right.Destination.Resolver, right.Destination.Data, null, right.Destination.ImageName);
      _loadedPluginData = right.Destination.PluginData;
      _parent = parent;
      InitializeComponent();
      
      Name.Text = _destinationTemplate.DisplayName;
      Type.Text = _destinationTemplate.DisplayType;
      
      Start.IsChecked = right.Start;
      View.IsChecked = right.View;
      ViewParticipate.IsChecked = right.ViewParticipate;
      Admin.IsChecked = right.Admin;
      RightsAction = right.Action;

      //Save info about loaded rights
      _loadedStartRight = right.Start;
      _loadedViewRight = right.View;
      _loadedViewparticipateRight = right.ViewParticipate;
      _loadedAdminRight = right.Admin;

      AddElipses();
    }

    /// <summary>
    /// Returns true when any check box differs from its loaded value. Rows built from a
    /// DestinationTemplate compare against false, the fields' default.
    /// </summary>
    public bool RightsChanged()
    {
      if (_loadedStartRight != Start.IsChecked.Value ||
          _loadedViewRight != View.IsChecked.Value ||
          _loadedViewparticipateRight != ViewParticipate.IsChecked.Value ||
          _loadedAdminRight != Admin.IsChecked.Value)
      {
        return true;
      }
      return false;
    }

    public ProcessRightsItemControl(ProcessRightsControl parent, DestinationTemplate destinationTemplate)
    {
      _destinationTemplate = destinationTemplate;
      _parent = parent;
      InitializeComponent();

      this.Name.Text = _destinationTemplate.DisplayName;

      // Example: a DestinationType of "data" or empty shows DisplayType; any other DestinationType
      // is shown as it is.
      if (!string.IsNullOrEmpty(_destinationTemplate.DestinationType) && _destinationTemplate.DestinationType != "data")
      {
        Type.Text = _destinationTemplate.DestinationType;
      }
      else
      {
        Type.Text = _destinationTemplate.DisplayType;
      }

      AddElipses();
    }

    /// <summary>
    /// The tooltip keeps the full label and name. The text is cut only when the name is at least
    /// 180 wide; it is then shortened one character at a time until it is 168 or narrower, and
    /// "..." is appended.
    /// </summary>
    private void AddElipses()
    {
      ToolTipService.SetToolTip(Name, _destinationTemplate.Label + ":" + Name.Text);

      bool isCut = false;
      Name.UpdateLayout();
      if (Name.ActualWidth >= 180)
      {
        while (Name.Text.Length > 0 && (Name.ActualWidth > 168))
        {
          Name.Text = Name.Text.Substring(0, Name.Text.Length - 1);
          isCut = true;
          // Layout has to run after each cut so that ActualWidth reflects the shorter text;
          // otherwise the loop would test a stale width.
          this.UpdateLayout();
        }
      }
      if (isCut)
      {
        Name.Text += "...";
      }
    }

    public DestinationTemplate DestinationTemplate
    {
      get
      {
        return _destinationTemplate;
      }
    }

    internal void UpdateColumns()
    {
      // Column 1 is left as the XAML defines it; the other columns follow the parent's widths so
      // that all rows line up.
      ColumnsGrid.ColumnDefinitions[0].Width = new GridLength(_parent.GetColumnWidth(0));
      ColumnsGrid.ColumnDefinitions[2].Width = new GridLength(_parent.GetColumnWidth(2));
      ColumnsGrid.ColumnDefinitions[3].Width = new GridLength(_parent.GetColumnWidth(3));
      ColumnsGrid.ColumnDefinitions[4].Width = new GridLength(_parent.GetColumnWidth(4));
      ColumnsGrid.ColumnDefinitions[5].Width = new GridLength(_parent.GetColumnWidth(5));
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      this.UpdateColumns();
    }

    internal bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      set
      {
        _isSelected = value;
        // The hover highlight is hidden on any change, and the mouse handlers show it only on rows
        // that are not selected.
        path.Opacity = 0;
        if (_isSelected)
        {
          SelectionRectangle.Visibility = Visibility.Visible;
        }
        else
        {
          SelectionRectangle.Visibility = Visibility.Collapsed;
        }
      }
    }

    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
      if (!_isSelected)
      {
        path.Opacity = 1;
      }
    }

    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
      if (!_isSelected)
      {
        path.Opacity = 0;
      }
    }

    private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      _parent.Select(this);
    }

    private string RightsAction
    {
      get
      {
        return _action;
      }
      set
      {
        _action = value;
      }
    }

    internal ProcessStartRight GetProcessStartRight()
    {
      // Plugin XML comes first; otherwise the PluginData saved with a loaded right is used, or an
      // empty string for a new row.
      ProcessStartRight right = new ProcessStartRight(
        new Destination(_destinationTemplate.Label)
        {
          Name = _destinationTemplate.Name,
          Email = _destinationTemplate.Email,
          Resolver = _destinationTemplate.Resolver,
          ImageName = _destinationTemplate.ImageName,
          Data = _destinationTemplate.Data,
          PluginData = (_destinationTemplate.Plugin != null) ? _destinationTemplate.Plugin.GetXml() : (_loadedPluginData ?? string.Empty),
          Type = _destinationTemplate.Type,
          DisplayType = _destinationTemplate.DisplayType,
          DestinationType = _destinationTemplate.DestinationType,
          DisplayName = _destinationTemplate.DisplayName
        });

      right.View = View.IsChecked.Value;
      right.ViewParticipate = ViewParticipate.IsChecked.Value;
      right.Start = Start.IsChecked.Value;
      right.Admin = Admin.IsChecked.Value;

      // An action is set only by the constructor that takes a saved right; otherwise the new
      // right's own Action is left as it is.
      if (_action != null)
      {
        right.Action = RightsAction;
      }

      return right;
    }
  }
}
