/*
 * A plugin page that only shows two resource strings and adds nothing to the result. The
 * constructor sets one pair of texts, and Initialize overwrites them with another pair. Result
 * methods return empty strings. CanFinish always passes, and no asynchronous or drag-drop work is
 * done. The host must call NotifyHostWhenInitialized, which invokes its callback at once.
 * OnActivate only focuses the wizard container.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.ObjectModel;


namespace SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath
{
    public partial class MainScreenSettingsPluginControl : UserControl, IPlugin
    {
        /// <summary>
        /// Set only by Dispose and read only by IsDisposed.
        /// </summary>
        private bool _isDisposed = false;

        public MainScreenSettingsPluginControl()
        {
            // Required to initialize variables
            InitializeComponent();

            // These texts remain only until Initialize runs and replaces them with the
            // process-start strings.
            this.txtProcessStartHeading.Text = SourceCode.WebDesigner.DesignerPlugin.Resources.InfopathSettings_Text1;
            this.txtStartOptionOne.Content = SourceCode.WebDesigner.DesignerPlugin.Resources.InfopathSettings_Text2;


        }
        /// <summary>
        /// Both arguments are ignored; no earlier state is restored.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            this.txtProcessStartHeading.Text = SourceCode.WebDesigner.DesignerPlugin.Resources.InfoPathProcessStartHeader;
            this.txtStartOptionOne.Content = SourceCode.WebDesigner.DesignerPlugin.Resources.InfoPathProcessStartOptionOne;

        }

        /// <summary>
        /// An empty result means this page contributes no XML or display text.
        /// </summary>
        public string GetResultXml()
        {
            return string.Empty;
        }
        public string GetResultDisplayText()
        {
            return string.Empty;

        }
        public string ContextBrowserType
        {
            get
            {
                return string.Empty;
            }
        }
        public bool RequiresContextBrowser
        {
            get
            {
                return false;
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
         
            _isDisposed = true;
        }

        public int HelpId
        {
            get
            {
                // A fixed help identifier handed to the host.
                return 10153;
            }
        }
        /// <summary>
        /// Returns true whatever showMessage is, and never shows a message.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            return true;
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
            get
            {
                return false;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return false;
            }
        }

        public bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }

        #region IPlugin Members


        /// <summary>
        /// The "as" cast yields null for any other type, and Focus then throws, so the host must
        /// pass a WizardContainer.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            (wizardContainer as WizardContainer).Focus();

        }

        public bool WaitForAsynchronousIsComplete()
        {

            // Together with the empty BeginAsynchronousIsComplete, this means the onFinishedMethod
            // callback is never called by this page.
            return false;
        }
        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }
        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {

        }

        public void NotifyHostWhenInitialized(Object onInitializationCompleted)
        {

            // This call must always be made to notify the plugin has been initialized
            ((OnPluginInitializationCompleted)onInitializationCompleted)();
        }

        #endregion
        #region IDragDrop   Members

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Returning null offers no drop target to the drag-drop system.
            return null;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }
        #endregion

        #region IPlugin Members


        public event EventHandler<KeyEventArgs> KeyDown;

        #endregion




    }
}
