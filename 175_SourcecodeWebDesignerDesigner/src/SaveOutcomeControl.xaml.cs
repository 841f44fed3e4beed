/*
 * Save page for a process template, hosted in a wizard container through IWizardControl. OK starts
 * the loader animation, subscribes c_SaveProcessTemplateCompleted to the shared soap client's
 * SaveProcessTemplateCompleted event, and picks the process XML: either the text given earlier
 * through SetProcessXml or the current process serialized with GetXml(false). The completion
 * handler stops the animation and raises Closed. It then reads the returned XML root and either
 * updates the ribbon template with the matching id or adds a new one. Most IWizardControl members
 * return fixed values, so the page reports itself as always complete and never blocks Next, Back
 * or Finish.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.Loaders;
using System.Windows.Browser;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class SaveOutcomeControl : UserControl, IDisposable, IWizardControl
    {
        /// <summary>
        /// An empty value means OK falls back to serializing the current process; SetProcessXml is
        /// the only place that sets it.
        /// </summary>
        private string _processXml = string.Empty;

        /// <summary>
        /// Raised by Cancel, and by the completion handler once the call returns without an error;
        /// it is not raised on the error path.
        /// </summary>
        public event EventHandler Closed;


        public SaveOutcomeControl()
        {
            InitializeComponent();
            
            // Only for Safari. The handlers are added with handledEventsToo set to true, so they
            // still run after the text boxes have marked KeyUp as handled.
            if ((HtmlPage.BrowserInformation.ProductName == "Safari"))
            {
                //In Safari the textbox event for Backspace seems to only be called on KeyDown if there is something in the textbox so need to use KeyUp instead.
                this.TemplatesNameText.AddHandler(System.Windows.UIElement.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
                this.DescriptionText.AddHandler(System.Windows.UIElement.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
            }
        }

        /// <summary>
        /// Also reached from OnKeyPress with null sender and args, which is harmless because
        /// neither parameter is read.
        /// </summary>
        void OKButton_Click( object sender, RoutedEventArgs e )
        {
			this.LoaderAnimation.StartAnimation();

			// Any exception from getting the client, subscribing or building the XML lands in the
			// catch below, after the animation has already started.
			try
			{
				//Register the c_SaveProcessTemplateCompleted event handler method for when the call has finished
                Page.GetFrameworkInteropSoapClient().SaveProcessTemplateCompleted += new EventHandler<SaveProcessTemplateCompletedEventArgs>(c_SaveProcessTemplateCompleted);

                // A non-empty _processXml takes priority, so XML supplied through SetProcessXml
                // wins over the live process.
                string processXml;
                if((!string.IsNullOrEmpty(_processXml)) == true)
                    processXml = _processXml;
                else
				    processXml = MainApplication.MainApplicationControl.Process.GetXml(false);
			}
			catch (Exception ex)
			{
				//Something failed, 
				Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + ex.Message, false);

				//Call the event handler and pass in some of the parameters so the settings will get setup correctly
				c_SaveProcessTemplateCompleted(null, new SaveProcessTemplateCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
			}
        }


        /// <summary>
        /// Runs either as the soap completion event or directly from the catch in OKButton_Click
        /// with a synthesized error, in which case it only stops the animation, shows the message
        /// and returns.
        /// </summary>
        void c_SaveProcessTemplateCompleted(object sender, SaveProcessTemplateCompletedEventArgs e)
        {
            this.LoaderAnimation.StopAnimation();

			// Returning here skips Closed, so the page stays open after a failed call.
			if (e.Error != null)
			{
				//Something failed, 
				Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message, false);
				return;
			}

            // Closed is raised before the result is inspected, so it also fires when the server
            // answers with an error element or an empty result.
            if (this.Closed != null)
                this.Closed(this, EventArgs.Empty);
			
            // An empty or null result ends the handler with no ribbon change.
            if ((String.IsNullOrEmpty(e.Result) == false))
            {
                // XDocument.Parse throws on text that is not well-formed XML; nothing here catches
                // it.
                XDocument xmlDoc = XDocument.Parse(e.Result);

                //Check for possible error strings in the XML.
                if ((xmlDoc.Root.Name == "error") || (xmlDoc.Root.Name == "Error"))
                {
                    // An error root ends processing before any attribute is read, so error replies
                    // need no TemplateName or TemplateId.
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToSaveProcessTemplate + " - " + Page.GetErrorMessage(xmlDoc), false);
                    return;
                }

                IEnumerable<XAttribute> attribs = xmlDoc.Root.Attributes();

                bool updated = false;
                // Single throws when the attribute is missing, so a success reply must carry
                // TemplateName and TemplateId (and Description for new templates).
                string templateName = (from tmp in attribs where tmp.Name == "TemplateName" select tmp).Single().Value;
                // int.Parse throws on non-numeric text; for example TemplateId="7" gives 7, which
                // is matched against ribbon template ids below.
                int templateId = int.Parse((from tmp in attribs where tmp.Name == "TemplateId" select tmp).Single().Value);

                // Only the first template with a matching id is updated, because of the break.
                foreach (ProcessTemplate pt in MainApplication.MainApplicationControl.TopRibbon.ProcessTemplates)
                {
                    if ((pt.Id == templateId) == true)
                    {
                        //Just update this template
                        updated = true;
                        // UserState is passed as a string; the as cast yields null if it holds any
                        // other type.
                        pt.Update(xmlDoc.Root, e.UserState as string);
                        break;
                    }
                }

                if ((updated == false) == true)
                {
                    // The new template is stamped with the local client time, not a time from the
                    // reply.
                    ProcessTemplate pt = new ProcessTemplate(DateTime.Now, templateId, templateName, (from tmp in attribs where tmp.Name == "Description" select tmp).Single().Value, e.UserState as string);

                    MainApplication.MainApplicationControl.TopRibbon.AddProcessTemplate(pt);

                }
            }
        }

        void CancelButton_Click( object sender, RoutedEventArgs e )
		{
			if (this.Closed != null)
				this.Closed(this, EventArgs.Empty);
			
		}

        /// <summary>
        /// Only drops the wizard container reference; Closed subscribers and the soap handler stay
        /// attached.
        /// </summary>
        public void Dispose()
        {
            this._wizardContainer = null;
        }

        private void InfoButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainApplication.MainApplicationControl.OpenHelp(MainApplication.MainApplicationControl.GetHelpId(HelpIdScreens.SaveTemplate));
        }

        /// <summary>
        /// Passing null or an empty string makes OK use the current process XML again.
        /// </summary>
        internal void SetProcessXml(string processXml)
        {
            this._processXml = processXml;
        }

        #region IWizardControl Members

        private bool _isMinMaxButtonEnabled;
        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return _isMinMaxButtonEnabled;
            }
            set
            {
                _isMinMaxButtonEnabled = value;
            }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always true, so the host never sees this page as incomplete, whatever showMessages is.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// The page carries no activity settings, so nothing is applied.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
        }

        private WizardContainer _wizardContainer;
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        }

        public void OnActivated()
        {
            
        }

        public void OnDeactivated()
        {
            
        }

        public string PageTitle
        {
            get
            {
                return "ASD";
            }
        }

        public string PageHeading
        {
            get
            {
                return "HEAD";
            }
        }

        public double RequiredHeight
        {
            get
            {
                // Fixed size the page asks its host for: 504 wide by 372 high.
                return 372;
            }
        }

        public double RequiredWidth
        {
            get
            {
                return 504;
            }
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

        public bool BeforeNext()
        {
            return true;
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool TryFinish()
        {
            return true;
        }

        public Point Location
        {
            // The getter always returns a new Point at the origin, and the setter discards the
            // value.
            get { return new Point(); }
            set { }
        }

        public void OnClose()
        {
            
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return ""; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {
            
        }

        #endregion

        void AddButton_Click( object sender, RoutedEventArgs e )
        {

        }

        void EditButton_Click( object sender, RoutedEventArgs e )
        {

        }

        void RemoveButton_Click( object sender, RoutedEventArgs e )
        {

        }

        void RemoveAllButton_Click( object sender, RoutedEventArgs e )
        {

        }

        #region IWizardControl Members


        public void OnPageSizeMaximized( System.Windows.Size newSize )
        {

        }

        public void OnPageSizeRestored()
        {

        }

        #endregion

        #region IWizardControl Members

        public int HelpId
        {
            // This page exposes -1 as its help id; InfoButton_Click opens help for the
            // SaveTemplate screen on its own.
            get { return -1; }
        }

        #endregion

        void OnKeyPress( Key key )
        {
            // Enter behaves exactly like OK and Escape like Cancel; other keys are ignored.
            if (key == Key.Enter) { this.OKButton_Click(null, null); }
            else if (key == Key.Escape) { this.CancelButton_Click(null, null); }
        }

        void UserControl_KeyDown( object sender, KeyEventArgs e )
        {
           
        }

        private void TemplatesNameText_KeyDown( object sender, KeyEventArgs e )
        {

        }

        private void RadioButton_KeyDown( object sender, KeyEventArgs e )
        {
         

        }

        void AddButton_KeyDown( object sender, KeyEventArgs e )
        {


        }

        void EditButton_KeyDown( object sender, KeyEventArgs e )
        {

        }

        void RemoveButton_KeyDown( object sender, KeyEventArgs e )
        {

        }

        void RemoveAllButton_KeyDown( object sender, KeyEventArgs e )
        {

        }
        #region IWizardControl Members


        public bool WaitForAsynchronousIsComplete()
        {
            // Returning false reports no asynchronous completion check.
            // BeginAsynchronousIsComplete does nothing and never calls onFinishedMethod.
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            
        }

        public void NotifyHostWhenInitialized( WizardContainer.PageInitializationCompleted onInitializationCompleted )
        {
            // The callback runs synchronously during this call, because the page has nothing to
            // load before it is ready.
            onInitializationCompleted( this );
        }
        #endregion
    }
}
