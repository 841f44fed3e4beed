/*
 * Command that opens the SharePoint item mapping dialog for one ServiceInstanceMapping passed as
 * its parameter. The view model calls CanExecuteHasChanged when a mapping's Target or Status
 * changes so bound controls re-query CanExecute.
 */
using SourceCode.Clients.Framework;
using SourceCode.Clients.SystemUI.Dialogs.Properties;
using System;
using System.Windows.Input;
using SourceCode.ComponentModel;
using SourceCode.Clients.Windows.Controls;
using SourceCode.Management.Controls.ComponentModel;
using SourceCode.Management.Controls;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    public class OpenMapSharePointItems : ICommand
    {
        public OpenMapSharePointItems()
        {
        }

        public event EventHandler CanExecuteChanged;

        public void CanExecuteHasChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            // The parameter must be a ServiceInstanceMapping; any other type makes the cast throw.
            ServiceInstanceMapping item = (ServiceInstanceMapping)parameter;
            // Enabled only once a target is chosen and the mapping is not Checking, Loading or
            // NotLoaded.
            return item.Target != null && item.Status != ServiceInstanceMappingStatus.Checking && item.Status != ServiceInstanceMappingStatus.Loading && item.Status != ServiceInstanceMappingStatus.NotLoaded;
        }

        public void Execute(object parameter)
        {
            ServiceInstanceMapping item = (ServiceInstanceMapping)parameter;
            // The dialog and page are both disposed when ShowDialog returns, whichever way the
            // dialog closes.
            using (IDialogHostService dialog = UIManagerService.CreateDialog(item.ServiceProvider))
            using (MapSharePointItems mapSharePointItems = new MapSharePointItems())
            {
                // The page edits the mapping's own SharePointItemsModel, so changes stay on that
                // mapping after the dialog closes.
                mapSharePointItems.ViewModel = item.SharePointItemsModel;
                dialog.DialogButtons = DialogButtons.OK;
                dialog.Page = mapSharePointItems;
                dialog.ShowDialog();
            }
        }
    }
}
