/*
 * Hosts a breadcrumb control inside a wizard page and otherwise answers the wizard host with
 * fixed, mostly empty or constant values. Assigning a non-null breadCrumbControl calls
 * setBreadCrumb, which first strips any breadcrumb already in row 0 of the Content grid and then
 * places the new one, stretched, in row 0, column 0. LoaderAnimationStart and LoaderAnimationStop
 * show and hide a loading animation together with disablePanel. Dispose takes the breadcrumb out
 * of the grid and clears the field, so a new assignment is needed before the breadcrumb can be
 * laid out again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client
{
    public partial class BreadCrumbPopupControl : UserControl, IWizardControl, IDisposable
    {
        /// <summary>
        /// Backing field: null until the setter receives a value, and null again after Dispose.
        /// </summary>
        BreadCrumbControl breadCrumb;
        public BreadCrumbControl breadCrumbControl 
        {
            get {return breadCrumb;}
            set 
            { 
                // The field is stored even when null, but only a non-null value is laid out;
                // assigning null leaves any breadcrumb already in the grid in place.
                breadCrumb = value;
                if(value != null)
                    setBreadCrumb();
            }
        }

        /// <summary>
        /// Scans the row-0 children of the Content grid and removes the first BreadCrumbControl
        /// found, whichever instance it is; if none is present nothing changes.
        /// </summary>
        public void removeBreadCrumb()
        {
            foreach (UIElement child in Content.Children.Where(child => Grid.GetRow((FrameworkElement)child) == 0 && Grid.GetRow((FrameworkElement)child) == 0))
                if (child is BreadCrumbControl)
                {
                    // Returning right after the removal stops the foreach from advancing over the
                    // collection it has just changed.
                    Content.Children.Remove(child);
                    return;
                }
        }

        public void setBreadCrumb()
        {
            // Clearing first means a replacement breadcrumb is not stacked on top of the previous
            // one in the same cell.
            removeBreadCrumb();
            
            // setBreadCrumb dereferences the field here, so it must only run after a non-null
            // value has been assigned.
            breadCrumb.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            breadCrumb.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;


            // Keeps the same element from being added to Children twice when it is still in the
            // grid outside row 0.
            if(!Content.Children.Contains(breadCrumb))
                Content.Children.Add(breadCrumb);

            // Row and column are set after adding, so an instance that was already in another row
            // also ends up in row 0.
            Grid.SetRow(breadCrumb, 0);
            Grid.SetColumn(breadCrumb, 0);
        }

        #region isLoading
        /// <summary>
        /// Start and Stop change the same two elements, the animation and disablePanel, in mirror
        /// form, so the calls are meant to be paired.
        /// </summary>
        public void LoaderAnimationStart()
        {
            LoaderAnimation.Visibility = Visibility.Visible;
            LoaderAnimation.StartAnimation();
            disablePanel.Visibility = Visibility.Visible;
        }

        public void LoaderAnimationStop()
        {
            LoaderAnimation.Visibility = Visibility.Collapsed;
            LoaderAnimation.StopAnimation();
            disablePanel.Visibility = Visibility.Collapsed;
        }
        #endregion

        public BreadCrumbPopupControl()
        {
            InitializeComponent();
        }

        #region IWizardControl Members

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public void ApplyToActivity(Activity activity)
        {
            
        }

        public bool BeforeBack()
        {
            // Moving back resets _lastPage and always allows the step.
            _lastPage = false;
            return true;
        }

        bool _lastPage;
        public bool BeforeNext()
        {
            return true;
        }

        /// <summary>
        /// The finished callback is never invoked here; WaitForAsynchronousIsComplete returns
        /// false.
        /// </summary>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public string ContextBrowserType
        {
            get { return ""; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return false; }
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public int HelpId
        {
            get { return 10308; }
        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                value = false;
            }
        }

        public System.Windows.Point Location
        {
            get
            {
                return new System.Windows.Point();
            }
            set
            {

            }
        }

        /// <summary>
        /// Reports initialization synchronously by invoking the callback at once with this control.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public void OnActivated()
        {
            
        }

        public void OnClose()
        {
            
        }

        public void OnDeactivated()
        {
            
        }

        public void OnPageSizeMaximized(Size newSize)
        {
            
        }

        public void OnPageSizeRestored()
        {
            
        }

        public string PageHeading
        {
            get { return ""; }
        }

        public string PageTitle
        {
            get { return ""; }
        }

        /// <summary>
        /// The page asks the host for a fixed size of 559 by 400.
        /// </summary>
        public double RequiredHeight
        {
            get { return 400; }
        }

        public double RequiredWidth
        {
            get { return 559; }
        }


        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresIcon
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetDragPanel(Panel panel)
        {
            
        }

        WizardContainer _wizContainer;
        /// <summary>
        /// Stores the host container; nothing else in this class reads it.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool TryFinish()
        {
            return true;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Removal works on the grid's children rather than on the field, so the breadcrumb is
        /// detached before the reference is dropped.
        /// </summary>
        public void Dispose()
        {
            removeBreadCrumb();
            breadCrumb = null;
         }

        #endregion
    }
}
