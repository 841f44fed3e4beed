/*
 * Shows a crumb's children in a popup and passes the chosen entry's Crumb to the callback given at
 * construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public partial class DropdownList
    {
        #region CTOR

        OnDropdownItemSelectedDelegate _callback;

        public DropdownList(OnDropdownItemSelectedDelegate callback)
        {
            _callback = callback;
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        void lbItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each row's Tag is the child Crumb set by Crumb's dropdown handler.
            _callback((lbItems.SelectedItem as FrameworkElement).Tag as Crumb);
        }

        #endregion
    }
}
