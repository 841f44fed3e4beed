/*
 * Hosts a server-side HTML wizard inside a browser div overlay and drives its pages by calling a
 * script function on the window named by the manager's DynamicMethodName, passing the manager's
 * next, previous or finish parameter. A page counter starts at 0, is set to 1 by OnActivated, and
 * moves up or down as the script accepts navigation. The host uses BeforeNext, BeforeBack and the
 * ForceAllow methods to decide when to leave this page. TryFinish pulls the result out of the HTML
 * page, and ApplyToActivity then writes that stored result onto the activity, so TryFinish must
 * run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using System.Windows.Input;
using System.Diagnostics;
using Sourcecode.WebDesigner.Designer.MVC;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ServerWizardContainer : UserControl, IWizardControl, IDisposable
    {
        /// <summary>
        /// Wraps the HTML element that shows the wizard page; its visibility and position are kept
        /// in step with this control.
        /// </summary>
        DivWrapper _divWrapper = null;
        /// <summary>
        /// Current wizard page: 0 before activation or after stepping back past the first page;
        /// values above PageCount mean the wizard has moved past its last page.
        /// </summary>
        long _currentWizardPage = 0;
        /// <summary>
        /// Filled only by a successful TryFinish; it stays empty until then.
        /// </summary>
        string _finishData = string.Empty;
        bool _goToEventPage = false;
        ServerWizardManager _manager = null;
        WizardContainer _wizardContainer = null;
        Point _location;
        bool _isMinMaxButtonEnabled = false;

        public ServerWizardContainer(ServerWizardManager manager)
        {
            _manager = manager;

            InitializeComponent();

            try
            {
                // If the wrapper cannot be created, a message is shown and the constructor returns
                // without navigating, leaving _divWrapper null.
                _divWrapper = new DivWrapper("WizardDiv", false, true, _manager.Url, _manager.EventXml, _manager.DataFieldName, _manager.PreprocessEventXml, _manager);
                _currentWizardPage = 0;
            }
            catch
            {
              Page.MainPage.ShowMessage("Unable to create instances of the DivWrapper class with Ids \"WizardDiv\" and \"WizardContextDiv\".",false,true);
              return;
            }

            // The wizard URL is loaded only when the manager names a data field, since TryFinish
            // reads its result from the element with that id.
            if (!string.IsNullOrEmpty(_manager.DataFieldName))
            {
                _divWrapper.NavigateToUrl(_manager.Url, _manager.EventXml);
            }
        }

        /// <summary>
        /// Builds a manager from the activity and runs the main constructor first, so
        /// _goToEventPage is set only after the wrapper already exists.
        /// </summary>
        public ServerWizardContainer(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity, bool goToEventPage, string dataFieldName)
            : this(new ServerWizardManager(activity))
        {
            _goToEventPage = goToEventPage;
        }

        #region IWizardControl Members

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public string FinishData
        {
            get { return _finishData; }
        }

        public bool TryFinish()
        {
            bool returnVal = true;
            try
            {
                // The script function receives the finish parameter and must return a boolean true
                // to accept; any other result, such as false, null or a string, counts as a
                // refusal.
                object retVal = ((ScriptObject)HtmlPage.Window).Invoke(_manager.DynamicMethodName, new object[] { _manager.FinishParameter });
                if (retVal is Boolean && (bool)retVal)
                {
                    // The wizard's output is read from the value attribute of the HTML element
                    // whose id is the manager's data field name.
                    _finishData = HtmlPage.Document.GetElementById(_manager.DataFieldName).GetAttribute("value");
                }
                else
                {
                    returnVal = false;
                }
            }
            catch (Exception ex)
            {
                ((ScriptObject)HtmlPage.Window).Invoke("alert", new object[] { Sourcecode.WebDesigner.Designer.Resources.Message_ErrorInvokingFinishCommand + "\r\r" + ex.Message + "\r\r" + ex.StackTrace });
                returnVal = false;
            }
            return returnVal;
        }

        public bool IsComplete(bool showMessages)
        {
            // Complete only when the manager has at least one page and the counter has reached it;
            // with PageCount 3, pages 3 and 4 are complete, while page 2 or any zero-page wizard
            // is not.
            return (_manager.PageCount > 0 && !(_currentWizardPage < _manager.PageCount));
        }

        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            activity.WizardEventXml = _finishData;
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public void OnDeactivated()
        {
            _divWrapper.Visibility = Visibility.Collapsed;
        }

        public void OnActivated()
        {
            // Activation always restarts the counter at the first page and shows the div at the
            // wrapper's origin.
            _currentWizardPage = 1;
            _divWrapper.UpdateLocation(new System.Windows.Point(_goToEventPage ? 0 : 0,0), true);
            _divWrapper.Visibility = Visibility.Visible;
            // Runs after the counter is reset so the host refreshes its buttons against page 1.
            _wizardContainer.CheckButtons();
        }

        public string PageTitle
        {
            get { return "Server Event"; }
        }

        public string PageHeading
        {
            get { return _manager.Heading; }
        }

        public bool RequiresIcon
        {
            get { return false; }
        }

        public double RequiredHeight
        {
            get { return _manager.RequiredHeight; }
        }

        public string ContextBrowserHeading
        {
            get { return string.Empty; }
        }

        public double RequiredWidth
        {
            get { return _manager.RequiredWidth; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public bool BeforeNext()
        {
            // Once the counter is already past PageCount, the script is not called again and the
            // method just reports true.
            if (_currentWizardPage <= _manager.PageCount)
            {
                try
                {
                    // The script result is cast straight to bool, so a non-boolean result throws
                    // and is handled by the catch below, which also advances the counter.
                    if ((bool)((ScriptObject)HtmlPage.Window).Invoke(_manager.DynamicMethodName, new object[] { _manager.NextParameter }))
                        _currentWizardPage = _currentWizardPage + 1;
                }
                catch (Exception ex)
                {
                    ((ScriptObject)HtmlPage.Window).Invoke("alert", new object[] { Sourcecode.WebDesigner.Designer.Resources.Message_ErrorInvokingNextCommand + "\r\r" + ex.Message + "\r\r" + ex.StackTrace });
                    _currentWizardPage = _currentWizardPage + 1;
                }
            }

            // Example: with PageCount 3 at page 3, an accepted Next moves to 4 and returns true,
            // telling the host to leave this wizard page.
            return _currentWizardPage > _manager.PageCount;
        }

        public bool BeforeBack()
        {
            if (_currentWizardPage > 0)
            {
                try
                {
                    // With no previous parameter set, the counter steps back without calling the
                    // script.
                    if ((bool)(string.IsNullOrEmpty(_manager.PreviousParameter) ? true : (bool)((ScriptObject)HtmlPage.Window).Invoke(_manager.DynamicMethodName, new object[] { _manager.PreviousParameter })))
                        _currentWizardPage = _currentWizardPage - 1;                    
                }
                catch (Exception ex)
                {
                    ((ScriptObject)HtmlPage.Window).Invoke("alert", new object[] { Sourcecode.WebDesigner.Designer.Resources.Message_ErrorInvokingPreviousCommand + "\r\r" + ex.Message + "\r\r" + ex.StackTrace });
                    _currentWizardPage = _currentWizardPage - 1;
                }
            }
            else
            {
                // At page 0 there is nothing left to step back through, so the HTML overlay is
                // hidden.
                _divWrapper.Visibility = Visibility.Collapsed;
            }

            // Example: stepping back from page 1 makes the counter 0 and returns true, so the host
            // leaves this wizard page backwards.
            return _currentWizardPage == 0;
        }


        public bool ForceAllowNextButton()
        {
            // Keeps Next enabled while pages remain, e.g. pages 1 and 2 of a three-page wizard.
            return _currentWizardPage < _manager.PageCount;
        }

        public bool ForceAllowBackButton()
        {
            // Back is forced on only from page 2 onward; on page 1, going back would leave the
            // wizard.
            return _currentWizardPage > 1;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return false; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }


        public Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                // The position is stored even when there is no wrapper, and is otherwise passed on
                // so the HTML overlay follows the control.
                _location = value;
                if (_divWrapper != null)
                {
                    _divWrapper.Location = value;
                }
            }
        }

        public void OnClose()
        {
            // Navigating to a blank page before hiding clears the loaded wizard from the div.
            _divWrapper.NavigateToBlank();
            _divWrapper.Visibility = Visibility.Collapsed;
        }


        public void SetDragPanel(System.Windows.Controls.Panel panel)
        {
        }

        #endregion

        public bool HasMultiplePages
        {
            get
            {
                return _manager.PageCount > 1;
            }
        }

        public bool IsDivVisible
        {
            get
            {
                return _divWrapper.Visibility == System.Windows.Visibility.Visible;
            }
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return _isMinMaxButtonEnabled; }
            set { _isMinMaxButtonEnabled = value; }
        }

        public void OnPageSizeMaximized(System.Windows.Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }


        public int HelpId
        {
            get { return -1; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Only drops references; the wrapper itself is not closed or navigated here.
            _divWrapper = null;
            _manager = null;
            _wizardContainer = null;
        }

        #endregion

        private void OnKeyPress(System.Windows.Input.Key key)
        {
            // Keys are ignored until SetWizardContainer has supplied the host.
            if (_wizardContainer != null)
            {
                switch (key)
                {
                    case Key.Enter:
                        _wizardContainer.InvokeNext();
                        break;
                    case Key.Escape:
                        _wizardContainer.InvokeCancel();
                        break;
                }
            }
        }

        void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            OnKeyPress(e.Key);
        }

        #region IWizardControl Members


        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        #endregion

        #region IWizardControl Members


        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // There is no asynchronous setup, so the host is told at once, on the calling thread,
            // that the page is ready.
            onInitializationCompleted(this);
        }

        #endregion
    }
}
