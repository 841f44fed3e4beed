/*
 * Shows the data fields of the process chosen on the first wizard page, lets the user give each
 * one a value, and checks those values before the wizard moves on. SetPages must run before
 * OnActivated, because `_page1` supplies the process name, the fields XML, the saved event XML and
 * the radio button that drives the buttons. OnActivated calls PopulateFields when needed.
 * PopulateFields builds one IPCDatafield per field into `stackDatafields`, then restores saved
 * outgoing mappings onto those controls. BeforeNext and ClearAll then walk the same children, and
 * the `loaded` flag keeps the loading animation from restarting once population has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ServiceModel;
using System.Windows.Automation.Peers;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using static Sourcecode.WebDesigner.Designer.Page;
using System.ServiceModel.Channels;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Resources = SourceCode.WebDesigner.Designer.Events.CallSubProcess.Resources;

namespace SourceCode.WebDesigner.Designer.Events.IPC
{
    public partial class IPCPage2 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Host container given by SetWizardContainer; used to override or reset the wizard buttons
        /// and dropped in Dispose.
        /// </summary>
        WizardContainer _wizContainer;
        /// <summary>
        /// Filled by Initialize from the activity's display name and returned as PageHeading.
        /// </summary>
        private string activityName = String.Empty;
        public bool contentTypeChanged = false;
        public bool IsBack = false;
        /// <summary>
        /// Set by OnClose so that a failure inside PopulateFields no longer pops up a message.
        /// </summary>
        bool windowClosed = false;

        /// <summary>
        /// First wizard page, taken from index 0 in SetPages; every populate and button reset reads
        /// from it, so it must be set first.
        /// </summary>
        IPCPage1 _page1;

        /// <summary>
        /// Last field list loaded successfully; while it is null, OnActivated treats the page as
        /// never populated.
        /// </summary>
        public XDocument _xmlFields;
        bool _isDisposed;
        /// <summary>
        /// Set in PopulateFields' finally block, whether or not loading succeeded;
        /// UserControl_Loaded starts the loader only while it is false.
        /// </summary>
        private bool loaded = false;


        /// <summary>
        /// Inializes the IPCPage2 user control.
        /// </summary>
        public IPCPage2()
        {
            InitializeComponent();
        }

        public bool IsComplete(bool showMessages)
        {
            // Always reports complete; the real input check happens in BeforeNext.
            return true;
        }

        /// <summary>
        /// Applies the values on the custom page to the action object.
        /// </summary>
        /// <param name="activity">The action to which to add the correct values.</param>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
        }

        /// <summary>
        /// Sets the wizard container.
        /// </summary>
        /// <param name="wizardContainer">The wizard container in which the custom page is hosted.</param>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizContainer = wizardContainer;

        }

        void populatefields()
        {
            // The "{0}" placeholder in the resource text is replaced with the process name shown
            // in the first page's combo box.
            this.lblDataFieldHeader.Text = SourceCode.WebDesigner.Designer.Events.CallSubProcess.Resources.IPCPage3DatafieldParent.Replace("{0}", _page1.cboProcess.SelectedItemText);
            this.lblValueHeader.Text = SourceCode.WebDesigner.Designer.Events.CallSubProcess.Resources.IPCPage3ChildDatafieldValue;

            // Overlay blocks input while fields are built; PopulateFields hides it again in its
            // finally block.
            this.disableRectangle.Visibility = Visibility.Visible;

            PopulateFields();
        }

        public void OnActivated()
        {
            // Runs on every activation so the continue-parent rule in ResetButtonStates always
            // holds when the page appears.
            ResetButtonStates();
           
            // Rebuild only when the first page's process selection changed or nothing was loaded
            // yet; otherwise the existing controls and the user's edits stay as they are.
            if (_page1._selectionChanged == true || this._xmlFields == null)
            {
                this.lblNoDataFields.Text = SourceCode.WebDesigner.Designer.Events.CallSubProcess.Resources.IPCNoDatafieldsInSubProcess.Replace("{0}", _page1.cboProcess.SelectedItemText);
                populatefields();
            }
            else
            {
                // Nothing to rebuild, but an empty stack must still show the no-fields label.
                if (this.stackDatafields.Children.Count == 0)
                {
                    this.lblNoDataFields.Visibility = Visibility.Visible;
                }
            }
        }

        public void OnDeactivated()
        {

        }

        public string PageTitle
        {
            get { return SourceCode.WebDesigner.Designer.Events.CallSubProcess.Resources.IPCPage3MainHeader; }
        }

        public string PageHeading
        {
            get { return activityName; }
        }

        public double RequiredHeight
        {
            get { return 243; }
        }

        public double RequiredWidth
        {
            get { return 555; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }


        public bool BeforeNext()
        {
            // Each child's GetInvalidInputs text is concatenated; for example, if one field
            // returns nothing and another returns "Amount is invalid", only that text is shown and
            // navigation stops.
            StringBuilder sb = new StringBuilder();

            // Hidden XML-field children are checked too, since they stay in the stack.
            for (int i = 0; i < this.stackDatafields.Children.Count; i++)
            {
                sb.Append((this.stackDatafields.Children[i] as IPCDatafield).GetInvalidInputs());
            }

            if (sb.Length > 0)
            {
                MainPage.ShowMessage(sb.ToString(), false);
                return false;
            }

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

        public System.Windows.Point Location
        {
            get
            {
                return new Point(0, 0);
            }
            set
            {
            }
        }

        public void OnClose()
        {
            windowClosed = true;
        }

        #region IWizardControl Members


        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get
            {
                return "Wizards";
            }

        }

        public string ContextBrowserHeading
        {
            get { return string.Empty; }
        }

        public void SetDragPanel(System.Windows.Controls.Panel panel)
        {
        }

        #endregion

        #region IEventWizardControl Members

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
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

        public void OnPageSizeMaximized(System.Windows.Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        #endregion

        #region IWizardControl Members


        public int HelpId
        {
            get { return 10172; }
        }

        #endregion

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            // Direct cast: a first page that is not IPCPage1 throws InvalidCastException here.
            _page1 = (IPCPage1)eventWizardPages[0];
        }

        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            activityName = activity.DisplayName;
            lblHeader.Text = SourceCode.WebDesigner.Designer.Events.CallSubProcess.Resources.IPCPage3ContentHeader;
            btnClearAll.Content = SourceCode.WebDesigner.Designer.Events.CallSubProcess.Resources.IPCPage3ClearAll;
        }

        #region "Populate"

        void PopulateFields()
        {
            XElement errorElement = null;
            XElement fieldConnections = null;
            
            try
            {
                // A serialized result beginning with "<Error>" is treated as a failed fetch; the
                // callback error text is preferred over the root element's value.
                if (_page1.XmlFields.ToString().StartsWith("<Error>"))
                {
                    string strError = string.Empty;

                    if (!string.IsNullOrEmpty(_page1.XmlFieldsCallbackError))
                    {
                        strError = SourceCode.WebDesigner.Designer.Events.CallSubProcess.Resources.UnableToGetDataFields + Environment.NewLine + Environment.NewLine + _page1.XmlFieldsCallbackError;
                        // Same button override as in the catch block, applied whenever the fields
                        // cannot be loaded.
                        _wizContainer.OverrideButtonStates(true, false, false, true);
                    }
                    else
                    {
                        errorElement = _page1.XmlFields.Root;
                        strError = SourceCode.WebDesigner.Designer.Events.CallSubProcess.Resources.UnableToGetDataFields + Environment.NewLine + Environment.NewLine + errorElement.Value;
                        _wizContainer.OverrideButtonStates(true, false, false, true);
                    }

                    MainPage.ShowMessage(strError, false);
                }
                else
                {
                    _xmlFields = _page1.XmlFields;
                    // Clearing first means a changed process selection never leaves controls from
                    // the old process behind.
                    this.stackDatafields.Children.Clear();

                    // Counts every element, including hidden Xmlfield entries; this number is
                    // passed to each control and later decides whether the no-fields label shows.
                    int i = _xmlFields.Root.Elements().Count();

                    foreach (XElement field in _xmlFields.Root.Elements())
                    {
                        // A field without a Type or Name element throws here, which lands in the
                        // catch block and leaves the page partly filled.
                        IPCDatafield ucData = new IPCDatafield(true, field.Element("Type").Value, i);

                        ucData.Title.Text = field.Element("Name").Value;
                        // The control's name is the field name, which is what the mapping loop
                        // below looks up with FindName.
                        ucData.Name = field.Element("Name").Value;

                        // XML fields are still added and counted, only collapsed and tagged, so a
                        // process whose fields are all XML fields hides the no-fields label yet
                        // shows nothing.
                        if (field.Attribute("FieldType") != null && field.Attribute("FieldType").Value == "Xmlfield")
                        {
                            ucData.Visibility = Visibility.Collapsed;
                            ucData.Tag = "ItemReferences";
                        }

                        this.stackDatafields.Children.Add(ucData);
                    }

                    // Saved mappings come from the event XML held by the first page, under
                    // /Event/EventItemProperties/IPC/ProcessFields.
                    fieldConnections = MainApplication.SelectSingleNode(_page1.docWizardEventXML.Root, "/Event/EventItemProperties/IPC/ProcessFields");
                    object c = null;

                    foreach (XElement mapping in fieldConnections.Elements())
                    {
                        // Only non-XmlField mappings with Direction "Out" are restored; all others
                        // are skipped.
                        if (mapping.Name != "XmlField")
                        {
                            c = null;

                            if (mapping.Element("Direction").Value == "Out")
                            {
                                // DestFieldName holds expression XML whose
                                // /Expression/ExpressionField/Text is the field name; for example,
                                // Text "Amount" finds the control named "Amount", whose box is
                                // then ticked and whose builder gets the parsed DestFieldValue.
                                c = this.stackDatafields.FindName((MainApplication.SelectSingleNode(System.Xml.Linq.XElement.Parse(MainApplication.SelectSingleNode(mapping, "/DestFieldName").Value), "/Expression/ExpressionField/Text").Value));

                                // Mappings naming a field that the current process does not have
                                // are silently ignored.
                                if (c != null && c is IPCDatafield)
                                {
                                    (((IPCDatafield)c).chkEdit).IsChecked = true;
                                    ((((IPCDatafield)c).placeHolder).Children[0] as WatermarkExpressionBuilder).SetValue(XElement.Parse(mapping.Element("DestFieldValue").Value));
                                }
                            }
                        }
                    }

                    if (i == 0)
                    {
                        this.lblNoDataFields.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        this.lblNoDataFields.Visibility = Visibility.Collapsed;
                    }

                    
                    this.UpdateLayout();
                    // Buttons are reset only after the fields exist, so the continue-parent rule
                    // is applied last.
                    ResetButtonStates();

                }
            }
            catch (Exception ex)
            {
                // A message is shown only while the window is open, but the buttons are overridden
                // either way.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
                _wizContainer.OverrideButtonStates(true, false, false, true);
            }
            finally
            {
                // Runs on success and failure alike: the overlay goes away, the loader stops and
                // `loaded` becomes true, so later Loaded events won't restart the animation.
                if (fieldConnections != null) {  fieldConnections = null; }
               
                this.disableRectangle.Visibility = Visibility.Collapsed;
                loader.StopAnimation();
                loaded = true;
            }
        }

        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding basicHttpBinding = null;

            try
            {
                // The binding gets the given security mode, buffer and message limits of
                // Int32.MaxValue, and close, open, receive and send timeouts of 59, 53, 30 and 21
                // minutes.
                basicHttpBinding = new BasicHttpBinding(securityMode);
                basicHttpBinding.MaxBufferSize = Int32.MaxValue;
                basicHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                basicHttpBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                basicHttpBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                basicHttpBinding.SendTimeout = new TimeSpan(0, 21, 0);
                basicHttpBinding.Security.Mode = securityMode;
                return basicHttpBinding;
            }
            finally
            {
                // Nulling the local in finally does not affect the reference already returned.
                if (basicHttpBinding != null) { basicHttpBinding = null; }
            }
        }
        #endregion

        #region IAsyncWizardControl Members

        public bool WaitForAsynchronousIsComplete()
        {
            // Returns false and leaves BeginAsynchronousIsComplete empty, so nothing is left to
            // check asynchronously.
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        #endregion

        #region IAsyncWizardControl Members


        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Reports the page as initialized at once, on the caller's thread.
            onInitializationCompleted(this);
        }

        #endregion

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            // Each child is disposed before the stack is cleared; the cast assumes every child is
            // an IPCDatafield.
            if (this.stackDatafields.Children.Count > 0)
            {
                for (int i = 0; i < this.stackDatafields.Children.Count; i++)
                {
                    ((IPCDatafield)this.stackDatafields.Children[i]).Dispose();
                }

                this.stackDatafields.Children.Clear();
            }

            Loaded -= new RoutedEventHandler(UserControl_Loaded);
            btnClearAll.Click -= new RoutedEventHandler(btnClearAll_Click);

            if (this._page1 != null)
            {
                // This page also disposes the first page and drops its reference, so it must not
                // be used from here afterwards.
                this._page1.Dispose();
                this._page1 = null;
            }

            if (this._wizContainer != null)
            {
                this._wizContainer = null;
            }

            if (this._xmlFields != null)
            {
                this._xmlFields = null;
            }

            // IsDisposed reads this flag once cleanup has finished.
            _isDisposed = true;
        }

        #endregion
        #region =====Events=====

        private void UserControl_Loaded(object sender, EventArgs e)
        {
            this.lblNoDataFields.Visibility = Visibility.Collapsed;
            // Before the first population the loader spins and the overlay blocks input;
            // PopulateFields undoes both.
            if (!loaded)
            {
                loader.StartAnimation();
                this.disableRectangle.Visibility = Visibility.Visible;
            }
        }

        private void cboProcesses_Selected(object sender, EventArgs e)
        {
            this.lblNoDataFields.Visibility = Visibility.Collapsed;
            
        }

        private void cboProcesses_KeyDown(object sender, EventArgs e)
        {

        }

        private void txtFolio_KeyDown(object sender, EventArgs e)
        {
        }

        #endregion

        private void chkSync_Checked(object sender, EventArgs e)
        {

        }

        private void chkSync_Unchecked(object sender, EventArgs e)
        {

        }


        #region IDragDrop Members

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            IDragDrop dragTarget = null;

            // Children are asked in stack order, hidden ones included, and the first non-null drop
            // target wins; null means no field accepts the drag.
            foreach (object control in this.stackDatafields.Children)
            {
                if (control is IPCDatafield)
                {
                    dragTarget = ((IPCDatafield)control).OnDragOver(dragData, e);

                    if (dragTarget != null)
                    {
                        return dragTarget;
                    }
                }
            }

            return null;
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        #endregion

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            ClearAll();
        }

        public void ClearAll()
        {
            // Each field's builder, the first child of its placeholder, is emptied and its box
            // unticked, hidden XML fields included.
            for (int i = 0; i < this.stackDatafields.Children.Count; i++)
            {
                ((WatermarkExpressionBuilder)((this.stackDatafields.Children[i] as IPCDatafield).placeHolder).Children[0]).Clear();
                (((IPCDatafield)this.stackDatafields.Children[i]).chkEdit).IsChecked = false;
            }

        }

        private void ResetButtonStates()
        {
            // The host's default button states come first, so the override below is applied on top
            // of them.
            if (_wizContainer != null)
            {
                _wizContainer.ResetButtonStates();
            }

            // When the first page's continue-parent option is ticked, this page becomes the last
            // step: Next is disabled and Finish enabled.
            if (_page1.rdbContinueParentProcess.IsChecked.Value)
            {
                _wizContainer.DisableNext();
                _wizContainer.EnabledFinish();
            }

        }
    }
}
