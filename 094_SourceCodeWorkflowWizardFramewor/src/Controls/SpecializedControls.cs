using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Data;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// Enhances a Gridview column with properties for data binding, filtering and display type
    /// </summary>
    public class K2GridViewColumn : GridViewColumn
    {
        /// <summary>
        /// DataField, FilterString and DisplayType are plain CLR properties. They accept literal
        /// XAML values but cannot be binding targets.
        /// </summary>
        public K2GridViewColumn()
        {
        }
        /// <summary>
        /// Represents the property used to bind the column with a datasource.  
        /// Example:  <DataTemplate><TextBlock Text="{Binding [DisplayName]}"/></DataTemplate>
        /// </summary>
        public string DataField { get; set; }
        /// <summary>
        /// Represents whether the selected column is filtered by the property or not.  
        /// Example" Filtering = True, FilterString = 'True' (only those that match the filtering string will be seen)
        /// </summary>
        public string FilterString { get; set; }
        /// <summary>
        /// Represents how the column should appear style wise
        /// </summary>
        public ControlType DisplayType { get; set; }
    }
    /// <summary>
    /// Locks itself once it renders in the checked state. Setting IsChecked to false later does not
    /// enable it again.
    /// </summary>
    public class ReadOnlyCheckBox : CheckBox
    {
        public ReadOnlyCheckBox()
        {
        }

        /// <summary>
        /// When checked, its read only.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // A null (indeterminate) state does not lock the box.
            if (IsChecked == true)
            {
                IsEnabled = false;
            }
        }
    }

    public class K2Ribbon : ItemsControl
    {
        /// <summary>
        /// Points the control at its theme style.
        /// </summary>
        static K2Ribbon()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                  typeof(K2Ribbon),
                  new FrameworkPropertyMetadata(typeof(K2Ribbon)));
        }

        public K2Ribbon()
        {

        }
    }

    /// <summary>
    /// Vertical divider: a 1 pixel grey right edge with 2 pixels of horizontal and 3 pixels of
    /// vertical margin.
    /// </summary>
    public class K2RibbonSeperator : Border
    {
        public K2RibbonSeperator()
        {
            SnapsToDevicePixels = true;
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(179, 179, 179));
            BorderThickness = new Thickness(0, 0, 1, 0);
            Margin = new Thickness(2, 3, 2, 3);
        }
    }
}
