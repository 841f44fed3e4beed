/*
 * Lets a wizard page collect a name and a description and create a category under a given parent
 * through the framework web service. TryFinish drives the flow: it rejects an empty name, and
 * while nothing has been saved it starts the asynchronous AddCategory call and returns false, so
 * the wizard stays open. AddCategoryCompleted either shows the service's error or stores the
 * returned id and the description, sets saved and asks the wizard container to finish.
 * SetWizardContainer must have run before a reply arrives, because the completion handler uses
 * that container.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.XPath;

namespace Sourcecode.WebDesigner.Designer.Category
{
    public partial class AddCategoryControl : UserControl, IWizardControl
    {
        private string _categoryName = string.Empty;
        /// <summary>
        /// Parent under which the new category is created; it is -1 until the constructor stores
        /// the caller's value, and it is sent to the service unchanged.
        /// </summary>
        private int _parentCategoryId = -1;

        public AddCategoryControl(int ParentCategoryId)
        {
            this.InitializeComponent();
            // Puts the caret in the name box so the user can type at once; the parent id is only
            // kept here for the later service call.
            this.NameText.Focus();
            _parentCategoryId = ParentCategoryId;
            //set language versions
            heading.Text = Sourcecode.WebDesigner.Designer.Resources.Name;
            lblDescription.Text = Sourcecode.WebDesigner.Designer.Resources.Desription;
        }

        #region Implementation of IWizardControl

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            
        }

        /// <summary>
        /// Add a new category
        /// </summary>
        private void AddCategory()
        {
            try
            {
                // InputData is XML; the server name is the text of the Value child of the Property
                // element whose Name child is SmartObjectServer. If that element is missing, the
                // chained calls throw and the catch below reports it as a connection error.
                XDocument inputDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient CategoryWebservice = Page.GetFrameworkInteropSoapClient();

                // The handler is attached before the request starts, so the reply cannot arrive
                // unobserved; the request carries the server name, the parent id, the typed name
                // and the description.
                CategoryWebservice.AddCategoryCompleted += new EventHandler<FrameworkInterop.AddCategoryCompletedEventArgs>(AddCategoryCompleted);
                CategoryWebservice.AddCategoryAsync(inputDoc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value, _parentCategoryId, NameText.TextBox.Text, txtDescription.Text);
            }
            catch (Exception ex)
            {
                // Covers failures before any request is sent, such as unparsable input XML or a
                // missing server property; the resource text, endpoint address and exception
                // message are joined with carriage returns.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
            }
        }

        public int CategoryId { get; set; }
        public string CategoryDescription { get; set; }

        /// <summary>
        /// AddCategory completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddCategoryCompleted(object sender, AddCategoryCompletedEventArgs e)
        {
            string result = "";
            if (e.Error != null)
            {
                // A transport error is wrapped in an Error element so that it takes the same path
                // as an error document returned by the service itself.
                result = "<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>";
            }
            else
            {
                result = e.Result;
            }

            // Any reply starting with the Error opening element, in any letter case, is parsed and
            // shown; nothing is saved and the wizard stays on this page.
            if (result.StartsWith("<Error>", StringComparison.CurrentCultureIgnoreCase))
            {
                XDocument errorDoc = XDocument.Parse(result);

                Page.MainPage.ShowMessage(Page.GetErrorMessage(errorDoc), false);
                return;
            }

            // A successful reply is the new category's id as integer text, so "42" gives
            // CategoryId 42. Setting saved before InvokeFinish makes any further TryFinish return
            // true instead of posting the category a second time.
            CategoryId = int.Parse(e.Result);
            CategoryDescription = txtDescription.Text;
            saved = true;
            _wizardContainer.InvokeFinish();
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool BeforeNext()
        {
            return true;
        }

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

        private WizardContainer _wizardContainer;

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
            get { return -1; }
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

        public Point Location
        {
            get
            {
                return new Point();
            }
            set
            {

            }
        }

        /// <summary>
        /// The page is fully built by its constructor, so the host is told synchronously, right
        /// away.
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
            get { return Sourcecode.WebDesigner.Designer.Resources.ProcessSettingsHeading; }
        }

        public string PageTitle
        {
            get { return Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_AddCategory; }
        }

        public double RequiredHeight
        {
            get { return 108; }
        }

        public double RequiredWidth
        {
            get { return 407; }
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

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// An empty name shows the RequiredName message and blocks finishing. The first valid call
        /// only starts the save and returns false; finishing is then driven from
        /// AddCategoryCompleted once the id is known.
        /// </summary>
        public bool TryFinish()
        {
            if (string.IsNullOrEmpty(NameText.TextBox.Text))
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.RequiredName, false);
                return false;
            }
            if (saved == false)
            {
                this.AddCategory();
                return false;
            }
            return true;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        /// <summary>
        /// False until the service has returned an id; it decides whether TryFinish starts a save
        /// or lets the wizard finish.
        /// </summary>
        private bool saved;

        #endregion
    }
}
