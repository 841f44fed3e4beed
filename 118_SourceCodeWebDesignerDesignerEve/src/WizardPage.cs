/*
 * Base class for the event wizard pages. It gives default answers for the host's wizard interfaces
 * and routes public calls such as Initialize, SetPages, ApplyToActivity, BeforeBack and BeforeNext
 * to protected virtual On... hooks that subclasses override. Initialize stores Process and
 * Activity before it calls OnInitialize, so subclasses can use them there. InputDataXml and
 * WizardEventXml parse their source string on first access and keep that result, so later changes
 * to the string are not seen through them. Disposal uses the Dispose(bool) pattern, with a
 * finalizer as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.InfoPath
{
    public class WizardPage : UserControl, IDisposable, IWizardControl, IEventWizardControl
    {
        #region Member variables

        /// <summary>
        /// Set only by Dispose() and exposed through IsDisposed.
        /// </summary>
        private bool _isDiposed = false;
        private XDocument _inputDataXml;
        private XDocument _wizardEventXml;

        #endregion

        #region Destructors

        /// <summary>
        /// The finalizer calls Dispose(false), so derived classes should release only unmanaged
        /// state when disposing is false.
        /// </summary>
        ~WizardPage()
        {
            Dispose(false);
        }

        #endregion

        #region Constructors

        public WizardPage()
        {
            IsMinMaxButtonEnabled = false;
        }

        #endregion

        #region IDisposable methods

        /// <summary>
        /// The flag is set after Dispose(true) returns, so IsDisposed is still false while derived
        /// cleanup runs. SuppressFinalize stops the finalizer from running Dispose again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDiposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Derived classes dispose
        }

        #endregion

        #region Protected/internal methods and properties
        public Boolean IsDisposed
        {
            get { return _isDiposed; }
        }

        /// <summary>
        /// Throws InvalidOperationException if the application control or its InputData is null.
        /// Otherwise the XML is parsed once, and the same XDocument is returned from then on.
        /// </summary>
        protected internal XDocument InputDataXml
        {
            get
            {
                if (MainApplicationControl == null || MainApplicationControl.InputData == null)
                    throw new InvalidOperationException("MainApplication.MainApplicationControl.InputData is null.");

                if (_inputDataXml == null)
                    _inputDataXml = XDocument.Parse(MainApplicationControl.InputData);

                return _inputDataXml;
            }
        }

        /// <summary>
        /// Throws if there is no Activity or its WizardEventXml is null. The parsed document is
        /// cached, so it reflects the XML as it was on first access.
        /// </summary>
        protected internal XDocument WizardEventXml
        {
            get
            {
                if (this.Activity == null || this.Activity.WizardEventXml == null)
                    throw new InvalidOperationException("this.Activity.WizardEventXml is null.");

                if (_wizardEventXml == null)
                    _wizardEventXml = XDocument.Parse(this.Activity.WizardEventXml);

                return _wizardEventXml;
            }
        }

        /// <summary>
        /// These have private setters and are set only by Initialize and SetWizardContainer.
        /// </summary>
        protected internal Process Process { get; private set; }
        protected internal Activity Activity { get; private set; }
        protected internal WizardContainer WizardContainer { get; private set; }
        #endregion

        #region IWizardControl members

        /// <summary>
        /// Initialises this wizard page control.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            this.Process = process;
            this.Activity = activity;
            this.OnInitialize();
        }

        /// <summary>
        /// Empty by default. Subclasses load saved values here, after Process and Activity are set.
        /// </summary>
        protected internal virtual void OnInitialize()
        {

        }

        /// <summary>
        /// Sets the first and last pages of the current Event Type.
        /// </summary>
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            this.OnSetPages(eventWizardPages);
        }

        /// <summary>
        /// Called with the pages of the current event type. Subclasses that need to read other
        /// pages keep the list.
        /// </summary>
        protected internal virtual void OnSetPages(List<IWizardControl> eventWizardPages)
        {

        }

        /// <summary>
        /// The container is stored before the hook runs, so an override can already read
        /// WizardContainer.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this.WizardContainer = wizardContainer;
            this.OnSetWizardContainer(wizardContainer);
        }

        protected internal virtual void OnSetWizardContainer(WizardContainer wizardContainer)
        {
        }
        
        public void ApplyToActivity(Activity activity)
        {
            this.OnApplyToActivity(activity);
        }

        protected internal virtual void OnApplyToActivity(Activity activity)
        {

        }

        /// <summary>
        /// The host's navigation checks return the hook's result. The default of true always allows
        /// the move.
        /// </summary>
        public bool BeforeBack()    
        {
            return this.OnBeforeBack();
        }

        protected internal virtual bool OnBeforeBack() 
        { 
            return true; 
        }

        public bool BeforeNext()    
        {
            return this.OnBeforeNext();
        }

        protected internal virtual bool OnBeforeNext() 
        {
            return true; 
        }

        #endregion

        #region IEventWizardPage members

        public virtual void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public virtual string ContextBrowserHeading
        {
            get { return String.Empty; }
        }

        public virtual string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public virtual bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public virtual bool ForceAllowBackButton() 
        { 
            return false; 
        }

        public virtual bool ForceAllowNextButton() 
        {
            return false;
        }

        public virtual int HelpId 
        {
            get { return -1; }
        }

        public virtual bool IsComplete(bool showMessages)
        {
            return true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get;
            set;
        }

        public Point Location
        {
            get;
            set;
        }

        /// <summary>
        /// Reports initialization as done at once by calling the callback with this page,
        /// synchronously.
        /// </summary>
        public virtual void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public virtual void OnActivated()
        {
            // do nothing by default.
        }

        public virtual void OnClose()
        {
        }

        public virtual void OnDeactivated()
        {
            // do nothing by default.
        }

        public virtual void OnPageSizeMaximized(Size newSize)
        {
        }

        public virtual void OnPageSizeRestored()
        {
        }

        /// <summary>
        /// Uses the activity's display name, or an empty string before Initialize has set an
        /// Activity.
        /// </summary>
        public virtual string PageHeading
        {
            get
            {
                if (this.Activity != null)
                    return this.Activity.DisplayName;

                return String.Empty;
            }
        }

        public virtual string PageTitle
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Derived from the control's own size. For example, a Height of 400 gives 395, and a Width
        /// of 600 gives 607.
        /// </summary>
        public virtual double RequiredHeight
        {
            get { return Height - 5; }
        }

        public virtual double RequiredWidth
        {
            get { return Width + 7; }
        }

        public virtual bool RequiresContextBrowser
        {
            get { return true; }
        }

        public virtual bool RequiresIcon
        {
            get { return true; }
        }

        public virtual bool RequiresUsersSearch
        {
            get { return false; }
        }

        public virtual void SetDragPanel(Panel panel)
        {
        }

        public virtual bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public virtual bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// With no override, finishing always succeeds.
        /// </summary>
        public virtual Boolean TryFinish()
        {
            return true;
        }

        public virtual Boolean WaitForAsynchronousIsComplete()
        {
            return false;
        }

        #endregion

    }
}
