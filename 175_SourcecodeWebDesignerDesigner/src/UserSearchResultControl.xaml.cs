/*
 * Renders one search result row for a destination: an icon, a name, an optional type label or
 * user, group or queue combo, and a column of checkboxes for each flag passed in. The owner is an
 * untyped object; drag start, drag end and plugin clicks go to known owner types directly and to
 * any other owner through a public method of the same name found by reflection. A mouse press on
 * the row notifies the owner and hands the row to the main page's drag-and-drop, which calls
 * OnDragDropCompleted when the drag ends. Dispose drops every reference and marks the row so a
 * late drag completion is ignored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using Sourcecode.WebDesigner.Designer.MVC;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class UserSearchResultControl : UserControl, IDisposable
    {
        private ContextRuleTemplate _destination = null;
        private UserControl _dragIcon = null;
        private System.Windows.Controls.Panel _dragBackground = null;
        private object _parent = null;
        /// <summary>
        /// One checkbox per constructor flag, in the order given, which SetFlag, EnableFlag and
        /// GetFlags index into.
        /// </summary>
        private List<CheckBox> _flags = null;
        /// <summary>
        /// Flag positions of a share row, built with its edit then its copy flag.
        /// </summary>
        public const int ITEM_EDIT_POS = 0;
        public const int ITEM_COPY_POS = 1;
        /// <summary>
        /// Non-null means the icon is clickable and opens the owner's plugin view.
        /// </summary>
        private MVC.ContextTemplatePlugin _pluginData = null;

        /// <summary>
        /// Set by Dispose so OnDragDropCompleted does nothing once the references are cleared.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// Builds the row without the type column.
        /// </summary>
        public UserSearchResultControl(object parent, UserControl icon, UserControl dragIcon, ContextRuleTemplate destination, Panel dragBackground, params bool[] flags) : this(parent, icon, dragIcon, destination, dragBackground, false, flags) {}
        public UserSearchResultControl(object parent, UserControl icon, UserControl dragIcon, ContextRuleTemplate destination, Panel dragBackground, bool showType, params bool[] flags)
        {
            _parent = parent;
            _dragBackground = dragBackground;
            _dragIcon = dragIcon;
            _destination = destination;

            DestinationTemplate dt = _destination as DestinationTemplate;

            InitializeComponent();

            TypeCombo.SetDefaultText(global::Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboDefaultValue);
            TypeCombo.AddItem(global::Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboUserText, "user");
            // The owner is matched by its full type name string, and for that owner the combo
            // offers only the user choice.
            if (!_parent.GetType().FullName.Equals("SourceCode.WebDesigner.DesignerPlugin.General.Escalations.EscalationRedirect"))
            {
                TypeCombo.AddItem(global::Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboGroupText, "group");
                TypeCombo.AddItem(global::Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboRoleText, "queue");
            }
            // Read-only text limits the combo to its listed items.
            TypeCombo.SelectionText.IsReadOnly = true;

            // PluginData is set through the property so its setter also switches the icon cursor
            // to a hand.
            if (dt != null && !string.IsNullOrEmpty(destination.PluginXml)) { PluginData = dt.Plugin;}

            // Without an image name, the supplied icon is scaled to two thirds from its top-left
            // corner. With one, a 16-pixel server icon is built from the name and the supplied
            // icon is not used.
            if (string.IsNullOrEmpty(destination.ImageName))
            {
                icon.Margin = new Thickness(0, 0, -8, -8);
                icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                icon.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                ScaleTransform sc = new ScaleTransform();
                sc.ScaleX = sc.ScaleY = 0.6666666666666666;
                icon.RenderTransformOrigin = new Point(0, 0);
                icon.RenderTransform = sc;
                Icon.Content = icon;
            }
            else
            {
                icon = new ServerWizardIcon(destination.ImageName, ServerWizardIconSizes.s16);
                Icon.Content = icon;
            }
            // The icon, whichever one was chosen, must contain a Panel named LayoutRoot, whose
            // background is made transparent on the next line.
            icon.MouseLeftButtonDown += new MouseButtonEventHandler(Icon_MouseLeftButtonDown);
            (icon.FindName("LayoutRoot") as Panel).Background = new SolidColorBrush(Colors.Transparent);

            // A plain template shows its Title; a DestinationTemplate shows its DisplayName.
            if (dt == null)
            {
                NameText.Text = _destination.Title;
            }
            else
            {
                NameText.Text = dt.DisplayName;
            }

            if (showType)
            {
                // Data, expression, inline function, smart object and smart object item
                // destinations, matched ignoring case, get the editable type combo; all others
                // show their fixed display type as text.
                if (destination.Type.ToLower() != "data" && destination.Type.ToLower() != "expression" && destination.Type.ToLower() != "inlinefunction" && destination.Type.ToLower() != "smartobject" && !string.Equals(destination.Type, "smartobjectitem", StringComparison.OrdinalIgnoreCase))
                {
                    Grid.SetColumnSpan(NameText, 1);
                    TypeText.Text = destination.DisplayType;
                    TypeText.Visibility = Visibility.Visible;
                }
                else
                {
                    Grid.SetColumnSpan(NameText, 1);
                    TypeCombo.Visibility = Visibility.Visible;
                    if (!string.IsNullOrEmpty(destination.DestinationType))
                    {
                        // The stored destination type is preselected only if it is one of the
                        // combo's own choices; an empty type or a smart object, expression, inline
                        // function or smart object item type falls back to "user".
                        if (destination.DestinationType != "SmartObject" && destination.DestinationType != "Expression" && destination.DestinationType != "InlineFunction" && !string.Equals(destination.DestinationType, "smartobjectitem", StringComparison.OrdinalIgnoreCase))
                            TypeCombo.SelectedItemData = destination.DestinationType;
                        else
                            TypeCombo.SelectedItemData = "user";
                    }
                    else
                        TypeCombo.SelectedItemData = "user";
                    TypeCombo.Select();
                }
            }

            _flags = new List<CheckBox>();
            Style flagStyle = Application.Current.Resources["BlackPointCheckBox"] as Style;

            // Flag checkboxes are placed from grid column 2, each in a new 78-pixel column. With
            // two flags they go to columns 2 and 3, counter ends at 4, and the selection rectangle
            // spans 4 columns.
            int counter = 2;
            foreach (bool flag in flags)
            {
                LayoutRoot.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(78, GridUnitType.Pixel) });
                CheckBox checkBox = new CheckBox() { Style = flagStyle, IsChecked = flag, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                Grid.SetColumn(checkBox, counter);
                LayoutRoot.Children.Add(checkBox);
                counter++;
                _flags.Add(checkBox);
            }
            Grid.SetColumnSpan(SelectionRectangle, counter);
            // Without a drag icon the row is never highlighted, because MouseEnter only shows the
            // rectangle when one exists.
            if (_dragIcon == null) 
                SelectionRectangle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the current checked states in the same order as the flags given to the
        /// constructor.
        /// </summary>
        public List<bool> GetFlags()
        {
            List<bool> flags = new List<bool>();

            foreach (CheckBox cb in _flags)
            {
                flags.Add((bool)cb.IsChecked);
            }
            return flags;
        }

        private void Icon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_pluginData != null)
            {
                // A ClientPeopleControl owner gets the call directly; any other owner gets it only
                // if it has a public ShowUserPlugin method, called with this row, the destination
                // and false.
                if (_parent is ClientPeopleControl && _destination is DestinationTemplate)
                {
                    (_parent as ClientPeopleControl).ShowUserPlugin(this, (_destination as DestinationTemplate), false);
                }
                else
                {
                    Type objType = _parent.GetType();
                    if (objType.GetMethod("ShowUserPlugin") != null)
                    {
                        objType.GetMethod("ShowUserPlugin").Invoke(_parent, new object[] { this, _destination, false });
                    }
                }
            }
        }
        
        public ContextTemplatePlugin PluginData
        {
            get
            {
                return _pluginData;
            }
            set
            {
                _pluginData = value;
                if (_pluginData != null)
                {
                    Icon.Cursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    Icon.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }

        public DestinationTemplate DestinationTemplate
        {
            get
            {
                // Null when the destination is a plain ContextRuleTemplate rather than a
                // DestinationTemplate.
                return _destination as DestinationTemplate;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_dragIcon != null)
            {
                SelectionRectangle.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            SelectionRectangle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The owner is told about the drag before the main page prepares it, and
        /// OnDragDropCompleted is passed as the callback for the end of the drag.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_parent is UserSearchControl)
            {
                (_parent as UserSearchControl).OnStartDragging(this);
            }
            else if (_parent is ClientPeopleControl)
            {
                (_parent as ClientPeopleControl).OnStartDragging(this);
            }
            else if (_parent is ShareProcessControl)
            {
                (_parent as ShareProcessControl).OnStartDragging(this);
            }
            else
            {
                Type objType = _parent.GetType();
                if (objType.GetMethod("OnStartDragging") != null)
                {
                    objType.GetMethod("OnStartDragging").Invoke(_parent, new object[] { this });
                }
            }

            Page.MainPage.PrepareForDragDrop(this, _dragIcon, _destination, e, new Page.OnDragDropCompleted(OnDragDropCompleted), _dragBackground);
        }

        internal void OnDragDropCompleted(MouseEventArgs e)
        {
            // The drag can end after Dispose has cleared _parent, so the callback returns early
            // then.
            if (_isDisposed) return;

            SelectionRectangle.Visibility = Visibility.Collapsed;
            if (_parent is ClientPeopleControl)
            {
                (_parent as ClientPeopleControl).OnFinishDragging(this);
            }
            else if (_parent is ShareProcessControl)
            {
                (_parent as ShareProcessControl).OnFinishDragging(this);
            }
            else
            {
                // Owners without a public OnFinishDragging method are left untouched.
                Type objType = _parent.GetType();
                if (objType.GetMethod("OnFinishDragging") != null)
                {
                    objType.GetMethod("OnFinishDragging").Invoke(_parent, new object[] { this });
                }
            }
        }

        /// <summary>
        /// Replaces the background panel passed to the main page on later drags.
        /// </summary>
        internal void SetDragPanel(Panel dragPanel)
        {
            _dragBackground = dragPanel;
        }

        /// <summary>
        /// Shrinks the icon toward 18 pixels wide using its laid-out width, or its set Width if it
        /// has not been laid out. A 32-pixel icon gives 0.5625 and is scaled; a 20-pixel one gives
        /// 0.9 and is left as is. A NaN Width gives NaN, which fails the check, so nothing changes.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            double shrinkBy = 1;
            if (!double.IsNaN((Icon.Content as FrameworkElement).ActualWidth) && (Icon.Content as FrameworkElement).ActualWidth > 0)
                shrinkBy = 18 / (Icon.Content as FrameworkElement).ActualWidth;
            else
                shrinkBy = 18 / (Icon.Content as FrameworkElement).Width;
            if (shrinkBy < 0.9)
            {
                ScaleTransform sc = new ScaleTransform();
                // Replaces any transform from the constructor, such as the two-thirds scale,
                // rather than combining with it.
                sc.ScaleX = sc.ScaleY = shrinkBy;
                (Icon.Content as FrameworkElement).RenderTransform = sc;
            }
        }

        internal void EnsureSelected()
        {
            SelectionRectangle.Visibility = Visibility.Visible;
        }

        internal void ResetSelected()
        {
            SelectionRectangle.Visibility = Visibility.Collapsed;
        }

        public void SetNameText(string name)
        {
            NameText.Text = name;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // After this the row keeps no references to its owner, destination, flags or drag
            // visuals.
            _isDisposed = true;

            _destination = null;
            _dragBackground = null;
            _dragIcon = null;
            if (_flags != null)
            {
                _flags.Clear();
            }

            _flags = null;
            _parent = null;
            _pluginData = null;
        }

        internal void SetFlag(int index, bool value)
        {
            // Indexes outside the flag list, such as ITEM_COPY_POS on a row built with one flag,
            // are ignored.
            if (index < _flags.Count && index >= 0)
            {
                _flags[index].IsChecked = value;
            }
        }

        internal void EnableFlag(int index, bool value)
        {
            // Enables or disables the checkbox without changing its checked state, with the same
            // out-of-range rule as SetFlag.
            if (index < _flags.Count && index >= 0)
            {
                _flags[index].IsEnabled = value;
            }
        }

        #endregion
    }
}
