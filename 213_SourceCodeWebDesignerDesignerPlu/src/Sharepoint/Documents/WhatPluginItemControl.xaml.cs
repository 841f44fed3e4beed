/*
 * Displays one SharePoint field, described by an XElement, as a selectable row with its title,
 * type, and ReadOnly and Required check boxes. The row works with one of two parent kinds,
 * WhatPluginControl or SettingsPluginControl, and type tests pick which one to call. A click asks
 * the parent's SelectProcess to select the row, and every actual change of IsSelected calls the
 * parent's CheckButtons. GetXml writes the field back out using the current check box states, and
 * DataIsTheSameAs matches rows against elements. Both read _data, so they need an instance built
 * with data that has not been disposed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents
{
  public partial class WhatPluginItemControl : UserControl, IDisposable
  {
    #region Private Properties
    /// <summary>
    /// Source element with the children Title, SPType, Name and Type, plus optional ReadOnly,
    /// Required and SPReadOnly; Dispose sets it to null.
    /// </summary>
    private XElement _data;
    /// <summary>
    /// Typed as object so that either parent kind can be stored; callers test its type before each
    /// call.
    /// </summary>
    private object _parentControl;
    private bool loadingCompleted;
    #endregion

    #region Private Methods
    /// <summary>
    /// Single throws if Title or SPType is missing or appears twice, and bool.Parse throws on any
    /// text other than true or false.
    /// </summary>
    private void Init(object parent, XElement data)
    {
      _parentControl = parent;
      _data = data;

      //binding data
      Column.Text = data.Elements().Single(tmp => tmp.Name == "Title").Value;
      Type.Text = data.Elements().Single(tmp => tmp.Name == "SPType").Value;

      // The Count check lets an optional element be absent, but Single still throws if the element
      // appears more than once.
      if (data.Elements().Count(tmp => tmp.Name == "ReadOnly") > 0)
      {
        Readonly.IsChecked = bool.Parse(data.Elements().Single(tmp => tmp.Name == "ReadOnly").Value);
      }

      if (data.Elements().Count(tmp => tmp.Name == "Required") > 0)
      {
        Required.IsChecked = bool.Parse(data.Elements().Single(tmp => tmp.Name == "Required").Value);
      }

      // SPReadOnly is applied last, so it overrides ReadOnly. For example, ReadOnly false with
      // SPReadOnly true leaves Readonly checked and both check boxes disabled.
      if (data.Elements().Count(x => x.Name == "SPReadOnly") > 0)
      {
        if (bool.Parse(data.Elements().Single(x => x.Name == "SPReadOnly").Value))
        {
          Readonly.IsChecked = true;
          Readonly.IsEnabled = false;
          Required.IsEnabled = false;
        }
      }

      loadingCompleted = true;
    }
    #endregion

    #region Constructors
    public WhatPluginItemControl(SharepointDocuments.SettingsPluginControl parentControl, XElement data)
      : this()
    {
      Init(parentControl, data);
    }

    public WhatPluginItemControl(WhatPluginControl parentControl, XElement data)
      : this()
    {
      Init(parentControl, data);
    }

    public WhatPluginItemControl()
    {
      InitializeComponent();
    }
    #endregion

    #region IDisposable Members
    private bool _isDisposed;
    public bool IsDisposed
    {
      get
      {
        return _isDisposed;
      }
    }

    public void Dispose()
    {
      _isDisposed = true;
      // After this, GetXml and DataIsTheSameAs must not be called, because both read _data.
      _data = null;
    }
    #endregion

    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
      // Hover animations are skipped while the row is selected, so they do not disturb the
      // selection highlight.
      if (!_isSelected)
      {
        this.MouseEnterAnimation.Begin();
      }
    }

    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
      if (!_isSelected)
      {
        MouseLeaveAnimation.Begin();
      }
    }

    private bool _isSelected;
    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      set
      {
        // Only a real change does anything, so assigning the current value neither replays
        // animations nor notifies the parent.
        if (value != _isSelected)
        {
          _isSelected = value;
          SelectionRectangle.Visibility = (_isSelected) ? Visibility.Visible : Visibility.Collapsed;

          if (!_isSelected)
          {
            // Plays the leave animation on deselect to reset any hover look left over from while
            // the row was selected.
            this.MouseLeaveAnimation.Begin();
          }

          if (_parentControl is WhatPluginControl)
          {
            (_parentControl as WhatPluginControl).CheckButtons();
          }
          else if (_parentControl is SharepointDocuments.SettingsPluginControl)
          {
            (_parentControl as SharepointDocuments.SettingsPluginControl).CheckButtons();
          }
        }
      }
    }

    private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // The row does not select itself; it hands itself to the parent's SelectProcess.
      if (_parentControl is WhatPluginControl)
      {
        (_parentControl as WhatPluginControl).SelectProcess(this);
      }
      else if (_parentControl is SharepointDocuments.SettingsPluginControl)
      {
        (_parentControl as SharepointDocuments.SettingsPluginControl).SelectProcess(this);
      }
    }

    internal string GetXml()
    {
      string SPReadOnly = string.Empty;
      if (_data.Elements().Count(tmp => tmp.Name == "SPReadOnly") > 0)
      {
        SPReadOnly = "<SPReadOnly><![CDATA[" + _data.Elements().Single(tmp => tmp.Name == "SPReadOnly").Value + "]]></SPReadOnly>";
      }
      // Text values are wrapped in CDATA, and SPReadOnly is included only when the source had it.
      // ReadOnly and Required come from bool.ToString, so a checked Readonly gives
      // <ReadOnly>True</ReadOnly>.
      return "<Field><Name><![CDATA[" + _data.Elements().Single(tmp => tmp.Name == "Name").Value
        + "]]></Name><Title><![CDATA[" + _data.Elements().Single(tmp => tmp.Name == "Title").Value
        + "]]></Title><Type><![CDATA[" + _data.Elements().Single(tmp => tmp.Name == "Type").Value
        + "]]></Type>" + SPReadOnly + "<SPType><![CDATA[" + _data.Elements().Single(tmp => tmp.Name == "SPType").Value + "]]></SPType><ReadOnly>" + Readonly.IsChecked.Value.ToString()
        + "</ReadOnly><Required>" + Required.IsChecked.Value.ToString() + "</Required></Field>";
    }

    internal bool DataIsTheSameAs(XElement el)
    {
      // Rows match when Name, Title and Type are exactly equal, compared in that order. SPType and
      // the check box states are ignored.
      if (_data.Elements().Single(tmp => tmp.Name == "Name").Value == el.Elements().Single(tmp => tmp.Name == "Name").Value)
      {
        if (_data.Elements().Single(tmp => tmp.Name == "Title").Value == el.Elements().Single(tmp => tmp.Name == "Title").Value)
        {
          if (_data.Elements().Single(tmp => tmp.Name == "Type").Value == el.Elements().Single(tmp => tmp.Name == "Type").Value)
          {
            return true;
          }
        }
      }

      return false;
    }

    private void Required_Checked(object sender, RoutedEventArgs e)
    {
      // Unchecks Readonly, so this handler never leaves both boxes checked.
      Readonly.IsChecked = false;
    }

    private void Required_Unchecked(object sender, RoutedEventArgs e)
    {

    }

    private void Readonly_Checked(object sender, RoutedEventArgs e)
    {
      // Unchecks Required, the mirror of Required_Checked.
      Required.IsChecked = false;
    }

    public bool ShowDataFieldsInContextBrowser
    {
      get
      {
        return true;
      }
    }

    public bool ShowReferenceFieldsInContextBrowser
    {
      get
      {
        return true;
      }
    }

    private void Readonly_Unchecked(object sender, RoutedEventArgs e)
    {

    }
  }
}
