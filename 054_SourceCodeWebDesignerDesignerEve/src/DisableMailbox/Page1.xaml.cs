/*
 * Wizard page for a disable-mailbox event that edits a single Alias property kept in the
 * activity's event XML. Initialize parses the activity's WizardEventXml and the application input
 * data, keeps a live view of the event's property elements, and loads the stored alias expression
 * into txtAlias. ApplyToActivity writes the box's expression XML back into that same parsed
 * document and serializes it to the activity, so it depends on Initialize having run first.
 * TryFinish blocks finishing while the alias is empty, and OnDragOver passes a drag to txtAlias
 * only while the pointer is inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization.Json;
using System.Resources;
using System.ServiceModel.Security;
using System.Xml.Linq;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.DesignerPlugin.General.Expressions;

using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.Plugin;
using Sourcecode.WebDesigner.Designer.WizardInterfaces;
using System.Net.Browser;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.MainApplication;

namespace SourceCode.WebDesigner.Designer.Events.Exchange.DisableMailbox
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl
    {
        #region Variables
        /// <summary>
        /// Host container received through SetWizardContainer; the Enter key handler calls
        /// InvokeNext on it, and Dispose clears it.
        /// </summary>
        WizardContainer _wizContainer = null;
        string activityName = String.Empty;
        /// <summary>
        /// Filled by Initialize from the Value of the metadata property whose Name is
        /// SmartObjectServer.
        /// </summary>
        string smoConnectionString = String.Empty;
        public bool contentTypeChanged = false;
        public bool IsBack = false;
        /// <summary>
        /// Set by OnClose; once true, TryFinish and Initialize stop showing messages through
        /// MainPage.ShowMessage, while the rest of their behaviour is unchanged.
        /// </summary>
        private bool windowClosed;
        #endregion

        #region Constructor
        public Page1()
        {
            InitializeComponent();

        }
        #endregion

        #region IWizardControl Members

        #region Variables
        #region Variables
        /// <summary>
        /// Deferred query over the child elements of EventItemProperties in _xDocEventData; each
        /// enumeration walks the live elements, so setting a Value through it edits the document
        /// itself.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        /// <summary>
        /// Parsed copy of the activity's WizardEventXml, created in Initialize and serialized back
        /// in ApplyToActivity.
        /// </summary>
        public XDocument _xDocEventData = null;

        #endregion
        private bool _isDisposed;
        #endregion

        #region Properties

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        #endregion

        #region IWizardControl Methods

        /// <summary>
        /// Always true, whatever showMessages is; the required-alias check is made in TryFinish.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Each Single lookup throws InvalidOperationException if the event XML has no Alias
        /// property or has more than one.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {

            // An empty box stores an empty string rather than the box's XML, which Initialize
            // later treats as nothing to load.
            if (!txtAlias.IsEmpty())
            {
                _propertyList.Single(tmp => tmp.Element("Name").Value == "Alias").Element("Value").Value = txtAlias.GetXml();
            }
            else
                _propertyList.Single(tmp => tmp.Element("Name").Value == "Alias").Element("Value").Value = string.Empty;

   
            // Serializes the whole document, so properties this page does not edit are written
            // back unchanged.
            activity.WizardEventXml = _xDocEventData.ToString();
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        public void OnActivated()
        {
            txtAlias.SetFocus();
        }

        public void OnDeactivated()
        {

        }

        public string PageTitle
        {
            get { return Resource.DisableMailboxHeader; }
        }

        public string PageHeading
        {
            // Empty until Initialize copies the activity's display name.
            get { return activityName; }
        }

        public double RequiredHeight
        {
            // Fixed page size of 566 by 165 requested from the host.
            get { return 165; }
        }

        public double RequiredWidth
        {
            get { return 566; }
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

        public bool BeforeNext() { return true; }
        public bool BeforeBack() { return true; }
        public bool ForceAllowNextButton() { return false; }
        public bool ForceAllowBackButton() { return false; }

        #region TryFinish
        /// <summary>
        /// Returns false while the alias box is empty, otherwise true; the message is shown only if
        /// the window has not been closed.
        /// </summary>
        public bool TryFinish()
        {
            if (txtAlias.IsEmpty())
            {
                if (!windowClosed)
                {
                    // Builds the text by putting the alias label, with every colon removed, in
                    // place of {0}; a label of "Alias:" would appear as "Alias".
                    MainPage.ShowMessage(Resource.RequiredField.Replace("{0}", Resource.DisableMailboxAlias.Replace(":", "")) + Environment.NewLine, false);
                }
                return false;
            }

            return true;
        }
        #endregion
        public Point Location
        {
            // Always reports the default point; assignments are ignored.
            get { return default(Point); }
            set { }
        }
        public void OnClose()
        {
            windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }
        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {

        }

        public bool ShowDataFieldsInContextBrowser { get { return true; } }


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

        public void OnPageSizeMaximized(Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {

        }

        public int HelpId
        {
            get { return -1; }
        }

        #endregion

        #endregion

        #region IEventWizardControl Members

        public void SetPages(List<IWizardControl> eventWizardPages)
        {

        }

        /// <summary>
        /// Labels and the alias box's expression type are set before the try block, so they apply
        /// even if the XML below fails to parse.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {

            XDocument xDocMetadata;


            #region Localize Text

            lblHeader.Text = Resource.DisableMailboxHelperText;
            lblUser.Text = Resource.DisableMailboxAlias;
            #endregion

            txtAlias.ExpressionType = "System.String";
            txtAlias.EnableExtendedStringDragDrop();

            try
            {
                this.activityName = activity.DisplayName;

                // Both parses throw on malformed or empty XML, and the catch below reports that.
                xDocMetadata = XDocument.Parse(MainApplicationControl.InputData);

                _xDocEventData = XDocument.Parse(activity.WizardEventXml);

                _propertyList = _xDocEventData.Root.Element("EventItemProperties").Elements().Select(_prop => _prop);

                // Searches the children of every Property element for one named Name with the
                // value SmartObjectServer, then reads the Value sibling through its parent; no
                // match or several matches throw.
                smoConnectionString = xDocMetadata.Root.Elements("Property").Elements()
                        .Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer")
                        .Parent.Element("Value").Value;

                // The stored alias is itself the XML text of an expression, so it is parsed into
                // an element before being given to the box.
                string xmlAlias = _propertyList.Single(tmp => tmp.Element("Name").Value == "Alias").Element("Value").Value;

                if (!string.IsNullOrEmpty(xmlAlias))
                    txtAlias.SetValue(XElement.Parse(xmlAlias));

                return;
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown: the page stays open with whatever fields were set
                // before the failure.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Returns false, and BeginAsynchronousIsComplete is empty, so this page offers no
        /// asynchronous completion check.
        /// </summary>
        public bool WaitForAsynchronousIsComplete() { return false; }
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) { }

        /// <summary>
        /// Calls back at once on the caller's thread, since Initialize finishes its work
        /// synchronously.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Required to change state in the WizardContainer
            onInitializationCompleted(this);
        }

        #endregion

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Only drops the references to the container and the event document; ApplyToActivity and
        /// the Enter key handler use both, so they have to run before Dispose.
        /// </summary>
        public void Dispose()
        {
            if (_wizContainer != null)
            {
                _wizContainer = null;
            }
            if (this._xDocEventData != null)
                _xDocEventData = null;
        }

        #endregion

        #region IDragDrop Members



        public void OnDragLeave(Object dragdata, MouseEventArgs e)
        {

        }


        /// <summary>
        /// Returns the drop target from txtAlias when the pointer is inside it, otherwise null.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop ddDroppedOn = null;

            Point alias = e.GetPosition(txtAlias);

            // X must lie strictly inside the width, but Y may equal the height; in a 200 by 24
            // box, (10, 24) counts as inside while (0, 5) does not.
            if (alias.X > 0 && alias.X < txtAlias.ActualWidth && alias.Y > 0 && alias.Y <= txtAlias.ActualHeight)
                ddDroppedOn = txtAlias.OnDragOver(dragData, e);

            return ddDroppedOn;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Enter pressed anywhere in this control moves the wizard to its next step through the
        /// container.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizContainer.InvokeNext();
            }
        }
    }
}
