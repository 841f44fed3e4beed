/*
 * Shows a connection test inside a modal window that holds a single TestConnectionDialogPage, and
 * disposes that page when the dialog is disposed. Show builds the page from the wizard's host,
 * subscribes to its TestCompleted event, opens the modal window, and hooks the Retry button for
 * the duration of _modal.Show(). The page's test outcome then switches the buttons: success
 * enables OK, and failure enables Help. Once the dialog is disposed, completion events are
 * ignored.
 */
using System;
using System.Net;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using System.Drawing;

namespace SourceCode.Workflow.Wizards.Controls
{
    public class TestServerConnectionDialog : IDisposable
    {
        private TestConnectionDialogPage _testConnectionPage;
        private IModalWindow _modal;
        private bool _isDisposed = false;

        public string PageHelpIndex
        {
            get { return _pageHelpIndex; }
            set { _pageHelpIndex = value; }
        }
        private string _pageHelpIndex = string.Empty;

        public TestServerConnectionDialog()
        {
        }

        /// <summary>
        /// Used to invoke a test connection action and credential dialog.
        /// </summary>
        /// <param name="propertyWizard"></param>
        /// <param name="connectionType"></param>
        /// <param name="siteURL"></param>
        /// <param name="credCache"></param>
        public void Show(PropertyWizard propertyWizard, ConnectionType connectionType, string siteURL, CredentialCache credCache)
        {
            Show(propertyWizard, connectionType, siteURL, credCache, null);
        }
        /// <summary>
        /// Used to invoke a test connection action and credential dialog.
        /// </summary>
        /// <param name="propertyWizard"></param>
        /// <param name="connectionType"></param>
        /// <param name="siteURL"></param>
        /// <param name="credCache"></param>
        /// <param name="testMethod">A method that accepts parameters ( object sender, SourceCode.Workflow.Wizards.Controls.TestMethodEventArgs e )</param>
        public void Show(PropertyWizard propertyWizard, ConnectionType connectionType, string siteURL, CredentialCache credCache, TestMethodDelegate testMethod)
        {
            // A new page is created on every Show call and replaces any earlier one. testMethod
            // may be null, which is what the four-argument overload passes.
            _testConnectionPage = new TestConnectionDialogPage(propertyWizard.Host, connectionType, siteURL, credCache, testMethod);

            // An empty PageHelpIndex leaves the page's own help index as it is.
            if (!string.IsNullOrEmpty(PageHelpIndex))
            {
                _testConnectionPage.PageHelpIndex = PageHelpIndex;
            }

            _testConnectionPage.TestCompleted += new EventHandler(testConnectionPage_TestCompleted);
            _modal = propertyWizard.Host.ShowModalWindow(new IWizardPage[] { _testConnectionPage }, new System.Drawing.Size(450, 125), false);
            _modal.RetryClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_modal_RetryClicked);
            _modal.ShowButton(ModalWindowButtonTypes.Help);
            _modal.ShowButton(ModalWindowButtonTypes.OK);
            _modal.ShowButton(ModalWindowButtonTypes.Cancel);
            // OK and Help start out disabled; testConnectionPage_TestCompleted enables one of them
            // once the test outcome is known.
            _modal.DisableButton(ModalWindowButtonTypes.OK);
            _modal.DisableButton(ModalWindowButtonTypes.Help);
            _modal.SetTitle(Resources.labelTestConnectionTitle);
            _modal.Show();
            // Removal matches by target and method, so this detaches the handler added above even
            // though it is a new delegate instance. Retry reaches _modal_RetryClicked only until
            // _modal.Show() returns.
            _modal.RetryClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_modal_RetryClicked);
        }

        private void testConnectionPage_TestCompleted(object sender, EventArgs e)
        {
            // Any state other than Succeeded or Failed leaves the buttons unchanged.
            if (!IsDisposed)
            {
                if (_testConnectionPage.State == ConnectionState.Succeeded)
                {
                    _modal.EnableButton(ModalWindowButtonTypes.OK);
                    _modal.DisableButton(ModalWindowButtonTypes.Help);
                }
                else if (_testConnectionPage.State == ConnectionState.Failed)
                {
                    _modal.EnableButton(ModalWindowButtonTypes.Help);
                    _modal.DisableButton(ModalWindowButtonTypes.OK);
                }
            }
        }

        private void _modal_RetryClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // A retry reruns the test on the same page, and the new result arrives again through
            // TestCompleted.
            _testConnectionPage.StartTestThread();
        }

        ~TestServerConnectionDialog()
        {
            // Passing false skips disposing _testConnectionPage, so the page is only disposed
            // through Dispose().
            this.Dispose(false);
            this._isDisposed = true;
        }

        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (_isDisposed)
                return;

            this.Dispose(true);
            GC.SuppressFinalize(this);

            _isDisposed = true;
        }

        /// <summary>
        /// Subclasses can override this to release their own resources when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_testConnectionPage != null)
                    _testConnectionPage.Dispose();
                _testConnectionPage = null;
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

    }
}
