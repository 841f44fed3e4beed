/*
 * Page1 is a wizard page plugin for the designer. Most of its IExtendedPlugin, drag-drop and
 * disposal members do nothing or return fixed answers, so the page never holds up or vetoes the
 * host wizard. OnActivate does the real work: it stores the page array, finds the
 * ClientWizardControl among the pages, copies that control's heading, and builds a
 * backslash-separated activity path from the current process's project, the process name and the
 * heading. Because _heading survives between activations, a later activation with no wizard
 * control reuses the previous heading.
 */
using System.Windows;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.DesignerPlugin;
using SourceCode.WebDesigner.DesignerPlugin.General;
using System.Windows.Browser;
using System.Xml.Linq;
using System.ComponentModel;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System;
using System.Xml.XPath;
using System.Runtime.Serialization.Json;
using System.Linq;
using System.Resources;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.ServiceModel;
using System.Windows.Input;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.FormPlugins
{
    public partial class Page1 : UserControl, IExtendedPlugin
    {
        XElement document;
        private string _webServiceUrl = string.Empty;
        private string _smoConnection = string.Empty;
        private DateTime _modifiedDate = DateTime.MinValue;
        private string _activityName = string.Empty;
        private string _heading = string.Empty;
        /// <summary>
        /// Set by Initialize(string, string). No shown code reads it.
        /// </summary>
        bool loaded = false;
        public object[] AllPages;
        private Sourcecode.WebDesigner.Designer.ClientWizardControl clientWizardPage;

        public Page1()
        {
            InitializeComponent();
        }

        #region IExtendedPlugin Members

        /// <summary>
        /// Does nothing, and WaitForAsynchronousIsComplete returns false.
        /// </summary>
        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }

        /// <summary>
        /// Always returns true, so finishing is never refused from this page.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            return true;
        }

        public string ContextBrowserType
        {
            get { return "UserTask"; }
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public string GetResultXml()
        {
            return "";
        }

        public int HelpId
        {
            // Fixed help topic number passed back to the host.
            get { return 10302; }
        }

        /// <summary>
        /// Ignores both arguments and only sets the loaded flag.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            loaded = true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// The argument must be a MainApplication.OnPluginInitializationCompleted delegate. It is
        /// called at once, because this page has no asynchronous setup to wait for.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as MainApplication.OnPluginInitializationCompleted)();
        }

        /// <summary>
        /// Must run before _activityName or _heading are used. The page array is stored as it is,
        /// without copying.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            AllPages = allPages;
            // The match is on the exact type, so subclasses of ClientWizardControl are not found.
            // SingleOrDefault gives null when there is no match and throws when there are two or
            // more matches.
            clientWizardPage = allPages.SingleOrDefault(x => x.GetType() == typeof(ClientWizardControl)) as ClientWizardControl;

            if(clientWizardPage!=null)
            {
                _heading = clientWizardPage.PageHeading;
            }

            // Reads the process from the static MainApplicationControl, so the result follows
            // whichever process is currently open.
            var processName = MainApplicationControl.Process.Name;
            var projectName = MainApplicationControl.Process.Project;

            // For example, project "P", process "Q" and heading "H" give "P\Q\H". An empty heading
            // gives "P\Q\".
            _activityName = projectName + @"\" + processName + @"\" + _heading;
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
            
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        #endregion

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        private bool _isDisposed;

        /// <summary>
        /// Only sets the flag. Nothing is released or detached.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
        }

        #endregion

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Returns null without looking at the drag data.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            return null;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion

        Sourcecode.WebDesigner.Designer.WizardContainer _wizardContainer;

        #region IExtendedPlugin Members (for Data Rules)

        public bool BeforeBack()
        {
            return true;
        }

        public bool BeforeNext()
        {
            return true;
        }

        /// <summary>
        /// This overload ignores the activity. It does not set the loaded flag.
        /// </summary>
        public void Initialize(Activity activity)
        {
            
        }

        /// <summary>
        /// The container is kept in _wizardContainer, which no shown code reads.
        /// </summary>
        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Like BeforeBack and BeforeNext, this always returns true.
        /// </summary>
        public bool TryFinish()
        {
            return true;
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
