/*
 * Drives a popup wizard that validates the designed process and then deploys it, exports it to a
 * downloadable file, or submits it for approval, moving between the States values through Next and
 * BackButton_Click. When the control loads it counts the activities whose wizard XML declares
 * validators and loads their assemblies; when that counter reaches zero it starts validation
 * automatically. Validation is a chain of Dispatcher.BeginInvoke steps: each records failures in
 * _validationSuccessful or _warningOccurred and then queues the next step. Steps that start
 * asynchronous plugin validators park them in dictionaries and continue only when the matching
 * CheckIfFinished method finds the dictionary empty, while _validationID lets completions from an
 * earlier run be ignored. After validation, calls through FrameworkInteropSoapClient for deploy,
 * export, approval, start rights and saving the process XML report back to completion handlers
 * that set the heading, text and buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Windows.Controls;
using System.Threading;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using Line = SourceCode.WebDesigner.Designer.ObjectModel.Line;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// This is the form that deploys or exports the process
    /// </summary>
    public partial class DeployWizardControl : UserControl, IDisposable, IDragDrop, IKeyboardReceiver
    {
        #region States

        /// <summary>
        /// The sates for the states of the wizard
        /// </summary>
        private enum States
        {
            /// <summary>
            /// Using welcome screen
            /// </summary>
            Welcome = 0,
            /// <summary>
            /// Validating
            /// </summary>
            Validate = 1,
            /// <summary>
            /// Setting users for each process start point
            /// </summary>
            Users = 2,
            /// <summary>
            /// Deploying
            /// </summary>
            Deploy = 3,
            /// <summary>
            /// Approving
            /// </summary>
            Approve = 4
        }

        #endregion

        #region Private member variables

        /// <summary>
        /// current state of the wizard
        /// </summary>
        private States _state = States.Welcome;
        /// <summary>
        /// what was the previous state
        /// </summary>
        private States _previousState = States.Welcome;
        /// <summary>
        /// is this form an export form
        /// (deployment if false)
        /// </summary>
        private bool _isExport = false;
        /// <summary>
        /// Does this process require approval before deployment
        /// </summary>
        private bool _requiresApproval = false;
        /// <summary>
        /// the number of validator assemblies that will have to load
        /// </summary>
        private int _loadedAssemblies;
        /// <summary>
        /// has any validator assemblies been loaded
        /// </summary>
        private bool _hasLoadedValidatorAssemblies;
        /// <summary>
        /// Has this object been disposed
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Dictionary that keeps track of 
        /// the process validators that are using
        /// asynchronous validation
        /// </summary>
        private Dictionary<PluginProcessValidatorBase, EnhancedValidatorMetaData> _asynchronousProcessValidators;
        /// <summary>
        /// Dictionary 
        /// the event validators that are using
        /// asynchronous validation
        /// </summary>
        private Dictionary<EventWizardValidatorBase, EnhancedValidatorMetaData> _asynchronousEventValidators;
        /// <summary>
        /// Dictionary 
        /// the activity validators that are using
        /// asynchronous validation
        /// </summary>
        private Dictionary<PluginActivityValidatorBase, EnhancedValidatorMetaData> _asynchronousActivityValidators;
        /// <summary>
        /// Is the validation waiting for the validator assemblies to finish loading
        /// </summary>
        private bool _waitingForValidatorAssemblies;
        /// <summary>
        /// Was the validation successfull
        /// </summary>
        private bool _validationSuccessful;
        /// <summary>
        /// If validation was successful was there warnings
        /// </summary>
        private bool _warningOccurred;
        /// <summary>
        /// Id of validation to check it is current
        /// </summary>
        private int _validationID = 0;
        /// <summary>
        /// Used to store the server event validation errors so that more than 1 can occur
        /// </summary>
        private string _serverValidationErrors;

        #endregion

        #region Events

        /// <summary>
        /// Raised when the wizard is closed
        /// </summary>
        public event EventHandler Closed;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public DeployWizardControl() : this(false) { }

        /// <summary>
        /// Constructor that passes in if the form is in export mode
        /// </summary>
        /// <param name="isExport">is form in export mode</param>
        public DeployWizardControl(bool isExport)
        {
            // Stored before anything else because the rest of this constructor reads the flag to
            // choose the caption, the third option line and the busy message. Deploy,
            // FinishDeploy, FinishDeployOrExport and InfoButton_Click read it for the whole life
            // of the wizard.
            _isExport = isExport;

            InitializeComponent();

            // Parses InputData as XML and takes the Property whose Name contains
            // ProcessApprovalEnabled. Its single Value is compared with "true" ignoring case, so
            // "True" or "TRUE" both turn approval on. Single throws if there is no matching
            // Property or more than one, and a Property without a Name element makes
            // Element("Name") return null. Because the test is Contains, a longer name that
            // includes this text also matches. Export mode never requires approval, whatever the
            // setting says.
            if (XDocument.Parse(MainApplication.MainApplicationControl.InputData.ToString()).Descendants("Property").Where(node => node.Element("Name").Value.Contains("ProcessApprovalEnabled")).Elements("Value").Single().Value.Equals("true", StringComparison.OrdinalIgnoreCase) && !isExport)
            {
                _requiresApproval = true;
                // Widens the third button column to 170 while NextButton becomes visible.
                // Elsewhere this same column is set to 105 when Next is hidden or disabled and to
                // 198 when the Close and exit button is shown, so the widths must stay consistent
                // with the buttons each state shows.
                ButtonGrid.ColumnDefinitions[2].Width = new GridLength(170);
                NextButton.Visibility = Visibility.Visible;
            }
            else
            {
                _requiresApproval = false;
            }

            ApproveDescriptionTxt.Text = Sourcecode.WebDesigner.Designer.Resources.DescriptionText;
            ApproveCommentsTxt.Text = Sourcecode.WebDesigner.Designer.Resources.CommentsText;

            ApproveHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ApproveHeading;
            ApproveProcessMessage.Text = Sourcecode.WebDesigner.Designer.Resources.ApproveProcessMessage;
            // The approval busy message and the validation report scroller stay hidden until
            // GotoApproval and DoValidation make them visible.
            ApproveProcessMessage.Visibility = Visibility.Collapsed;
            ErrorInfoScroller.Visibility = Visibility.Collapsed;
            Caption.Text = _isExport ? Sourcecode.WebDesigner.Designer.Resources.DeployWizardControl_Text3 : Sourcecode.WebDesigner.Designer.Resources.DeployWizardControl_Text1;
            AdvancedCheck.Content = Sourcecode.WebDesigner.Designer.Resources.DeployWizardControl_Text2;

            NextButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_Next;
            CloseAndExitButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_CloseAndExit;
            CloseButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_Close;
            LoaderAnimation.Visibility = Visibility.Collapsed;
            DeployProcessMessage.Visibility = Visibility.Collapsed;
            if (isExport)
            {
                Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployHeadingWelcome;
            }
            else
            {
                Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployHeadingWelcome;
            }

            // The welcome text is the main message, a blank line made by two carriage returns, and
            // then the two options, each on its own line and indented by a fixed run of spaces.
            // Only the second option differs between export and deploy mode.
            Information.Text = Sourcecode.WebDesigner.Designer.Resources.DeployMainScreenMessage + "\r\r" +
                               "                       " + Sourcecode.WebDesigner.Designer.Resources.DeployMainScreenMessageOption1 + "\r" +
                               "                       " + (_isExport ? Sourcecode.WebDesigner.Designer.Resources.DeployMainScreenMessageOption3 : Sourcecode.WebDesigner.Designer.Resources.DeployMainScreenMessageOption2);

            DeployProcessMessage.Text = _isExport ? Sourcecode.WebDesigner.Designer.Resources.DeployMessage_Busy2 : Sourcecode.WebDesigner.Designer.Resources.DeployMessage_Busy1;

            // Together with the next call this leaves DisableRect1 hidden, InfoGrid visible, the
            // bottom margins of both scrollers at 37 and of InnerGrid at 0, and AdvancedCheck
            // collapsed. These are the same layout values that the Welcome step of Next applies
            // again through DisableStuff.
            DisableStuff();
            EnableStuff(false);

            // Validator assemblies are loaded from the Loaded handler rather than here, so loading
            // begins only once the control is in the visual tree. Dispose removes this handler
            // again.
            this.Loaded += new RoutedEventHandler(DeployWizardControl_Loaded);


            // Only when the browser reports itself as Safari, the backspace handler is attached to
            // the text areas with handledEventsToo set to true. That flag makes the handler run
            // even after the text box has already marked KeyUp as handled.
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                Information.AddHandler(Grid.KeyUpEvent,
                    new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
                ApproveDescription.AddHandler(Grid.KeyUpEvent,
                    new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
                ApproveComments.AddHandler(Grid.KeyUpEvent,
                    new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
            }
        }

        /// <summary>
        /// Puts DisableRect1 over the content and hides AdvancedCheck. It changes only the bottom
        /// margins: 37 for both scrollers and 0 for InnerGrid, while the left, top and right
        /// margins are copied from their current values.
        /// </summary>
        private void DisableStuff()
        {
            DisableRect1.Visibility = Visibility.Visible;
            InfoScroller.Margin = new Thickness(InfoScroller.Margin.Left, InfoScroller.Margin.Top,
                                           InfoScroller.Margin.Right, 37);

            ErrorInfoScroller.Margin = new Thickness(ErrorInfoScroller.Margin.Left, ErrorInfoScroller.Margin.Top,
                                           ErrorInfoScroller.Margin.Right, 37);

            InnerGrid.Margin = new Thickness(InnerGrid.Margin.Left, InnerGrid.Margin.Top,
                                         InnerGrid.Margin.Right, 0);
            AdvancedCheck.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the DisableRect1 overlay and shows InfoGrid. The showCheck branch raises the
        /// bottom margins to 55 for the scrollers and 18 for InnerGrid, which is 18 pixels more
        /// than DisableStuff sets, to make room for AdvancedCheck under the list.
        /// </summary>
        private void EnableStuff(bool showCheck)
        {
            showCheck = false;

            DisableRect1.Visibility = Visibility.Collapsed;
            InfoGrid.Visibility = Visibility.Visible;
            if (showCheck)
            {
                InfoScroller.Margin = new Thickness(InfoScroller.Margin.Left, InfoScroller.Margin.Top,
                                               InfoScroller.Margin.Right, 55);
                ErrorInfoScroller.Margin = new Thickness(ErrorInfoScroller.Margin.Left, ErrorInfoScroller.Margin.Top,
                               ErrorInfoScroller.Margin.Right, 55);
                InnerGrid.Margin = new Thickness(InnerGrid.Margin.Left, InnerGrid.Margin.Top,
                                             InnerGrid.Margin.Right, 18);
                AdvancedCheck.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// handles the load of the deploy wizard control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DeployWizardControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The lock guards _loadedAssemblies, which assembly_AllAssembliesLoaded also changes.
            // Monitor locks are reentrant, so a list that reports completion on this same thread
            // during Load can still decrement the counter inside this block.
            lock (this)
            {
                this.NextButton.Focus();

                // The counter starts at 1 as a guard, so a list that finishes synchronously inside
                // the loop cannot bring it to zero before every list has been counted. For
                // example, with two validator activities the counter goes 1, 2, 3, drops to 2
                // after the loop, and the two completion events take it to 1 and then 0, so the
                // finish method runs exactly once. With no validator activities it goes from 1 to
                // 0 right after the loop.
                _loadedAssemblies = 1;

                foreach (Activity activity in MainApplication.MainApplicationControl.Process.Activities)
                {
                    // Only activities that carry wizard XML whose root has at least one direct
                    // child named Validator get their assemblies loaded. This is the same test
                    // DoServerEventValidation uses later to decide which activities get event
                    // validators. Malformed XML makes XDocument.Parse throw out of this Loaded
                    // handler.
                    if (!string.IsNullOrEmpty(activity.SilverlightWizardXml))
                    {
                        XDocument validatorXMLDoc = XDocument.Parse(activity.SilverlightWizardXml);
                        if (validatorXMLDoc.Root.Elements().Count(tmp => tmp.Name == "Validator") > 0)
                        {
                            _loadedAssemblies += 1;
                            EventWizardAssemblyList list = MainApplication.MainApplicationControl.LoadEventWizard(validatorXMLDoc.Root, validatorXMLDoc, null, activity, null);
                            // The completion handler is attached before Load is called, so a list
                            // that completes during Load still decrements the counter.
                            list.AllAssembliesLoaded += new EventHandler(assembly_AllAssembliesLoaded);
                            list.Load(validatorXMLDoc, null, activity);
                            list.SetWizardPopup(null);
                        }
                    }
                }

                // Removes the guard added at the start; if every list has already reported, or
                // there were none, the count is now zero.
                _loadedAssemblies -= 1;

                if (_loadedAssemblies == 0)
                {
                    FinishedLoadingValidatorAssemblies();
                }
            }
        }
        /// <summary>
        /// Called when the validator assemblies have finished loading
        /// </summary>
        private void FinishedLoadingValidatorAssemblies()
        {
            // The flag is set first, so any DoValidation call from here on runs the validators
            // instead of printing the loading message and waiting again.
            this._hasLoadedValidatorAssemblies = true;
            // If DoValidation ran before the assemblies were ready, it printed a loading line and
            // started the animation. That run is restarted here. Next is then always called: on
            // the first load _state is still Welcome, so this call moves to the Validate step and
            // starts validation without the user clicking anything.
            if (_waitingForValidatorAssemblies)
            {
                this.LoaderAnimation.StopAnimation();
                this._waitingForValidatorAssemblies = false;
                DoValidation();
            }
            Next();
        }

        /// <summary>
        /// Called when a validator assembly has loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void assembly_AllAssembliesLoaded(object sender, EventArgs e)
        {
            lock (this)
            {
                // Each EventWizardAssemblyList raises its completion once and counts for one unit.
                // Only the call that brings the counter to zero finishes the loading.
                _loadedAssemblies -= 1;

                if (_loadedAssemblies == 0)
                {
                    FinishedLoadingValidatorAssemblies();
                }
            }
        }

        /// <summary>
        /// called when the cancel button is clicked on
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Raising Closed is how the wizard tells its owner to close it. OnKeyDown routes
            // Escape here with a null sender and null arguments, which this handler never reads.
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Property used to determine if this object has been disposed or not
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Dispose this window and any objects it uses
        /// </summary>
        public void Dispose()
        {
            // A new delegate can unsubscribe the Loaded handler because delegate equality compares
            // the target and the method. Disposing the validation objects also detaches this
            // control from any asynchronous validators still running.
            this._isDisposed = true;
            this.Loaded -= new RoutedEventHandler(DeployWizardControl_Loaded);
            DisposeValidationObjects();
        }

        #endregion

        #region Button events

        /// <summary>
        /// Presents the next screen
        /// </summary>
        private void Next()
        {
            // The state is recorded before every transition. GotoValidate reads _previousState to
            // decide whether coming back should run validation again, which it does not when Back
            // was pressed from the Deploy state.
            _previousState = _state;
            switch (_state)
            {
                // The state is set to Validate before DoValidation and then overwritten, so the
                // final value depends only on _requiresApproval. The validation chain runs later
                // through the dispatcher, so by the time FinishValidation calls Next the state is
                // Approve (show the approval form) or Validate (go on to deploy). NextButton stays
                // disabled until FinishValidation enables it.
                case States.Welcome:
                    DisableStuff();
                    Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployHeadingValidate;
                    _state = States.Validate;
                    NextButton.IsEnabled = false;

                    DoValidation();
                    AdvancedCheck.IsEnabled = false;
                    if (_requiresApproval)
                    {
                        _state = States.Approve;
                    }
                    else
                    {
                        _state = States.Validate;
                    }

                    
                    break;

                // Fills the approval form with the process description and focuses the comments
                // box. The state is then set to Validate, so the user's next click on Next goes
                // through the Validate case, which calls GotoApproval.
                case States.Approve:

                    ApproveDescription.Text = MainApplication.MainApplicationControl.Process.Description;

                    ApproveStackPanel.Visibility = Visibility.Visible;
                    ApproveComments.Focus();
                    _state = States.Validate;
                    ApproveGrid.Visibility = Visibility.Visible;
                    ErrorInfoScroller.Visibility = Visibility.Collapsed;
                    InfoScroller.Visibility = Visibility.Collapsed;
                    InfoGrid.Visibility = Visibility.Collapsed;
                    break;

                // IsChecked.Value reads the nullable check state. When advanced mode is on, the
                // Users screen is shown and deploying waits for another Next. Otherwise the wizard
                // goes straight to deploying or to approval.
                case States.Validate:
                    if (AdvancedCheck.IsChecked.Value)
                    {
                        _state = States.Users;
                        this.NextButton.Focus();
                        InfoScroller.Visibility = Visibility.Collapsed;
                        ErrorInfoScroller.Visibility = Visibility.Collapsed;
                        InfoGrid.Visibility = Visibility.Collapsed;
                        UsersIcon.Visibility = Visibility.Visible;
                        OtherIcon.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // After a validation that passed with warnings, FinishValidation showed
                        // Next at width 170 for the user to confirm. It is hidden here and the
                        // column is narrowed back to 105 before going on.
                        if (_warningOccurred)
                        {
                            this.ButtonGrid.ColumnDefinitions[2].Width = new GridLength(105);
                            this.NextButton.Visibility = Visibility.Collapsed;
                        }
                        if (!_requiresApproval)
                        {
                            GotoDeploy();
                        }
                        else
                        {
                            GotoApproval();
                        }
                        
                    }
                    break;
                // Leaving the Users screen restores the info view and starts deploying; no further
                // validation is run.
                case States.Users:
                    InfoScroller.Visibility = Visibility.Visible;
                    ErrorInfoScroller.Visibility = Visibility.Collapsed;
                    InfoGrid.Visibility = Visibility.Visible;
                    GotoDeploy();
                    break;
                // Deploying is driven by the web service completions, so Next has nothing to do in
                // this state. GotoDeploy also disables the button.
                case States.Deploy:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when the next button has been clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Lets the button and the automatic steps share the same transition logic.
            Next();
       }
        /// <summary>
        /// Runs when Next is pressed on the approval form. It checks the description first and then
        /// switches the wizard to its busy view before sending the request.
        /// </summary>
        private void GotoApproval()
        {
            // ensure description does not contain invalid characters
            string descriptionInvalidCharacters = SourceCode.WebDesigner.Designer.ObjectModel.MVCBaseObject.GetInvalidChars(SourceCode.WebDesigner.Designer.ObjectModel.ValidationTypes.ProcessDescription, ApproveDescription.Text);

            // When the description contains disallowed characters, the message lists them together
            // with the allowed simple set and the method returns. The state stays Validate, so the
            // user can edit the text and press Next again.
            if (!String.IsNullOrEmpty(descriptionInvalidCharacters))
            {
                Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.ProcessDescription_InvalidChars, descriptionInvalidCharacters, SourceCode.WebDesigner.Designer.ObjectModel.MVCBaseObject.SimpleInvalidCharacters), false);
                return;
            }

            UsersIcon.Visibility = Visibility.Collapsed;
            OtherIcon.Visibility = Visibility.Visible;
            ApproveGrid.Visibility = Visibility.Visible;
            ApproveStackPanel.Visibility = Visibility.Collapsed;
            // Setting the state to Deploy means Back pressed during approval takes the Deploy
            // branch of BackButton_Click. Both Next and Close stay disabled until the completion
            // handler runs.
            _state = States.Deploy;

            this.LoaderAnimation.StartAnimation();
            ApproveProcessMessage.Visibility = Visibility.Visible;
            ButtonGrid.ColumnDefinitions[2].Width = new GridLength(105);
            NextButton.Visibility = Visibility.Visible;
            NextButton.IsEnabled = false;
            CloseButton.IsEnabled = false;

            Approve();
        }

        private void Approve()
        {
            // Both texts are read on the UI thread before the request is built. The edited
            // description is written into the process first, so the XML from GetXml carries it to
            // the server.
            string description = ApproveDescription.Text;
            string comments = ApproveComments.Text;

            try
            {
                MainApplication.MainApplicationControl.Process.Description = description;
                string url = Page.GetWebServiceEndpoingAddress().Uri.ToString();
                FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                client.StartApprovalProcessCompleted += c_ApproveProcessCompleted;
                // A positive process ID is sent as it is; zero or any negative value is sent as
                // -1. Deploy and export use the same rule. The service endpoint URL is passed as
                // the last argument.
                if (MainApplication.MainApplicationControl.Process.ID > 0)
                {
                    client.StartApprovalProcessAsync((int)MainApplication.MainApplicationControl.Process.ID, MainApplication.MainApplicationControl.InputData,
                        MainApplication.MainApplicationControl.Process.GetXml(), MainApplication.MainApplicationControl.QueryString, comments, url);
                }
                else
                {
                    client.StartApprovalProcessAsync(-1, MainApplication.MainApplicationControl.InputData,
                        MainApplication.MainApplicationControl.Process.GetXml(), MainApplication.MainApplicationControl.QueryString, comments, url);
                }

            }
            catch (Exception ex)
            {
                // On a synchronous failure the error is shown, and a completion argument is built
                // with the exception as Error. Passing it to c_ApproveProcessCompleted takes the
                // same failure path an asynchronous error would, then Close is enabled and
                // focused.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                this.c_ApproveProcessCompleted(null,
                    new StartApprovalProcessCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
                CloseButton.IsEnabled = true;
                CloseButton.Focus();
            }

        }

        /// <summary>
        /// Called when the start approval process method has completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void c_ApproveProcessCompleted(object sender, StartApprovalProcessCompletedEventArgs e)
        {
            // Any transport or service error restores the information view with the failure text
            // and the full exception. The state goes back to Validate, so BackButton_Click then
            // takes its Validate branch.
            if (e.Error != null)
            {
                this.LoaderAnimation.StopAnimation();
                Heading.Text = Sourcecode.WebDesigner.Designer.Resources.ApproveHeading;
                Information.Text = Sourcecode.WebDesigner.Designer.Resources.ApproveProcessFailureMessage + Environment.NewLine + e.Error.ToString();

                _state = States.Validate;
                ApproveProcessMessage.Visibility = Visibility.Collapsed;
                ApproveGrid.Visibility = Visibility.Collapsed;
                InfoScroller.Visibility = Visibility.Visible;
                InfoGrid.Visibility = Visibility.Visible;
                CloseButton.IsEnabled = true;
                CloseButton.Focus();
                return;
            }
            // Only an error-free completion reaches the result string, which FinishApproval
            // interprets.
            FinishApproval(e.Result);
        }

        /// <summary>
        /// Called to finish up the approval when the result has come from the web service
        /// </summary>
        /// <param name="result"></param>
        private void FinishApproval(string result)
        {
            // Stops the busy animation before reading the result. The service returns a process ID
            // on success and error XML on failure.
            this.LoaderAnimation.StopAnimation();
            int processId = 0;

            bool isInt = int.TryParse(result, out processId);

            // Success means the result is empty or parses as an integer; failure only means
            // non-empty and not an integer. For example "42" succeeds and sets the process ID to
            // 42. An empty string also succeeds, but TryParse leaves processId at 0, so the ID
            // becomes 0. "<Error>…</Error>" fails.
            if (!(!String.IsNullOrEmpty(result) && !isInt))
            {
                // success

                ApproveProcessMessage.Visibility = Visibility.Collapsed;
                ApproveGrid.Visibility = Visibility.Collapsed;
                InfoScroller.Visibility = Visibility.Visible;
                InfoGrid.Visibility = Visibility.Visible;
                // The process is marked not dirty and its ID updated before AddRecentProcess runs,
                // so the recent-process entry is built from the new ID through GetHeaderXml.
                MainApplication.MainApplicationControl.Process.IsDirty = false;

                Heading.Text = Sourcecode.WebDesigner.Designer.Resources.ApproveHeading;
                Information.Text = Sourcecode.WebDesigner.Designer.Resources.ApproveProcessSuccessMessage;
                
                CloseButton.IsEnabled = true;

                ShowCloseAndExitButton();

                MainApplication.MainApplicationControl.Process.ID = processId;
                MainApplication.MainApplicationControl.AddRecentProcess(MainApplication.MainApplicationControl.Process.FullName, MainApplication.MainApplicationControl.Process.GetHeaderXml());
                MainApplication.MainApplicationControl.LocjaldaVex();
            }
            else
            {
                // The text "Unknown error" is kept when ParseErrorXml returns null; otherwise the
                // message comes from GetErrorMessage.
                string exceptionString = "Unknown error";
                XDocument errorXml = Page.ParseErrorXml(result);

                if (errorXml != null)
                {
                    exceptionString = Page.GetErrorMessage(errorXml);
                }


                Heading.Text = Sourcecode.WebDesigner.Designer.Resources.ApproveHeading;
                Information.Text = Sourcecode.WebDesigner.Designer.Resources.ApproveProcessFailureMessage + Environment.NewLine + exceptionString;
                // As with a transport error, the state returns to Validate and Close becomes the
                // only enabled way out.
                _state = States.Validate;

                ApproveProcessMessage.Visibility = Visibility.Collapsed;
                ApproveGrid.Visibility = Visibility.Collapsed;
                InfoScroller.Visibility = Visibility.Visible;
                InfoGrid.Visibility = Visibility.Visible;
                CloseButton.IsEnabled = true;
                CloseButton.Focus();
            }
        }

        /// <summary>
        /// Switches the wizard to its busy view, titled for saving when exporting and for deploying
        /// otherwise. It then starts the service call through Deploy, whose completion handlers
        /// finish the screen.
        /// </summary>
        private void GotoDeploy()
        {
            bool showAdvancedDeployScreen = AdvancedCheck.IsChecked.Value;
            UsersIcon.Visibility = Visibility.Collapsed;
            OtherIcon.Visibility = Visibility.Visible;
            // The Deploy state makes Next do nothing and makes Back return either to the Users
            // screen or to the validation report.
            _state = States.Deploy;
            if (_isExport)
            {
                Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployWizardSaving;
            }
            else
            {
                Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployHeadingDeploy;
            }

            this.LoaderAnimation.StartAnimation();
            this.DeployProcessMessage.Visibility = Visibility.Visible;
            ErrorInfoScroller.Visibility = Visibility.Collapsed;
            // Information is cleared so the earlier welcome or validation text does not show under
            // the busy message. FinishDeploy later writes the result there.
            Information.Text = "";
            Deploy();
            NextButton.IsEnabled = false;
            CloseButton.IsEnabled = false;
        }

        #endregion

        #region Deployment handling

        /// <summary>
        /// Called to perform the deploy or exit
        /// </summary>
        private void Deploy()
        {
            // Export and deploy send the same four values (ID or -1, InputData, process XML and
            // QueryString) but go to different service operations with different completion
            // handlers.
            if (_isExport)
            {
                try
                {
                    FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                    client.ExportProcessCompleted += c_ExportProcessCompleted;

                    if (MainApplication.MainApplicationControl.Process.ID > 0)
                    {
                        client.ExportProcessAsync((int)MainApplication.MainApplicationControl.Process.ID, MainApplication.MainApplicationControl.InputData,
                            MainApplication.MainApplicationControl.Process.GetXml(), MainApplication.MainApplicationControl.QueryString);
                    }
                    else
                    {
                        client.ExportProcessAsync(-1, MainApplication.MainApplicationControl.InputData,
                            MainApplication.MainApplicationControl.Process.GetXml(), MainApplication.MainApplicationControl.QueryString);
                    }
                }
                catch (Exception ex)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                    // The synthetic arguments carry the exception as Error, so
                    // c_ExportProcessCompleted takes its error branch, shows the message and
                    // enables Close; the error-XML string in the result is not read on that path.
                    c_ExportProcessCompleted(null, new ExportProcessCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
                    CloseButton.IsEnabled = true;
                }
            }
            else
            {
                // DeployLockActivities runs before the client is created, so it has run even when
                // the service call below throws.
                MainApplication.MainApplicationControl.DeployLockActivities();
                try
                {
                    FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                    client.DeployProcessCompleted += c_DeployProcessCompleted;

                    if (MainApplication.MainApplicationControl.Process.ID > 0)
                    {
                        client.DeployProcessAsync((int)MainApplication.MainApplicationControl.Process.ID, MainApplication.MainApplicationControl.InputData,
                            MainApplication.MainApplicationControl.Process.GetXml(), MainApplication.MainApplicationControl.QueryString);
                    }
                    else
                    {
                        client.DeployProcessAsync(-1, MainApplication.MainApplicationControl.InputData,
                            MainApplication.MainApplicationControl.Process.GetXml(), MainApplication.MainApplicationControl.QueryString);
                    }
                }
                catch (Exception ex)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                    // Unlike the export path, the synthetic result is the bare exception message.
                    // Because Error is set, c_DeployProcessCompleted shows its full failure screen
                    // without reading the result.
                    c_DeployProcessCompleted(null, new DeployProcessCompletedEventArgs(new object[] { ex.Message }, ex, false, null));
                    CloseButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Called when the export process method has completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void c_ExportProcessCompleted(object sender, ExportProcessCompletedEventArgs e)
        {
            // A transport error only shows a message box and enables Close. A normal result goes
            // to FinishDeployOrExport, which also handles error XML returned inside the result.
            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
                CloseButton.IsEnabled = true;
                return;
            }
            else
            {
                FinishDeployOrExport(e.Result);
            }


        }

        /// <summary>
        /// Called to finish up the deploy or exit when the result has come from the web service
        /// </summary>
        /// <param name="isOk"></param>
        /// <param name="error"></param>
        private void FinishDeploy(bool isOk, string error)
        {
            // Stops the busy view and shows the final screen. On failure only Close is enabled; on
            // success the Close and exit button may also appear.
            LoaderAnimation.StopAnimation();
            DeployProcessMessage.Visibility = Visibility.Collapsed;

            if (!isOk)
            {
                if (_isExport)
                {
                    Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeploySaveFileFailed;
                }
                else
                {
                    Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployFailed;
                }
                // Only export failures get the fixed English lead-in line; deploy failures show
                // the error text alone under the DeployFailed heading.
                Information.Text = (_isExport ? "An error has occurred while exporting the process:\r" : "") + error;
                CloseButton.IsEnabled = true;
                CloseButton.Focus();
            }
            else
            {
                MainApplication.MainApplicationControl.Process.IsDirty = false;
                if (_isExport)
                {
                    Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeploySaveFileCompleted;
                    Information.Text = Sourcecode.WebDesigner.Designer.Resources.DeployMessageFinished2;
                }
                else
                {
                    Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployCompleted;
                    Information.Text = Sourcecode.WebDesigner.Designer.Resources.DeployMessageFinished;
                }

                ShowCloseAndExitButton();
                CloseButton.IsEnabled = true;

                // After a successful deploy or export, if the hosting page defines a global
                // DeployedSuccessfully function, it is invoked with the process ID and category ID
                // as strings. When the page has no such property, nothing is called.
                if (HtmlPage.Window.GetProperty("DeployedSuccessfully") != null)
                {
                    HtmlPage.Window.Invoke("DeployedSuccessfully", MainApplication.MainApplicationControl.Process.ID.ToString(), MainApplication.MainApplicationControl.Process.CategoryId.ToString());
                } 
            }
        }

        /// <summary>
        /// Shows the close and exit button if appropriate
        /// </summary>
        private void ShowCloseAndExitButton()
        {
            // The button is shown only when the input data yields a non-empty close URL, which
            // CloseAndExitButton_Click passes to ReturnToSource. The column is widened to 198 so
            // that button and Close both fit.
            if (!string.IsNullOrEmpty(MainApplication.MainApplicationControl.LoadCloseURLFromInputData()))
            {
                ButtonGrid.ColumnDefinitions[2].Width = new GridLength(198);
                CloseAndExitButton.Visibility = Visibility.Visible;
                CloseAndExitButton.IsEnabled = true;
                CloseAndExitButton.Focus();
            }
        }

        /// <summary>
        /// Called when the save start rights method has completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void c_SaveStartRightsCompleted(object sender, SaveStartRightsCompletedEventArgs e)
        {
            // Completion of saving the changed and deleted start rights. A transport error only
            // shows a message and enables Close.
            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
                CloseButton.IsEnabled = true;
                return;
            }
            string results = e.Result;

            // For this operation any non-empty result is a failure. The result is parsed as XML: a
            // root named error or Error is turned into a message by GetErrorMessage, while any
            // other XML, or text that does not parse, is shown as it is because the parse
            // exception is swallowed.
            if (!string.IsNullOrEmpty(results))
            {
                string message = results;
                try
                {
                    XDocument error = XDocument.Parse(results);
                    if (error.Root.Name == "error" || error.Root.Name == "Error")
                    {
                        message = Page.GetErrorMessage(error);
                    }
                }
                catch
                {
                }
                FinishDeploy(false, message);
                return;
            }
            else
            {
                string message = string.Empty;
                SourceCode.WebDesigner.Designer.ObjectModel.Process process = MainApplication.MainApplicationControl.Process;
                // The deployment start-rights XML is parsed before the collection is cleared, so a
                // parse failure leaves the existing rights in place. Each child element of the
                // root then becomes one ProcessStartRight.
                XDocument startRightDoc = XDocument.Parse(MainApplication.MainApplicationControl.Process.GetStartRightsForDeploymentXml());
                process.StartRights.Clear();
                foreach (XElement element in startRightDoc.Root.Elements())
                {
                    process.StartRights.Add(new ProcessStartRight(element));
                }
                // Marks the rights as saved and the process as no longer imported, matching the
                // state FinishDeployOrExport sets on its path that has no rights.
                process.StartRightsSaved = true;
                process.IsImported = false;

                try
                {
                    FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                    client.SaveProcessXMLCompleted += c_SaveProcessXMLCompleted;
                    string processXml = MainApplication.MainApplicationControl.Process.GetXml();
                    // Before the process XML is saved with the status "Deployed", every
                    // conditional start rule is reset so that OverrideRequiresSync is false.
                    processXml = this.UpdateOverrideSync(processXml);
                    LoaderAnimation.StartAnimation();
                    client.SaveProcessXMLAsync((int)MainApplication.MainApplicationControl.Process.ID, MainApplication.MainApplicationControl.Process.FullName, 
                        MainApplication.MainApplicationControl.InputData, processXml, MainApplication.MainApplicationControl.QueryString, "Deployed");
                }
                catch (Exception ex)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                    // A synchronous failure goes through the same completion handler, which shows
                    // the error and stops the animation.
                    c_SaveProcessXMLCompleted(null, new SaveProcessXMLCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
                }

                // This runs as soon as the save request is sent, not when it completes. The
                // success screen therefore appears first, and any save error later shows only as a
                // message box from c_SaveProcessXMLCompleted.
                FinishDeploy(true, "");
            }
        }

        /// <summary>
        /// Called when the save process xml method has completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void c_SaveProcessXMLCompleted(object sender, SaveProcessXMLCompletedEventArgs e)
        {
            // The animation is stopped first whatever the outcome, because FinishDeploy may
            // already have shown the completed screen.
            LoaderAnimation.StopAnimation();
            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
                return;
            }
            else
            {
                int intResult = 0;
                // An integer result means the save worked and nothing is shown. A non-empty
                // non-integer is read as error XML through ParseErrorXml, with a generic text when
                // it is not error XML, and an empty result also gets the generic text. For example
                // "17" shows nothing, while "" shows the unspecified error message.
                if (!int.TryParse(e.Result, out intResult))
                {
                    if (!String.IsNullOrEmpty(e.Result))
                    {
                        XDocument errorDoc = Page.ParseErrorXml(e.Result);
                        if (errorDoc != null)
                        {
                            Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToSaveProcess + " - " + Page.GetErrorMessage(errorDoc), false);
                        }
                        else
                        {
                            Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToSaveProcess + " - " + "An unspecified error has occurred.", false);
                        }
                    }
                    else
                    {
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToSaveProcess + " - " + "An unspecified error has occurred.", false);
                    }
                }
            }


        }

        /// <summary>
        /// Walks WebWorkflowView, then Settings, then SharePoint15Settings, then
        /// ConditionalStartRules, and sets OverrideRequiresSync to "false" on every
        /// ConditionalStartRule child. If any level is absent the XML comes back unchanged, only
        /// reserialized. Every rule must carry the attribute, because Attribute returns null for a
        /// missing one and reading Value then throws.
        /// </summary>
        internal string UpdateOverrideSync(string processXml)
        {
            XElement processElement = XElement.Parse(processXml);
            XElement webWorkflowView = processElement.Element("WebWorkflowView");
            if (webWorkflowView != null)
            {
                XElement settings = webWorkflowView.Element("Settings");
                if (settings != null)
                {
                    XElement sp15Settings = settings.Element("SharePoint15Settings");
                    if (sp15Settings != null && sp15Settings.Element("ConditionalStartRules") != null)
                    {
                        IEnumerable<XElement> rules = sp15Settings.Element("ConditionalStartRules").Elements("ConditionalStartRule");
                        foreach (XElement rule in rules)
                        {
                            rule.Attribute("OverrideRequiresSync").Value = "false";
                        }
                    }
                }
            }
            
            // XElement.ToString writes the element indented and without an XML declaration, so the
            // saved text can differ in whitespace from what GetXml returned.
            return processElement.ToString();
        }

        /// <summary>
        /// Called to finish up the deploy or exit when the result has come from the web service
        /// </summary>
        /// <param name="result"></param>
        private void FinishDeployOrExport(string result)
        {
            // Reads the deploy or export result. An empty string succeeds. An integer is the new
            // process ID and is stored along with a recent-process entry. Error XML becomes the
            // failure text. Other XML fails with an empty message. Text that is not XML is treated
            // as a file name when exporting and as the error text when deploying.
            bool proceed = true;
            string deployProcessError = "";

            if (!string.IsNullOrEmpty(result))
            {
                int processId = 0;
                if (int.TryParse(result, out processId))
                {
                    // success
                    MainApplication.MainApplicationControl.Process.ID = processId;
                    MainApplication.MainApplicationControl.AddRecentProcess(MainApplication.MainApplicationControl.Process.FullName, MainApplication.MainApplicationControl.Process.GetHeaderXml());
                }
                else
                {
                    proceed = false;
                    try
                    {
                        XDocument errorDoc = XDocument.Parse(result);
                        // Only a root named error or Error supplies a message. Well-formed XML
                        // with another root leaves proceed false and deployProcessError empty, so
                        // the failure screen shows no detail.
                        if (errorDoc.Root.Name == "error" || errorDoc.Root.Name == "Error")
                        {
                            deployProcessError = Page.GetErrorMessage(errorDoc);
                        }
                    }
                    catch
                    {
                        // not an error document, for an export the result is the file to download
                        if (_isExport){
                                // For an export, text that is not XML is taken as the file to
                                // fetch. The page element DownloadFrame is pointed at
                                // DownloadPage.aspx with that text as the file parameter, and the
                                // export then counts as successful.
                                HtmlPage.Document.GetElementById("DownloadFrame").SetAttribute("src", "DownloadPage.aspx?file="+result);
                            proceed = true;
                        }
                        else
                        {
                            deployProcessError = result;
                        }
                    }
                }
            }

            if (proceed)
            {
                // Only a real deploy with start rights defined and the advanced deploy screen
                // enabled sends start rights. Only the changed and deleted ones are sent, and
                // c_SaveStartRightsCompleted finishes the screen. Every other success path clears
                // IsImported and shows success at once.
                if (!_isExport && MainApplication.MainApplicationControl.Process.StartRights.Count > 0 && MainApplication.MainApplicationControl.ShowAdvancedDeployscreen)
                {
                    this.DeployProcessMessage.Text = Sourcecode.WebDesigner.Designer.Resources.DeployMessage_Busy3;

                    try
                    {
                        FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                        client.SaveStartRightsCompleted += c_SaveStartRightsCompleted;
                        client.SaveStartRightsAsync(MainApplication.MainApplicationControl.Process.FullName, MainApplication.MainApplicationControl.InputData,
                            MainApplication.MainApplicationControl.Process.GetChangedAndDeletedStartRightsForDeploymentXml(), MainApplication.MainApplicationControl.QueryString);

                    }
                    catch (Exception ex)
                    {
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                        // A synchronous failure is sent through the start-rights completion
                        // handler with the exception as Error, which shows the message and enables
                        // Close.
                        c_SaveStartRightsCompleted(null, new SaveStartRightsCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
                        CloseButton.IsEnabled = true;
                    }
                }
                else
                {
                    MainApplication.MainApplicationControl.Process.IsImported = false;
                    FinishDeploy(true, "");

                }
            }
            else
            {
                FinishDeploy(false, deployProcessError);
            }
        }

        /// <summary>
        /// Called when the deploy process method has completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void c_DeployProcessCompleted(object sender, DeployProcessCompletedEventArgs e)
        {
            // A transport error rebuilds the whole failure screen: the heading becomes the deploy
            // error title, Information shows the endpoint address and message, and the other icon
            // replaces the users icon.
            if (e.Error != null)
            {
                this.EnableStuff(false);
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
                CloseButton.IsEnabled = true;
                this.LoaderAnimation.StopAnimation();
                this.DeployProcessMessage.Visibility = Visibility.Collapsed;

                this.Information.Visibility = Visibility.Visible;

                this.Information.Text = Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message;
                this.Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployMessage_Error;

                this.Heading.Visibility = Visibility.Visible;
                UsersIcon.Visibility = Visibility.Collapsed;
                OtherIcon.Visibility = Visibility.Visible;
                return;
            }

            // The result is unwrapped by ErrorMessage before FinishDeployOrExport reads it.
            FinishDeployOrExport(ErrorMessage(e.Result));
        }

        /// <summary>
        /// A result starting with "&lt;Error&gt;" is parsed, its text content is parsed again as
        /// XML, and the inner element's text is returned. For example
        /// "&lt;Error&gt;&amp;lt;Msg&amp;gt;Failed&amp;lt;/Msg&amp;gt;&lt;/Error&gt;" first yields
        /// "&lt;Msg&gt;Failed&lt;/Msg&gt;" and then "Failed". If either parse raises XmlException
        /// the original string is returned unchanged, and FinishDeployOrExport then reads it as
        /// error XML or plain text.
        /// </summary>
        private string ErrorMessage(string value)
        {
            try
            {
                if (value.StartsWith("<Error>"))
                {
                    return (XElement.Parse(XElement.Parse(value).Value).Value);
                }
                else
                {
                    return (value);
                }

            }
            catch (System.Xml.XmlException)
            {
                return (value);
            }

        }

        #endregion

        #region Validation related methods

        private void AddValidationLine(string text)
        {
            // Shorthand for an info line at indent 0, which CreateReportGrid lays out as a single
            // full-width column with no bullet.
            AddValidationLine(text, 0, false);
        }

        private void AddValidationLine(string text, int indent)
        {
            AddValidationLine(text, indent, false);
        }

        /// <summary>
        /// Adds the strings one after another at the same indent and colour; each is queued on the
        /// dispatcher, so they appear in array order.
        /// </summary>
        private void AddValidationLine(string[] text, int indent, bool isError)
        {
            foreach (string sText in text)
            {
                AddValidationLine(sText, indent, isError);
            }
        }

        private void AddValidationLine(string[] text, int indent, ValidationLineMessageType messageType)
        {
            foreach (string sText in text)
            {
                AddValidationLine(sText, indent, messageType);
            }

        }

        /// <summary>
        /// Error lines use the error colour and all others the normal text colour. At indent 2 or
        /// deeper an empty string is replaced by the DeployValidation_EmptyText placeholder, so a
        /// bullet for an unnamed activity still shows something. At indent 0 or 1 an empty string
        /// stays empty and acts as the spacer line the validation steps add.
        /// </summary>
        private TextBlock CreateReportTextblock(string text, bool isError, int indent)
        {
            Color color;
            if (isError)
            {
                color = Color.FromArgb(255, 200, 0, 0);
            }
            else
            {
                color = Color.FromArgb(255, 55, 67, 74);
            }
            return new TextBlock()
            {
                FontFamily = new FontFamily("Verdana"),
                FontSize = 11,
                Foreground = new SolidColorBrush(color),
                Text = (!String.IsNullOrEmpty(text) || indent <= 1) ? text : Sourcecode.WebDesigner.Designer.Resources.DeployValidation_EmptyText,
                TextWrapping = TextWrapping.Wrap
            };
        }

        /// <summary>
        /// Same as the overload above but with three kinds: info keeps the default colour, warning
        /// gets its own colour and error uses the error colour. Only the recursion check uses it,
        /// for its warnings and step list.
        /// </summary>
        private TextBlock CreateReportTextblock(string text, ValidationLineMessageType messageType, int indent)
        {
            Color color;
            //== info message...
            color = Color.FromArgb(255, 55, 67, 74);

            if (messageType == ValidationLineMessageType.error)
            {
                color = Color.FromArgb(255, 200, 0, 0);
            }
            else if (messageType == ValidationLineMessageType.warning)
            {
                color = Color.FromArgb(255, 255, 100, 0);
            }

            return new TextBlock()
            {
                FontFamily = new FontFamily("Verdana"),
                FontSize = 11,
                Foreground = new SolidColorBrush(color),
                Text = (!String.IsNullOrEmpty(text) || indent <= 1) ? text : Sourcecode.WebDesigner.Designer.Resources.DeployValidation_EmptyText,
                TextWrapping = TextWrapping.Wrap
            };
        }

        /// <summary>
        /// Each indent level adds a 30-pixel column. Deeper than 1 also adds a 7-pixel column
        /// holding a 3×3 dot, and a star column for the text always comes last. For indent 2 the
        /// columns are 30, 30, 7 and star, the dot is in column 2 and the text in column 3. Indent
        /// 1 gives 30 and star with no dot, and indent 0 gives one star column.
        /// </summary>
        private Grid CreateReportGrid(int indent)
        {
            Grid g = new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            //add row indent columns
            for (int i = 0; i < indent; i++)
            {
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30) });
            }

            if (indent > 1)
            {
                //add a single row column
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(7, GridUnitType.Pixel) });

                Ellipse dot = new Ellipse() { Width = 3, Height = 3 };
                dot.Fill = new SolidColorBrush(Colors.Black);
                dot.VerticalAlignment = VerticalAlignment.Top;
                dot.Margin = new Thickness(0, 5, 0, 0);

                Grid.SetColumn(dot, indent);

                g.Children.Add(dot);
            }


            //add text column
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            return g;
        }

        /// <summary>
        /// Called to add a validation line on the screen
        /// </summary>
        /// <param name="text"></param>
        /// <param name="indent"></param>
        private void AddValidationLine(string text, int indent, bool isError)
        {
            // The row is built on the UI thread through the dispatcher, so this can be called from
            // any thread. Calls from inside a validation step are queued before that step queues
            // the next step, so report rows keep the order of the checks.
            Dispatcher.BeginInvoke(() =>
            {
                TextBlock tb = CreateReportTextblock(text, isError, indent);

                Grid g = CreateReportGrid(indent);

                // The text always goes into the last column, the star column, after any indent and
                // bullet columns.
                Grid.SetColumn(tb, g.ColumnDefinitions.Count - 1);

                g.Children.Add(tb);

                ValidationList.Children.Add(g);

                // Forces a layout pass so the new row is measured at once and the scroll area
                // grows as lines arrive.
                UpdateLayout();
            });
        }

        private void AddValidationLine(string text, int indent, ValidationLineMessageType messageType)
        {
            Dispatcher.BeginInvoke(() =>
            {
                TextBlock tb = CreateReportTextblock(text, messageType, indent);

                Grid g = CreateReportGrid(indent);

                Grid.SetColumn(tb, g.ColumnDefinitions.Count - 1);

                g.Children.Add(tb);

                ValidationList.Children.Add(g);
                UpdateLayout();
            });
        }

        /// <summary>
        /// Clears the validation list
        /// </summary>
        private void ClearValidationList()
        {
            // Called only from DoValidation, so each run starts with an empty report.
            this.ValidationList.Children.Clear();
        }

        private void DoValidation()
        {
            // Each run gets a new ID before anything starts. Asynchronous validators from an
            // earlier run keep their old ID, and their completion handlers ignore them.
            _validationID += 1;
            ClearValidationList();
            LoaderAnimation.StartAnimation();
            // Before the validator assemblies have loaded, only a loading line is printed and the
            // wizard waits. FinishedLoadingValidatorAssemblies sees _waitingForValidatorAssemblies
            // and calls this method again.
            if (!_hasLoadedValidatorAssemblies)
            {
                NextButton.IsEnabled = false;
                CloseAndExitButton.IsEnabled = false;
                AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_LoadingValidationAssemblies);
                _waitingForValidatorAssemblies = true;
            }
            else
            {
                // Both flags are reset here and only ever turned to failure or warning by the
                // steps. FinishValidation reads them once the whole chain has run.
                _validationSuccessful = true;
                _warningOccurred = false;
                // disposes the asynchronous validators of a previous validation
                DisposeValidationObjects();
                ErrorInfoScroller.Visibility = Visibility.Visible;
                //i am a sloppy, but the backgroundworker does not allow it to update the visual elements
                UpdateLayout();
                // The background thread only queues the first step through the dispatcher; every
                // check then runs on the UI thread. IsBackground keeps this thread from holding
                // the application open.
                Thread worker = new Thread(new ThreadStart(StartValidation));
                worker.IsBackground = true;
                worker.Start();
            }
        }
        /// <summary>
        /// For each of the three dictionaries, every pending validator is unsubscribed, the
        /// validator and its metadata are disposed, and the dictionary is cleared and set to null.
        /// The steps therefore create their dictionaries again before use, and late events from
        /// these validators no longer reach this control.
        /// </summary>
        private void DisposeValidationObjects()
        {
            if (_asynchronousProcessValidators != null)
            {
                foreach (KeyValuePair<PluginProcessValidatorBase, EnhancedValidatorMetaData> validator in _asynchronousProcessValidators)
                {
                    validator.Key.AsynchronousValidationCompleted -= new EventHandler(enhancedProcessValidator_AsynchronousValidationCompleted);
                    validator.Key.Dispose();
                    validator.Value.Dispose();
                }
                _asynchronousProcessValidators.Clear();
                _asynchronousProcessValidators = null;
            }
            if (_asynchronousEventValidators != null)
            {
                foreach (KeyValuePair<EventWizardValidatorBase, EnhancedValidatorMetaData> validator in _asynchronousEventValidators)
                {
                    validator.Key.AsynchronousValidationCompleted -= new EventHandler(enhancedEventValidator_AsynchronousValidationCompleted);
                    validator.Key.Dispose();
                    validator.Value.Dispose();
                }
                _asynchronousEventValidators.Clear();
                _asynchronousEventValidators = null;
            }
            if (_asynchronousActivityValidators != null)
            {
                foreach (KeyValuePair<PluginActivityValidatorBase, EnhancedValidatorMetaData> validator in _asynchronousActivityValidators)
                {
                    validator.Key.AsynchronousValidationCompleted -= new EventHandler(enhancedActivityValidator_AsynchronousValidationCompleted);
                    validator.Key.Dispose();
                    validator.Value.Dispose();
                }
                _asynchronousActivityValidators.Clear();
                _asynchronousActivityValidators = null;
            }
        }
        private void StartValidation()
        {
            // Entry point of the worker thread started by DoValidation.
            DoProcessPropertiesValidation();
        }

        /// <summary>
        /// Performs section 1 validation. Basic Validation check
        /// </summary>
        private void DoProcessPropertiesValidation()
        {
            // First section: a trimmed empty or invalid process name fails the build, as does an
            // imported process whose rights have not been validated. Each failure adds a line at
            // indent 1, and the chain then moves to the process settings plugins.
            Dispatcher.BeginInvoke(() =>
            {
                AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_Building);
                AddValidationLine(string.Empty);
                AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckProcessProperties);
                if (string.IsNullOrEmpty(MainApplication.MainApplicationControl.Process.Name.Trim()) || !MainApplication.MainApplicationControl.Process.HasValidValue("Name", ValidationTypes.ProcessName))
                {
                    _validationSuccessful = false;
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckProcessPropertiesName, 1);
                }
                if(!MainApplication.MainApplicationControl.Process.IsImportedProcessRightsValidated && MainApplication.MainApplicationControl.Process.IsImported)
                {
                    _validationSuccessful = false;
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_ConfigureProcessRights, 1);
                }
                DoProcessSettingsValidation();
            });
        }

        private void DoProcessSettingsValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // A new dictionary for this step. The user-forms step after it reuses the same
                // dictionary, which is empty by then.
                this._asynchronousProcessValidators = new Dictionary<PluginProcessValidatorBase, EnhancedValidatorMetaData>();

                // The plugins registered under MAINSCREENSETTINGS, SETTINGS and
                // PROCESSDEPLOYVALIDATION are checked in that fixed order. An exception while
                // creating or running one fails the build and shows a message, but the chain
                // carries on with the next plugin.
                if (MainApplication.MainApplicationControl.Plugins.ContainsKey("MAINSCREENSETTINGS"))
                {
                    try
                    {
                        IPluginProcessValidator validator = MainApplication.MainApplicationControl.Plugins["MAINSCREENSETTINGS"].CreateEnhancedProcessValidator();
                        ProcessProcessPluginValidation(validator, CheckIfFinishedWithProcessSettingsValidation);

                    }
                    catch (Exception ex)
                    {
                        _validationSuccessful = false;
                        Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, MainApplication.MainApplicationControl.Plugins["MAINSCREENSETTINGS"].ValidatorClass) + "\r" + ex.Message, false);
                    }
                }
                if (MainApplication.MainApplicationControl.Plugins.ContainsKey("SETTINGS"))
                {
                    try
                    {
                        IPluginProcessValidator validator = MainApplication.MainApplicationControl.Plugins["SETTINGS"].CreateEnhancedProcessValidator();
                        ProcessProcessPluginValidation(validator, CheckIfFinishedWithProcessSettingsValidation);

                    }
                    catch (Exception ex)
                    {
                        _validationSuccessful = false;
                        Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, MainApplication.MainApplicationControl.Plugins["SETTINGS"].ValidatorClass) + "\r" + ex.Message, false);
                    }
                }
                if (MainApplication.MainApplicationControl.Plugins.ContainsKey("PROCESSDEPLOYVALIDATION"))
                {
                    try
                    {
                        IPluginProcessValidator validator = MainApplication.MainApplicationControl.Plugins["PROCESSDEPLOYVALIDATION"].CreateEnhancedProcessValidator();
                        ProcessProcessPluginValidation(validator, CheckIfFinishedWithProcessSettingsValidation);
                    }
                    catch (Exception ex)
                    {
                        _validationSuccessful = false;
                        Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, MainApplication.MainApplicationControl.Plugins["PROCESSDEPLOYVALIDATION"].ValidatorClass) + "\r" + ex.Message, false);
                    }
                }
                // This check always runs once after the plugins are started. If they were all
                // synchronous the dictionary is empty and the chain moves on now; otherwise the
                // last asynchronous completion calls the same method through its stored callback.
                CheckIfFinishedWithProcessSettingsValidation();

            });
        }

        private void CheckIfFinishedWithProcessSettingsValidation()
        {
            // With N asynchronous validators the callback fires N times, but only the one that
            // removes the last entry finds Count zero. Completions are queued through the
            // dispatcher and cannot run before the step's own check, so the next section starts
            // exactly once.
            if (_asynchronousProcessValidators.Count == 0)
            {
                DoFormPluginsValidation();
            }
        }

        /// <summary>
        /// Performs section 2
        /// </summary>
        private void DoFormPluginsValidation()
        {
            // Runs the FORMPLUGIN validator once per activity that has no Silverlight wizard XML
            // and whose FormPluginData is not the empty string. Each activity gets a fresh
            // validator and its data wrapped as
            // <FormData>…<ActivityName>name</ActivityName></FormData>. An exception stops the
            // remaining activities, because the try surrounds the whole loop.
            Dispatcher.BeginInvoke(() =>
            {
                if (MainApplication.MainApplicationControl.Plugins.ContainsKey("FORMPLUGIN"))
                {
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.CheckingUsertasks, 0);
                    try
                    {
                        if (MainApplication.MainApplicationControl.Plugins.ContainsKey("FORMPLUGIN"))
                        {
                            foreach (Activity activity in MainApplication.MainApplicationControl.Process.Activities)
                            {
                                if (string.IsNullOrEmpty(activity.SilverlightWizardXml) && activity.FormPluginData != string.Empty)
                                {
                                    IPluginProcessValidator validator = MainApplication.MainApplicationControl.Plugins["FORMPLUGIN"].CreateEnhancedProcessValidator();
                                    XElement tmpXml = XElement.Parse("<FormData>" + activity.FormPluginData + "</FormData>");
                                    tmpXml.Add(new XElement("ActivityName", activity.DisplayName));
                                    UserTaskPluginValidation(validator, CheckIfFinishedWithUserFormsValidation, tmpXml.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _validationSuccessful = false;
                        Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, MainApplication.MainApplicationControl.Plugins["FORMPLUGIN"].ValidatorClass) + "\r" + ex.Message, false);
                    }
                }
                CheckIfFinishedWithUserFormsValidation();
            });
        }

        private void CheckIfFinishedWithUserFormsValidation()
        {
            // Checks the process-validator dictionary shared with the settings step, since
            // UserTaskPluginValidation stores asynchronous form validators there.
            if (_asynchronousProcessValidators.Count == 0)
            {
                DoActivitiesWithEmptyNamesValidation();
            }
        }
        private void DoActivitiesWithEmptyNamesValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckActivities);
                // Called here with true and in the next step with false; any activity returned
                // here fails the build with a single line at indent 1 and no names listed.
                if (MainApplication.MainApplicationControl.Process.GetActivitiesWithDuplicateOrInvalidNames(true).Count > 0)
                {
                    _validationSuccessful = false;
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckActivitiesWithEmptyNames, 1, true);
                }
                DoActivitiesWithDuplicateNamesValidation();
            });
        }
        private void DoActivitiesWithDuplicateNamesValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                List<Activity> duplicateNamesActivities = MainApplication.MainApplicationControl.Process.GetActivitiesWithDuplicateOrInvalidNames(false);
                if (duplicateNamesActivities.Count > 0)
                {
                    //== stop reporting blank activities here, this is already reported earlier
                    //== and the focus should be on the blank activities
                    //== rather than reporting them as duplicate here.
                    duplicateNamesActivities.RemoveAll(act => string.IsNullOrEmpty(act.DisplayName.Trim()));
                    _validationSuccessful = false;
                    if (duplicateNamesActivities.Count > 0)
                    {
                        AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckActivitiesDuplicates, 1);
                        foreach (Activity act in duplicateNamesActivities)
                        {
                            AddValidationLine(act.DisplayName, 2, true);
                        }
                    }
                }
                DoClientActivitiesWithNoRulesValidation();
            });
        }
        private void DoClientActivitiesWithNoRulesValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Each client activity with no rules fails the build and is listed by display name
                // under one header line.
                List<Activity> noRulesClientActivities = MainApplication.MainApplicationControl.Process.GetClientActivitiesWithNoRules();
                if (noRulesClientActivities.Count > 0)
                {
                    _validationSuccessful = false;
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckClientActivitiesLineActions, 1);
                    foreach (Activity act in noRulesClientActivities)
                    {
                        AddValidationLine(act.DisplayName, 2, true);
                    }
                }
                DoProcessRightsValidation();
            });
        }
        private void DoProcessRightsValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // A fresh process-validator dictionary for the PROCESSRIGHTS plugin, which follows
                // the same synchronous or asynchronous pattern as the settings step.
                this._asynchronousProcessValidators = new Dictionary<PluginProcessValidatorBase, EnhancedValidatorMetaData>();

                if (MainApplication.MainApplicationControl.Plugins.ContainsKey("PROCESSRIGHTS"))
                {
                    try
                    {
                        IPluginProcessValidator validator = MainApplication.MainApplicationControl.Plugins["PROCESSRIGHTS"].CreateEnhancedProcessValidator();
                        ProcessProcessPluginValidation(validator, CheckIfFinishedWithProcessRightsValidation);
                    }
                    catch (Exception ex)
                    {
                        _validationSuccessful = false;
                        Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, MainApplication.MainApplicationControl.Plugins["PROCESSRIGHTS"].ValidatorClass) + "\r" + ex.Message, false);
                    }
                }

                CheckIfFinishedWithProcessRightsValidation();
            });
        }

        private void CheckIfFinishedWithProcessRightsValidation()
        {
            if (_asynchronousProcessValidators.Count == 0)
            {
                DoDuplicateActionsAndLinesValidation();
            }
        }

        private void DoDuplicateActionsAndLinesValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Activities with duplicate actions or outcomes fail the build and are listed by
                // display name.
                List<Activity> duplicateLineOrActionActivities = MainApplication.MainApplicationControl.Process.GetActivitiesWithDuplicateActionsOrOutcomes();
                if (duplicateLineOrActionActivities.Count > 0)
                {
                    _validationSuccessful = false;
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckActivitiesActions, 1);
                    foreach (Activity act in duplicateLineOrActionActivities)
                    {
                        AddValidationLine(act.DisplayName, 2, true);
                    }
                }
                DoServerEventValidation();
            });
        }

        private void DoServerEventValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Event validator messages are gathered in _serverValidationErrors, each ending in
                // a carriage return, and reported together once every asynchronous event validator
                // has finished.
                this._asynchronousEventValidators = new Dictionary<EventWizardValidatorBase, EnhancedValidatorMetaData>();
                AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckEvents);
                _serverValidationErrors = "";
                foreach (Activity activity in MainApplication.MainApplicationControl.Process.Activities)
                {
                    if (!string.IsNullOrEmpty(activity.SilverlightWizardXml))
                    {
                        XDocument validatorXMLDoc = XDocument.Parse(activity.SilverlightWizardXml);
                        // Only activities whose wizard XML has a Validator child are checked, the
                        // same ones whose assemblies were loaded in DeployWizardControl_Loaded. A
                        // creation failure shows the validator XML in the message and fails the
                        // build.
                        if (validatorXMLDoc.Root.Elements().Count(tmp => tmp.Name == "Validator") > 0)
                        {
                            try
                            {
                                IEventWizardValidator validator = MainApplication.MainApplicationControl.EventWizardsManager.CreateEnhancedValidator(validatorXMLDoc);
                                ProcessEventWizardValidator(validator, activity, CheckIfFinishedWithServerEventValidation);
                            }
                            catch (Exception ex)
                            {
                                Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, validatorXMLDoc.ToString()) + "\r" + ex.Message, false);
                                _validationSuccessful = false;
                            }
                        }
                    }
                }

                CheckIfFinishedWithServerEventValidation();
            });
        }

        private void ProcessEventWizardValidator(IEventWizardValidator validator, Activity activity, OnAsynchronousValidationCompletedCallback callback)
        {
            if (validator != null)
            {
                // An EventWizardValidatorBase that reports asynchronous validation is tagged with
                // the current run ID and stored with metadata holding no activity and the
                // callback. It is subscribed before the validation is started. Any other validator
                // runs synchronously, and a non-empty message is appended to the collected errors.
                // A null validator is skipped.
                if (validator is EventWizardValidatorBase && ((validator as EventWizardValidatorBase).IsAsynchronousValidation))
                {
                    EventWizardValidatorBase asynchronousValidator = validator as EventWizardValidatorBase;
                    asynchronousValidator.ValidationId = _validationID;
                    _asynchronousEventValidators.Add(asynchronousValidator, new EnhancedValidatorMetaData(null, true, callback));
                    asynchronousValidator.AsynchronousValidationCompleted += enhancedEventValidator_AsynchronousValidationCompleted;
                    asynchronousValidator.StartAsynchronousValidation(MainApplication.MainApplicationControl.Process, activity);
                }
                else
                {
                    string message = validator.Validate(MainApplication.MainApplicationControl.Process, activity);
                    if (!string.IsNullOrEmpty(message))
                    {
                        // The synchronous path does not clear _validationSuccessful itself;
                        // CheckIfFinishedWithServerEventValidation does that once it finds
                        // collected messages.
                        _serverValidationErrors += message + "\r";
                    }
                }
            }
        }

        /// <summary>
        /// Returns from an async server event validator
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void enhancedEventValidator_AsynchronousValidationCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                //== check event wizard validation errors returned
                EventWizardValidatorBase asynchronousValidator = sender as EventWizardValidatorBase;
                // Completions from an earlier run carry an old ValidationId and are ignored. The
                // entry is removed before the callback runs, so the callback's Count check no
                // longer sees it, and the validator is disposed only after the callback returns.
                if (asynchronousValidator.ValidationId == _validationID)
                {
                    EnhancedValidatorMetaData metaData = _asynchronousEventValidators[asynchronousValidator];
                    _asynchronousEventValidators.Remove(asynchronousValidator);
                    asynchronousValidator.AsynchronousValidationCompleted -= new EventHandler(enhancedEventValidator_AsynchronousValidationCompleted);
                    if (!string.IsNullOrEmpty(asynchronousValidator.AsychronousMessageResult))
                    {
                        _serverValidationErrors += asynchronousValidator.AsychronousMessageResult + "\r";
                        _validationSuccessful = false;
                    }

                    metaData.Callback();
                    asynchronousValidator.Dispose();
                }

            });
        }

        private void CheckIfFinishedWithServerEventValidation()
        {
            if (_asynchronousEventValidators.Count == 0)
            {
                // The trailing carriage return is removed before splitting, so the last error does
                // not produce an extra empty item rendered as the empty-text placeholder. For
                // example "A\rB\r" becomes "A\rB" and then the two lines "A" and "B".
                if (!string.IsNullOrEmpty(this._serverValidationErrors))
                {
                    this._validationSuccessful = false;
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckServerEventsValidation, 1);
                    AddValidationLine(_serverValidationErrors.Substring(0, _serverValidationErrors.Length - 1).Split('\r'), 2, true);
                }

                DoInvalidClientServerActivitiesValidation();
            }
        }

        private void DoInvalidClientServerActivitiesValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Any non-empty result fails the build, and each carriage-return separated part is
                // listed at indent 2.
                string clientServerActivityValidation = MainApplication.MainApplicationControl.Process.ValidateClientActivitiesAgainstInvalidServerActivities(MainApplication.MainApplicationControl.ClientEventChecks);

                if (!string.IsNullOrEmpty(clientServerActivityValidation))
                {
                    this._validationSuccessful = false;
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckActivitiesClient, 1);
                    AddValidationLine(clientServerActivityValidation.Split('\r'), 2, true);
                }

                DoActivityWhatPluginValidation();
            });
        }

        private void DoActivityWhatPluginValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // A fresh activity-validator dictionary for the WHAT plugin. hasAddedError is
                // passed by reference, so the activity-validation header line appears only once
                // for the synchronous failures of this plugin.
                this._asynchronousActivityValidators = new Dictionary<PluginActivityValidatorBase, EnhancedValidatorMetaData>();
                bool hasAddedError = false;

                if (MainApplication.MainApplicationControl.Plugins.ContainsKey("WHAT"))
                {
                    try
                    {
                        IPluginActivityValidator validator = MainApplication.MainApplicationControl.Plugins["WHAT"].CreateEnhancedActivityValidator();
                        ProcessActivityPluginValidation(validator, CheckIfFinishedWithActivityWhatPluginValidation, ref hasAddedError);

                    }
                    catch (Exception ex)
                    {
                        _validationSuccessful = false;
                        Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, MainApplication.MainApplicationControl.Plugins["WHAT"].ValidatorClass) + "\r" + ex.Message, false);
                    }
                }

                CheckIfFinishedWithActivityWhatPluginValidation();
            });
        }

        private void CheckIfFinishedWithActivityWhatPluginValidation()
        {
            // Advances to the WHERE plugin only when every asynchronous WHAT validator has
            // reported, using the same exactly-once rule as the other CheckIfFinished methods.
            if (_asynchronousActivityValidators.Count == 0)
            {
                DoActivityWherePluginValidation();
            }
        }

        private void DoActivityWherePluginValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Same pattern as the WHAT step, with its own dictionary and its own header flag,
                // so WHERE failures print the header again.
                this._asynchronousActivityValidators = new Dictionary<PluginActivityValidatorBase, EnhancedValidatorMetaData>();
                bool hasAddedError = false;

                if (MainApplication.MainApplicationControl.Plugins.ContainsKey("WHERE"))
                {
                    try
                    {
                        IPluginActivityValidator validator = MainApplication.MainApplicationControl.Plugins["WHERE"].CreateEnhancedActivityValidator();
                        ProcessActivityPluginValidation(validator, CheckIfFinishedWithActivityWherePluginValidation, ref hasAddedError);

                    }
                    catch (Exception ex)
                    {
                        _validationSuccessful = false;
                        Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, MainApplication.MainApplicationControl.Plugins["WHERE"].ValidatorClass) + "\r" + ex.Message, false);
                    }
                }

                CheckIfFinishedWithActivityWherePluginValidation();
            });
        }

        private void CheckIfFinishedWithActivityWherePluginValidation()
        {
            if (_asynchronousActivityValidators.Count == 0)
            {
                DoOutcomeValidation();
            }
        }
        private void DoOutcomeValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {

                AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_Outcomes);
                // Lines with empty activities fail the build and are listed by display name. The
                // recursion check later runs only when this same list is empty.
                List<Line> blankLines = MainApplication.MainApplicationControl.Process.GetLinesWithEmptyActivities();
                if (blankLines.Count > 0)
                {
                    _validationSuccessful = false;
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_OutcomesNoActivity, 1);
                    foreach (Line line in blankLines)
                    {
                        AddValidationLine(line.DisplayName, 2, true);
                    }
                }
                DoDestinationValidation();
            });
        }

        /// <summary>
        /// Performs section 5
        /// </summary>
        private void DoDestinationValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_Destinations);
                // Activities with invalid destinations fail the build and are listed by display
                // name.
                List<Activity> noDestinationActivities = MainApplication.MainApplicationControl.Process.GetActivitiesWithInvalidDestinations();
                if (noDestinationActivities.Count > 0)
                {
                    _validationSuccessful = false;
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_DestinationsNone, 1);
                    foreach (Activity act in noDestinationActivities)
                    {
                        AddValidationLine(act.DisplayName, 2, true);
                    }
                }
                DoCheckRecursiveLinesValidation();
            });
        }

        /// <summary>
        /// Performs section 7
        /// </summary>
        private void DoCheckRecursiveLinesValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckingRecursion);

                // The route trace runs only when there are no lines with empty activities. Trace
                // results can only produce warnings, while any other exception fails the build.
                if (MainApplication.MainApplicationControl.Process.GetLinesWithEmptyActivities().Count == 0)
                {
                    try
                    {
                        using (TraceRoute route = new TraceRoute()){
                            XDocument inputDataDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                            
                            // The limit comes from the RouteCountLimit property in the input data,
                            // with 2000000 used when it is absent or not an integer.
                            int routeCountLimit = GetRouteCountLimit(inputDataDoc);
                            route.StartTrace(MainApplication.MainApplicationControl.Process.StartActivity, routeCountLimit);
                            List<TraceRoute> result = route.GetResult();
                            // The trace checks the limit only when it enters an activity, so the
                            // result can go past it. Reaching the limit counts as a warning that
                            // the trace was cut short, not as a failure.
                            if (result.Count >= routeCountLimit)
                            {
                                _warningOccurred = true;
                                AddValidationLine(string.Format(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckRecursiveSizeWarning), 1, ValidationLineMessageType.warning);
                            }
                            if (result.Any(x => !x.isValid))
                            {
                                _warningOccurred = true;
                                AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_RecursionCheckWarning, 1, ValidationLineMessageType.warning);
                                List<string> steps = new List<string>();
                                List<string> backwardLines = new List<string>();
                                // Given GenerateRoutePath's layout, an invalid route reads
                                // activity, line, activity, line and so on, ending with the line
                                // that loops back. The last part is therefore that line's name and
                                // the part before it is the activity it leaves. For example
                                // "Start=>Submit=>Review=>Rework" gives from "Review" and to
                                // "Rework". Routes of three parts or fewer are skipped, and
                                // upper-cased pairs avoid listing the same loop twice.
                                foreach (var res in result.Where(c => !c.isValid).ToList().Select(r => r.strRoute).ToList())
                                {
                                    string[] route_step_parts = res.Split(new string[] { "=>" }, StringSplitOptions.None);
                                    if (route_step_parts.Length > 3)
                                    {
                                        string to = route_step_parts[route_step_parts.Length - 1];
                                        string from = route_step_parts[route_step_parts.Length - 2];
                                        if (!backwardLines.Contains((from + "=>" + to).ToUpper()))
                                        {
                                            steps.Add(String.Format(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_RecursionStepMessage, from, to));
                                            backwardLines.Add((from + "=>" + to).ToUpper());
                                        }
                                    }
                                }
                                AddValidationLine(steps.ToArray(), 2, ValidationLineMessageType.info);
                            }
                        }
                    }
                    catch (OutOfMemoryException)
                    {
                        // Running out of memory while copying routes is reported as the same size
                        // warning, so the build can still pass with warnings.
                        _warningOccurred = true;
                        AddValidationLine(string.Format(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckRecursiveSizeWarning), 1, ValidationLineMessageType.warning);
                    }
                    catch (Exception ex)
                    {
                        _validationSuccessful = false;
                        AddValidationLine(string.Format(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_ExceptionDisplay, ex.Message), 1);
                    }
                }
                // Always reached, so the report always ends with a result line.
                FinishValidation();
            });
        }

        /// <summary>
        /// Gets the route count limit from the input data xml
        /// </summary>
        /// <param name="inputDataDoc"></param>
        /// <returns></returns>
        private int GetRouteCountLimit(XDocument inputDataDoc)
        {
            // Takes the Property whose Name contains RouteCountLimit. When none exists, && skips
            // Single and 2000000 is returned. A Value of "5000" gives 5000 and "abc" gives
            // 2000000, while more than one matching Value makes Single throw inside the recursion
            // check's try.
            var xNodes = inputDataDoc.Descendants("Property").Where(node => node.Element("Name").Value.Contains("RouteCountLimit"));
            int result;
            return xNodes.Count() > 0 && int.TryParse(xNodes.Elements("Value").Single().Value, out result) ? result : 2000000;
        }


        /// <summary>
        /// The result is shown through the dispatcher. On failure, Close gets focus and Next stays
        /// disabled. With warnings and advanced mode off, Next is shown at width 170 for the user
        /// to confirm. Otherwise Next is called automatically to go on to approval, the Users
        /// screen or deploying.
        /// </summary>
        private void FinishValidation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                this.LoaderAnimation.StopAnimation();
                if (!this._validationSuccessful)
                {
                    AddValidationLine(string.Empty);
                    AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_BuildFailed);
                    this.CloseButton.Focus();
                }
                else
                {
                    if (_warningOccurred && !AdvancedCheck.IsChecked.Value)
                    {
                        AddValidationLine(string.Empty);
                        AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_BuildDoneWithWarnings);
                        this.NextButton.IsEnabled = true;
                        this.ButtonGrid.ColumnDefinitions[2].Width = new GridLength(170);
                        this.NextButton.Visibility = Visibility.Visible;
                        this.NextButton.Focus();
                    }
                    else
                    {
                        AddValidationLine(string.Empty);
                        AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_BuildDone);
                        this.NextButton.IsEnabled = true;
                        this.NextButton.Focus();
                        Next();
                    }
                }
                EnableStuff(false);
            });
            // Runs directly, before the queued block. Each step advanced only after its dictionary
            // emptied, so at this point the call mostly sets the three dictionaries to null.
            DisposeValidationObjects();
        }

        /// <summary>
        /// Checks every activity except the start activity that has no WizardEventXml. Because a
        /// validator instance can be a key only once, an asynchronous validator is started for the
        /// first qualifying activity only. Later activities fall through to the synchronous
        /// IsActivityValid call on the same instance. Each synchronous failure lists the activity
        /// at indent 2 and its message at indent 3.
        /// </summary>
        private void ProcessActivityPluginValidation(IPluginActivityValidator validator, OnAsynchronousValidationCompletedCallback callback, ref bool hasAddedError)
        {
            if (validator != null)
            {
                foreach (Activity activity in MainApplication.MainApplicationControl.Process.Activities)
                {
                    if (activity != MainApplication.MainApplicationControl.Process.StartActivity)
                    {
                        if (string.IsNullOrEmpty(activity.WizardEventXml)) //== mvc wiz
                        {
                            if (validator is PluginActivityValidatorBase && (validator as PluginActivityValidatorBase).IsAsynchronousValidation && !_asynchronousActivityValidators.ContainsKey(validator as PluginActivityValidatorBase))
                            {
                                PluginActivityValidatorBase asynchronousValidator = validator as PluginActivityValidatorBase;
                                asynchronousValidator.ValidationId = _validationID;
                                // The metadata keeps the activity for the later report line and
                                // the current header flag, so a completion knows whether the
                                // header was already printed.
                                _asynchronousActivityValidators.Add(asynchronousValidator, new EnhancedValidatorMetaData(activity, hasAddedError, callback));

                                asynchronousValidator.AsynchronousValidationCompleted += enhancedActivityValidator_AsynchronousValidationCompleted;
                                asynchronousValidator.StartAsynchronousValidation(activity);
                            }
                            else
                            {
                                string message = string.Empty;
                                if (!validator.IsActivityValid(activity, out message))
                                {
                                    if (!hasAddedError)
                                    {
                                        hasAddedError = true;
                                        AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckActivitiesValidation, 1);
                                    }
                                    AddValidationLine(activity.DisplayName, 2, true);
                                    AddValidationLine(message, 3, true);
                                    _validationSuccessful = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        void enhancedActivityValidator_AsynchronousValidationCompleted(object sender, EventArgs e)
        {

            Dispatcher.BeginInvoke(() =>
            {
                PluginActivityValidatorBase asynchronousValidator = sender as PluginActivityValidatorBase;
                // Stale completions are ignored. When messages come back and the header has not
                // been printed, every other pending entry is marked as having it, so the header
                // appears once, followed by the activity name and each message indented deeper.
                if (asynchronousValidator.ValidationId == _validationID)
                {
                    EnhancedValidatorMetaData metaData = _asynchronousActivityValidators[asynchronousValidator];
                    _asynchronousActivityValidators.Remove(asynchronousValidator);
                    asynchronousValidator.AsynchronousValidationCompleted -= new EventHandler(enhancedActivityValidator_AsynchronousValidationCompleted);
                    if (asynchronousValidator.AsychronousMessageResult.Count > 0)
                    {
                        if (!metaData.HasAddedError)
                        {
                            foreach (KeyValuePair<PluginActivityValidatorBase, EnhancedValidatorMetaData> valval in _asynchronousActivityValidators)
                            {
                                valval.Value.HasAddedError = true;
                            }
                            AddValidationLine(Sourcecode.WebDesigner.Designer.Resources.DeployValidation_CheckActivitiesValidation, 1);
                        }
                        AddValidationLine(metaData.Activity.DisplayName, 2, true);
                        foreach (string message in asynchronousValidator.AsychronousMessageResult)
                        {
                            AddValidationLine(message, 3, true);
                        }
                        _validationSuccessful = false;
                    }

                    metaData.Callback();
                    asynchronousValidator.Dispose();


                }

            });

        }

        private void ProcessProcessPluginValidation(IPluginProcessValidator validator, OnAsynchronousValidationCompletedCallback callback)
        {
            if (validator != null)
            {
                // An asynchronous PluginProcessValidatorBase is stored with its header flag set to
                // true, because process messages go straight in at indent 2 with no header. The
                // MAINSCREENSETTINGS plugin's InitializationData is passed for every process
                // validator, so that plugin must be registered, or the indexer throws inside the
                // calling step's catch.
                if (validator is PluginProcessValidatorBase && (validator as PluginProcessValidatorBase).IsAsynchronousValidation)
                {
                    PluginProcessValidatorBase asynchronousValidator = validator as PluginProcessValidatorBase;
                    asynchronousValidator.ValidationId = _validationID;
                    _asynchronousProcessValidators.Add(asynchronousValidator, new EnhancedValidatorMetaData(null, true, callback));

                    asynchronousValidator.AsynchronousValidationCompleted += enhancedProcessValidator_AsynchronousValidationCompleted;
                    asynchronousValidator.StartAsynchronousValidation(MainApplication.MainApplicationControl.Process, MainApplication.MainApplicationControl.Plugins["MAINSCREENSETTINGS"].InitializationData);
                }
                else
                {
                    string message = string.Empty;
                    if (!validator.IsProcessValid(MainApplication.MainApplicationControl.Process, MainApplication.MainApplicationControl.Plugins["MAINSCREENSETTINGS"].InitializationData, out message))
                    {
                        AddValidationLine(message, 2, true);
                        _validationSuccessful = false;
                    }
                }
            }
        }

        private void UserTaskPluginValidation(IPluginProcessValidator validator, OnAsynchronousValidationCompletedCallback callback, string value)
        {
            if (validator != null)
            {
                // Same as ProcessProcessPluginValidation, except the per-activity FormData XML
                // string is passed to the validator in place of the plugin initialization data.
                if (validator is PluginProcessValidatorBase && (validator as PluginProcessValidatorBase).IsAsynchronousValidation)
                {
                    PluginProcessValidatorBase asynchronousValidator = validator as PluginProcessValidatorBase;
                    asynchronousValidator.ValidationId = _validationID;
                    _asynchronousProcessValidators.Add(asynchronousValidator, new EnhancedValidatorMetaData(null, true, callback));

                    asynchronousValidator.AsynchronousValidationCompleted += enhancedProcessValidator_AsynchronousValidationCompleted;
                    asynchronousValidator.StartAsynchronousValidation(MainApplication.MainApplicationControl.Process, value);
                }
                else
                {
                    string message = string.Empty;
                    if (!validator.IsProcessValid(MainApplication.MainApplicationControl.Process, value, out message))
                    {
                        AddValidationLine(message, 2, true);
                        _validationSuccessful = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by the settings, user-forms and rights steps. The callback stored in the metadata
        /// decides which CheckIfFinished method runs, and therefore which section comes next.
        /// </summary>
        void enhancedProcessValidator_AsynchronousValidationCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                PluginProcessValidatorBase asynchronousValidator = sender as PluginProcessValidatorBase;
                if (asynchronousValidator.ValidationId == _validationID)
                {
                    EnhancedValidatorMetaData metaData = _asynchronousProcessValidators[asynchronousValidator];
                    _asynchronousProcessValidators.Remove(asynchronousValidator);
                    asynchronousValidator.AsynchronousValidationCompleted -= new EventHandler(enhancedProcessValidator_AsynchronousValidationCompleted);

                    if (asynchronousValidator.AsychronousMessageResult.Count > 0)
                    {
                        foreach (string message in asynchronousValidator.AsychronousMessageResult)
                        {
                            AddValidationLine(message, 2, true);
                        }
                        _validationSuccessful = false;
                    }

                    metaData.Callback();
                    asynchronousValidator.Dispose();

                }

            });
        }
        #endregion


        #region Virtual methods

        /// <summary>
        /// Handles when the back button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Steps back one screen. From Validate it stops the animation and restores the welcome
            // screen, or, when approval is required, the validation report under the Approve
            // state. From Users or Deploy it returns to the validation report. From Approve it
            // returns to the welcome screen.
            _previousState = _state;
            switch (_state)
            {
                case States.Validate:
                    LoaderAnimation.StopAnimation();
                    ErrorInfoScroller.Visibility = Visibility.Collapsed;
                    EnableStuff(!_isExport);
                    AdvancedCheck.IsEnabled = true;
                    Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployHeadingWelcome;
                    Information.Text = Sourcecode.WebDesigner.Designer.Resources.DeployMainScreenMessage + "\r\r" + "                       " + Sourcecode.WebDesigner.Designer.Resources.DeployMainScreenMessageOption1 + "\r" + "                       " + Sourcecode.WebDesigner.Designer.Resources.DeployMainScreenMessageOption2;
                    this.NextButton.IsEnabled = true;
                    if (!_requiresApproval)
                    {
                        _state = States.Welcome;
                    }
                    else
                    {
                       
                        ErrorInfoScroller.Visibility = Visibility.Visible;
                        ApproveGrid.Visibility = Visibility.Collapsed;
                        Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployHeadingValidate;
                        _state = States.Approve;
                    }
                    break;
                case States.Users:
                    InfoScroller.Visibility = Visibility.Collapsed;
                    ErrorInfoScroller.Visibility = Visibility.Visible;
                    InfoGrid.Visibility = Visibility.Visible;
                    // Coming from Users, _previousState is Users, so GotoValidate runs validation
                    // again.
                    GotoValidate();
                    break;
                case States.Deploy:
                    // From Deploy with advanced mode on, the Users screen is shown again with Next
                    // enabled. Without it, GotoValidate shows the existing report without running
                    // validation again, because _previousState is Deploy.
                    if (AdvancedCheck.IsChecked.Value)
                    {
                        NextButton.IsEnabled = true;
                        _state = States.Users;
                        InfoScroller.Visibility = Visibility.Collapsed;
                        ErrorInfoScroller.Visibility = Visibility.Collapsed;
                        InfoGrid.Visibility = Visibility.Collapsed;
                        UsersIcon.Visibility = Visibility.Visible;
                        OtherIcon.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        GotoValidate();
                    }
                    break;
                case States.Approve:
                    this._state = States.Welcome;
                    EnableStuff(!this._isExport);
                    this.InfoScroller.Visibility = Visibility.Visible;
                    this.ErrorInfoScroller.Visibility = Visibility.Collapsed;
                    ApproveGrid.Visibility = Visibility.Collapsed;
                    OtherIcon.Visibility = Visibility.Visible;
                    this.Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployHeadingWelcome;
                    this.NextButton.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// display the validation results
        /// </summary>
        private void GotoValidate()
        {
            // Shows the validation report. The checks run again unless Back was pressed from the
            // Deploy state, in which case the existing report is kept, AdvancedCheck is locked and
            // Next is enabled. The state is Validate afterwards either way.
            UsersIcon.Visibility = Visibility.Collapsed;
            OtherIcon.Visibility = Visibility.Visible;
            InfoGrid.Visibility = Visibility.Collapsed;
            ErrorInfoScroller.Visibility = Visibility.Visible;
            Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployHeadingValidate;
            if (_previousState != States.Deploy)
            {
                DoValidation();
            }
            else
            {
                Heading.Text = Sourcecode.WebDesigner.Designer.Resources.DeployHeadingValidate;
                AdvancedCheck.IsEnabled = false;
                ErrorInfoScroller.Visibility = Visibility.Visible;
                EnableStuff(false);
                NextButton.IsEnabled = true;
            }
            this._state = States.Validate;
        }
        /// <summary>
        /// this is called when the form is wanting to be finished
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // Raises the same Closed event as the cancel button, leaving closing to the owner.
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called to intialize the IDragDrop
        /// </summary>
        /// <param name="parentPopup"></param>
        public void Initialize(System.Windows.Controls.Primitives.Popup parentPopup)
        {
            // We don't want or need to do any drag/drop for this popup so there is no initilization
        }

        /// <summary>
        /// Handles the key down event
        /// </summary>
        /// <param name="key"></param>
        public void OnKeyDown(Key key)
        {
            // Only Escape is handled, and it acts like the cancel button; every other key is
            // ignored.
            switch (key)
            {
                case Key.Escape:
                    CancelButton_Click(null, null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the OnDragOver event
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Always returns null.
            return null;
        }

        /// <summary>
        /// Handles the OnDrop event
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        private void DownloadLink_Click(object sender, RoutedEventArgs e)
        {

        }

        #endregion 
        /// <summary>
        /// Parameterless callback stored with each pending asynchronous validator; it is always one
        /// of the CheckIfFinished methods of the step that started the validator.
        /// </summary>
        private delegate void OnAsynchronousValidationCompletedCallback();
        /// <summary>
        /// Opens the export help page in export mode and the publish help page otherwise.
        /// </summary>
        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isExport)
            {
                MainApplication.MainApplicationControl.OpenHelp(MainApplication.MainApplicationControl.GetHelpId(HelpIdScreens.Export));
            }
            else
            {
                MainApplication.MainApplicationControl.OpenHelp(MainApplication.MainApplicationControl.GetHelpId(HelpIdScreens.Publish));
            }
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
          
        }

        /// <summary>
        /// Chooses the text colour in CreateReportTextblock; info keeps the default colour.
        /// </summary>
        private enum ValidationLineMessageType
        {
            info = 0,
            warning = 1,
            error = 2
        }

        private void CloseAndExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same close URL that made ShowCloseAndExitButton show this button.
            MainApplication.MainApplicationControl.ReturnToSource(MainApplication.MainApplicationControl.LoadCloseURLFromInputData());
        }

        /// <summary>
        /// Per pending asynchronous validator: the activity for report lines (null for process and
        /// event validators), whether the activity-validation header has been printed, and the
        /// callback that continues the chain. Dispose only drops the activity and callback
        /// references.
        /// </summary>
        private class EnhancedValidatorMetaData
        {
            private Activity _activity;
            private bool _hasAddedError;
            private OnAsynchronousValidationCompletedCallback _callback;

            public EnhancedValidatorMetaData(Activity activity, bool hasAddedError, OnAsynchronousValidationCompletedCallback callback)
            {
                _activity = activity;
                _hasAddedError = hasAddedError;
                _callback = callback;
            }

            public Activity Activity
            {
                get { return _activity; }
            }

            /// <summary>
            /// Writable because a completion marks every other pending activity validator once it
            /// prints the shared header.
            /// </summary>
            public bool HasAddedError
            {
                get { return _hasAddedError; }
                set { _hasAddedError = value; }
            }

            public OnAsynchronousValidationCompletedCallback Callback
            {
                get { return _callback; }
            }

            public void Dispose()
            {
                _activity = null;
                _callback = null;
            }
        }

        /// <summary>
        /// Walks every path from an activity along its outgoing lines, copying the path at each
        /// branch. A path ends at an activity with no lines or when it meets an activity already on
        /// it. Meeting one where both the leaving activity and the target carry wizard event XML
        /// marks the path invalid. All recursion runs on the root instance, so every finished path
        /// collects in the root's _routes.
        /// </summary>
        internal class TraceRoute : IDisposable
        {
            List<Activity> _routeActivities;
            Activity _entryActivity;
            List<Line> _routeLines;
            List<TraceRoute> _routes;
            int _routeCountLimit;
            bool _disposed;
            /// <summary>
            /// False only for paths that loop back between two activities with wizard event XML;
            /// every other finished path is true.
            /// </summary>
            public bool isValid { get; set; }
            /// <summary>
            /// Filled by GenerateRoutePath, and only for invalid paths; valid paths keep the empty
            /// string.
            /// </summary>
            public string strRoute = string.Empty;

            internal TraceRoute()
            {
                this._routeActivities = new List<Activity>();
                this._routeLines = new List<Line>();
                this._routes = new List<TraceRoute>();
            }

            /// <summary>
            /// Copies the activity and line lists into new lists that still hold the same Activity
            /// and Line objects, so branches can grow without touching each other. _routes is left
            /// null, because finished paths are added to the root only.
            /// </summary>
            internal TraceRoute(TraceRoute routeToClone)
            {
                this._routeActivities = new List<Activity>();
                this._routeLines = new List<Line>();
                routeToClone._routeActivities.ForEach(p => this._routeActivities.Add(p));
                routeToClone._routeLines.ForEach(p => this._routeLines.Add(p));
                this._entryActivity = routeToClone._entryActivity;
            }

            internal void AddLine(Line line)
            {
                _routeLines.Add(line);
            }

            internal void AddActivity(Activity act)
            {
                _routeActivities.Add(act);
            }

            internal void AddRoute(TraceRoute route)
            {
                _routes.Add(route);
            }

            /// <summary>
            /// Clears any earlier trace, stores the limit and starts the walk from the given
            /// activity on this root instance.
            /// </summary>
            internal void StartTrace(Activity act, int routeCountLimit)
            {
                this._routeActivities.Clear();
                this._routeLines.Clear();
                this._routes.Clear();
                _routeCountLimit = routeCountLimit;

                _entryActivity = act;
                ProcessActivity(this, this._entryActivity);
            }

            internal void ProcessActivity(TraceRoute route, Activity act)
            {
                route.AddActivity(act);
                // Stops exploring from this activity once the root holds more paths than the
                // limit. The loop below can still add several more before the next check, so the
                // final count can exceed the limit.
                if (this.GetResult() != null && this.GetResult().Count > _routeCountLimit)
                {
                    return;
                }
                foreach (Line line in act.Lines)
                {
                    // Each outgoing line gets its own copy of the path so far, so sibling branches
                    // never share lists.
                    TraceRoute newRoute = new TraceRoute(route);
                    newRoute.AddLine(line);
                    Activity targetActivity = line.To;
                    bool activityAccounted = this.ActivityAccounted(newRoute, targetActivity);
                    // The walk goes on only when the target has outgoing lines and is not already
                    // on this path; a target seen before ends the path, which keeps loops from
                    // recursing forever.
                    if (targetActivity.Lines.Count > 0 && !activityAccounted)
                    {
                        ProcessActivity(newRoute, targetActivity);
                    }
                    else
                    {   
                        // if the route activity already exists in the current route, and it
                        // contains a server event, it means it is a loop-back route
                        bool containsWizEvent = !string.IsNullOrEmpty(line.From.WizardEventXml);
                        bool toHasNoServerEvent = string.IsNullOrEmpty(targetActivity.WizardEventXml);
                        // A loop-back path is invalid when the activity the line leaves has wizard
                        // event XML and the target it returns to has it too. Paths that end at an
                        // activity with no lines, or loop without both events, are recorded as
                        // valid.
                        if (activityAccounted && containsWizEvent && !toHasNoServerEvent)
                        {
                            newRoute.isValid = false;
                            newRoute.GenerateRoutePath();
                        }
                        else{ 
                            newRoute.isValid = true;
                        }
                        // The target is added after GenerateRoutePath, so the path text ends with
                        // the looping line's name rather than the target activity.
                        newRoute.AddActivity(targetActivity);
                        _routes.Add(newRoute);
                    }
                }
            }

            internal List<TraceRoute> GetResult()
            {
                return _routes;
            }

            internal bool ActivityAccounted(TraceRoute route, Activity targetAct) { 
                // Activities are matched by Guid, not by reference.
                return route._routeActivities.Any(act => act.Guid == targetAct.Guid);
            }

            /// <summary>
            /// Writes each activity name followed by its line name, joined by "=&gt;". With
            /// activities Start and Review and lines Submit and Rework this gives
            /// "Start=&gt;Submit=&gt;Review=&gt;Rework". When there is one line fewer than
            /// activities, the last activity is written with a trailing "=&gt;" that the final step
            /// removes.
            /// </summary>
            internal void GenerateRoutePath()
            {
                int index = 0;
                int size = _routeLines.Count;
                foreach (var actItem in _routeActivities)
                {
                    if (index > 0)
                    {
                        strRoute += "=>" + actItem.DisplayName + "=>";
                    }
                    else
                    {
                        strRoute += actItem.DisplayName + "=>";
                    }
                    if (index != size)
                    {
                        strRoute += _routeLines[index].DisplayName;
                    }
                    index++;
                }
                if (strRoute.EndsWith("=>"))
                {
                    strRoute = strRoute.Substring(0, strRoute.Length - 2);
                }
            }
            /// <summary>
            /// There is nothing to release; Dispose only sets the flag, and repeated calls return
            /// early.
            /// </summary>
            public void Dispose()
            {
                GC.SuppressFinalize(this);
                Dispose(true);
            }
            protected virtual void Dispose(bool disposing)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
            }
        }
    }
}
