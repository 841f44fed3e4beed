/*
 * Command that opens a modal details dialog for a list tree item. It is always executable. Execute
 * hosts a ListCompareMoreInfo page for the given item in an OK-only dialog, and both the page and
 * the host are disposed once the dialog closes.
 */
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SourceCode.Management.Controls
{
    public class OpenListCompareMoreInfo : ICommand
    {
        public OpenListCompareMoreInfo()   : base()
        {
        }

        #region Commandhandling

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Lets callers raise CanExecuteChanged by hand so bound controls query CanExecute again.
        /// </summary>
        public void CanExecuteHasChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The parameter must be a SelectSharePointListTreeItem, or the cast throws.
            var selectedTreeItem = (SelectSharePointListTreeItem)parameter;
            using (IDialogHostService host = UIManagerService.CreateDialog(selectedTreeItem.Model.ServiceProvider))
            {
                using (ListCompareMoreInfo page = new ListCompareMoreInfo())
                {
                    host.CalculateSize = false;
                    host.DialogButtons = DialogButtons.OK;
                    page.SelectedTarget = selectedTreeItem;
                    host.Page = page;

                    // Blocks until the user closes the dialog, after which the using blocks
                    // dispose the page and then the host.
                    host.ShowDialog();
                }
            }
        }

         #endregion
    }
}
