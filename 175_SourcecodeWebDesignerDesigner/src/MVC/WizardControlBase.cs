/*
 * Abstract base for wizard pages that gives each wizard page member a permissive or do-nothing
 * default. Only the required width and height are left for subclasses to supply. Hosts pass state
 * in through SetPages, Initialize, SetWizardContainer and SetDragPanel, which fill the protected
 * fields that subclasses read. With the defaults, navigation is allowed, the page counts as
 * complete, and initialization is reported finished at once. Dispose drops all stored references
 * the first time it runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public abstract class WizardControlBase : UserControl, IEventWizardControl, IWizardControl, IDisposable
    {
        private bool _isDisposed;

        public abstract double RequiredHeight
        {
            get;
        }

        public abstract double RequiredWidth
        {
            get;
        }

        /// <summary>
        /// These fields stay null until the matching setter runs. SetPages stores the caller's list
        /// object itself, not a copy.
        /// </summary>
        protected List<IWizardControl> _wizardPages;
        protected Process _process;
        protected Activity _activity;
        protected WizardContainer _wizardContainer;
        protected Panel _dragPanel;

        public virtual void SetPages(List<IWizardControl> eventWizardPages)
        {
            _wizardPages = eventWizardPages;
        }

        public virtual void Initialize(Process process, Activity activity)
        {
            _process = process;
            _activity = activity;
        }

        public virtual void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Returns false, and the base BeginAsynchronousIsComplete below never calls
        /// onFinishedMethod. An asynchronous completion report therefore exists only where a
        /// subclass overrides that method.
        /// </summary>
        public virtual bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public virtual void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            
        }

        /// <summary>
        /// The default check passes and never shows a message.
        /// </summary>
        public virtual bool IsComplete(bool showMessages)
        {
            return true;
        }

        public virtual void ApplyToActivity(Activity activity)
        {

        }

        public virtual void OnActivated()
        {
            
        }

        public virtual void OnDeactivated()
        {

        }

        public virtual string PageTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual string PageHeading
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Context browser defaults: it is shown and uses Silverlight drag and drop, it lists both
        /// data and reference fields, and its type and heading are empty.
        /// </summary>
        public virtual bool RequiresContextBrowser
        {
            get
            {
                return true;
            }
        }

        public virtual bool RequiresIcon
        {
            get
            {
                return true;
            }
        }

        public virtual bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }

        public virtual bool BeforeNext()
        {
            return true;
        }

        public virtual bool BeforeBack()
        {
            return true;
        }

        public virtual bool ForceAllowNextButton()
        {
            return false;
        }

        public virtual bool ForceAllowBackButton()
        {
            return false;
        }

        public virtual bool TryFinish()
        {
            return true;
        }

        /// <summary>
        /// Reads as (0,0) and ignores assignments unless a subclass overrides it.
        /// </summary>
        public virtual Point Location
        {
            get
            {
                return new Point();
            }
            set
            {
                
            }
        }

        public virtual void OnClose()
        {
            
        }

        public virtual bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }

        public virtual string ContextBrowserType
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual string ContextBrowserHeading
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public virtual bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public virtual void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
        }

        /// <summary>
        /// Always reads false in the base class, and writes are ignored.
        /// </summary>
        public virtual bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                
            }
        }

        public virtual void OnPageSizeMaximized(Size newSize)
        {
            
        }

        public virtual void OnPageSizeRestored()
        {
            
        }

        public virtual int HelpId
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Invokes the callback synchronously with this page before returning. An override can
        /// delay the call until its own loading finishes.
        /// </summary>
        public virtual void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        /// <summary>
        /// The body runs only once. Clearing _wizardPages empties the list object handed to
        /// SetPages, so every other holder of that list sees it empty. All references are then
        /// dropped, so the page no longer keeps the process, activity, container or panel alive.
        /// </summary>
        public virtual void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                _wizardPages.Clear();
                _wizardPages = null;
                _process = null;
                _activity = null;
                _wizardContainer = null;
                _dragPanel = null;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
    }
}
