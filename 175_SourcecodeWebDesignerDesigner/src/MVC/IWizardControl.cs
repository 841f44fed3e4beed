/*
 * Contract for one page of a wizard hosted by a WizardContainer: the page checks completeness
 * either directly or through a callback, applies itself to an Activity, gates Next, Back and
 * Finish, and declares its size, titles, help id and context-browser needs.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Controls;
using System.Windows;


namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IWizardControl
    {
        bool WaitForAsynchronousIsComplete();
        /// <summary>
        /// The result of this check arrives through the container's AsynchronousIsCompleteFinished
        /// delegate instead of a return value.
        /// </summary>
        void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod);
        bool IsComplete(bool showMessages);        
        void ApplyToActivity(Activity activity);
        void SetWizardContainer(WizardContainer wizardContainer);

        void OnActivated();
        void OnDeactivated();

        string PageTitle { get; }
        string PageHeading { get; }
        double RequiredHeight { get; }
        double RequiredWidth { get; }
        bool RequiresContextBrowser { get; }
        bool RequiresIcon { get; }
        bool RequiresUsersSearch { get; }
        bool BeforeNext();
        bool BeforeBack();
        bool ForceAllowNextButton();
        bool ForceAllowBackButton();
        bool TryFinish();

        Point Location { get; set; }


        void OnClose();

        bool ContextBrowserUsesSilverlightDragDrop { get; }

        string ContextBrowserType { get; }
        string ContextBrowserHeading { get; }


        bool ShowDataFieldsInContextBrowser { get; }
        bool ShowReferenceFieldsInContextBrowser { get; }
        void SetDragPanel(Panel panel);

        /// <summary>
        /// Min/max toggle; the size hooks below receive the maximized size or the restore.
        /// </summary>
        bool IsMinMaxButtonEnabled { get; set; }
        void OnPageSizeMaximized(Size newSize);
        void OnPageSizeRestored();
        int HelpId { get; }
        /// <summary>
        /// Completion of page initialization is reported through the container's
        /// PageInitializationCompleted delegate.
        /// </summary>
        void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted);
    }
}
