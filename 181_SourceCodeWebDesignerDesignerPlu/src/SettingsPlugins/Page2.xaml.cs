/*
 * Page2 is a settings page that edits a folio expression and a set of data field values, and turns
 * them into an XML fragment. Initialize reads a saved fragment, wrapping it in a root so it can
 * hold both Folio and DataBindingsSettings. The folio goes straight into txtFolio, while the data
 * fields wait in _savedDataFields until the first OnActivate. On that first activation, dfControl
 * is filled using the container that SetWizardContainer stored, so SetWizardContainer must be
 * called before then. GetResultXml writes the same two elements back without a root, so its output
 * can be passed to Initialize again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.MainApplication;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins
{
    using Strings = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources;

    /// <summary>
    /// The second page of the process settings: the folio that the start form gives a new process
    /// instance, and the process data fields it sets. Its result is the Folio and the
    /// DataBindingsSettings/DataFields elements that the deploy validation reads.
    /// </summary>
    public partial class Page2 : UserControl, IExtendedPlugin, IPlugin, IDisposable, IDragDrop
    {
        /// <summary>
        /// Set only by SetWizardContainer. OnActivate uses this field, not its own wizardContainer
        /// argument.
        /// </summary>
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Null when the saved settings had no DataBindingsSettings/DataFields element, for example
        /// when objectData is empty.
        /// </summary>
        private XElement _savedDataFields;
        /// <summary>
        /// Becomes true on the first OnActivate and never resets. It makes sure the data fields are
        /// filled only once.
        /// </summary>
        private bool _isActivated;
        private bool _isDisposed;

        public event EventHandler<KeyEventArgs> KeyDown;

        public Page2()
        {
            InitializeComponent();
            frameFolio.Text = Strings.ProcessSettingsFolioOptionalSettingsHeader;
            lblFolio.Text = Strings.FolioName;
            txtFolio.Watermark = Strings.ExpressionTypOrDropHere;
            dfControl.EnableDataFieldsCrud();
        }

        #region IPlugin Members

        /// <summary>
        /// The saved folio is an expression kept as text, as the main screen's auto-configure
        /// writes it.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            // objectData may hold several top-level elements, such as a Folio followed by
            // DataBindingsSettings, so it is wrapped in a root before parsing. If it is empty, the
            // result is an empty Settings element.
            XElement settings = XElement.Parse("<Settings>" + objectData + "</Settings>");
            XElement folio = settings.Element("Folio");
            if (folio != null && !string.IsNullOrEmpty(folio.Value))
            {
                // The folio's text must be well-formed XML, or Parse throws.
                txtFolio.SetValue(XElement.Parse(folio.Value));
            }
            _savedDataFields = settings.XPathSelectElement("DataBindingsSettings/DataFields");
        }

        /// <summary>
        /// The process data fields are listed once, with the values saved for them.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            // Later activations skip this step, so edits made in dfControl are not overwritten by
            // the saved values.
            if (!_isActivated)
            {
                _isActivated = true;
                dfControl.PopulateDataFields(_wizardContainer, _savedDataFields);
            }
        }

        public bool CanFinish(bool showMessage)
        {
            // Finishing is refused until the page has been shown once, because before that
            // dfControl holds no data fields to return.
            return _isActivated;
        }

        public string GetResultXml()
        {
            string result = string.Empty;
            // With an empty folio, no Folio element is written and only DataBindingsSettings is
            // returned.
            if (!txtFolio.IsEmpty())
            {
                result += new XElement("Folio", txtFolio.GetXml()).ToString();
            }
            // The two elements are joined without a root, matching the fragment that Initialize
            // wraps in Settings.
            return result + new XElement("DataBindingsSettings", dfControl.GetDataFields()).ToString();
        }

        public string GetResultDisplayText()
        {
            return txtFolio.GetText();
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public int HelpId
        {
            get { return -1; }
        }

        public string ContextBrowserType
        {
            get { return "UserForm"; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// The host's object must be an OnPluginInitializationCompleted, or the cast throws. It is
        /// invoked at once because this page has nothing to wait for.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            ((OnPluginInitializationCompleted)onInitializationCompleted).Invoke();
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }

        #endregion

        #region IExtendedPlugin Members

        public bool BeforeNext()
        {
            return true;
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool TryFinish()
        {
            return true;
        }

        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        #endregion

        #region IDragDrop Members

        /// <summary>
        /// A field dragged from the context browser goes to the folio when it is over it, else to
        /// the data fields.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            Point position = e.GetPosition(txtFolio);
            // X must lie strictly inside the folio box, and Y must be above 0 and at most its
            // height. For example, a point at Y equal to ActualHeight still counts as over the
            // folio.
            if (position.X > 0.0 && position.X < txtFolio.ActualWidth && position.Y > 0.0 && position.Y <= txtFolio.ActualHeight)
            {
                // The returned control is the drop target, so the field lands in whichever control
                // is under the pointer.
                return txtFolio.OnDragOver(dragData, e);
            }
            return dfControl.OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        public void Dispose()
        {
            // Both child controls are disposed before the page is marked as disposed.
            txtFolio.Dispose();
            dfControl.Dispose();
            _isDisposed = true;
        }
    }
}
