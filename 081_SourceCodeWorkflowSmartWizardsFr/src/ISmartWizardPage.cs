/*
 * Declares what a wizard page must expose to the renderer: busy and message callbacks, its
 * dispatcher, and checks and flags for duplicate item references.
 */
using System.Windows.Threading;
namespace SourceCode.Workflow.SmartWizards.Framework
{
    public interface ISmartWizardPage
    {
        void onBusyChanged(bool isBusy, string busyText);

        Dispatcher Dispatcher { get; }

        void OnControlPopulated(object control);

        bool PreventedDuplicateItemReferenceName(string itemReferenceName);

        bool PreventedDuplicateItemReferenceDisplayName(string displayName, string systemName);

        bool ContinueWithItemReferenceName(string itemReferenceName);

        /// <summary>
        /// The renderer reads this when the text box has no companion system-name control; true
        /// makes it report a system-name duplicate.
        /// </summary>
        bool DuplicateItemReferenceError { get; }

        bool DuplicateItemReferenceDisplayNameError { get; set; }

        bool GetConfirmation(string message);

        void ThrowError(string message);

        void ShowWarningMessage(string message);

        void addItemsToValuesToSet(string outputControl, string outputProperty, string inputValue);

        bool PreviousValidate { get; }

        void CancelWizard();
    }
}
