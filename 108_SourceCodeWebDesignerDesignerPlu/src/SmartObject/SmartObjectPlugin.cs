/*
 * Hosts a list of SmartObject field rows that are filled asynchronously from a web service and
 * merged with any previously saved bindings. Initialize must run first: it stores the host's saved
 * data and starts the field request. The completion handler then builds one SmartObjectLineControl
 * per returned field, reusing a saved Binding when its field matches. GetResultXml gathers the
 * rows' bindings into a SmartObject document, the same form the completion handler parses from
 * objectData. Drag-over requests are passed to each row in turn.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.DesignerPlugin.General.SmartObject {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using Sourcecode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using Sourcecode.WebDesigner.Designer.MVC;
    using Page = Sourcecode.WebDesigner.Designer.Page;

    public partial class SmartObjectPlugin : UserControl, IPlugin, IDisposable, IDragDrop {
        #region Fields (4) 

        private bool _isDisposed = false;

        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Shapes.Path Path_0;
        
        internal System.Windows.Shapes.Path Path_1;

        internal System.Windows.Controls.Canvas Group;
        
        internal System.Windows.Shapes.Path Path_2;
        
        internal System.Windows.Shapes.Path Path_3;
        
        internal System.Windows.Shapes.Path Path_4;
        
        internal System.Windows.Controls.TextBlock TextBlock_5;
        
        internal System.Windows.Controls.TextBlock TextBlock_9;
        
        internal System.Windows.Controls.Canvas Group_6;
        
        internal System.Windows.Shapes.Rectangle Rectangle_7;
        
        internal System.Windows.Shapes.Rectangle Rectangle_8;

        /// <summary>
        /// _extraData is sent as the service argument. _objectData holds the previously saved
        /// result XML and is empty when nothing was saved.
        /// </summary>
        private string _extraData = string.Empty;
        private string _objectData = string.Empty;

        internal System.Windows.Controls.ScrollViewer ScrollViewer;
        
        internal System.Windows.Controls.StackPanel ItemsStack;

        internal Sourcecode.WebDesigner.Designer.Loaders.Loader24 LoaderAnimation;

        #endregion Fields 

        #region Constructors (1) 

        public SmartObjectPlugin() {
            this.InitializeComponent();
        }

        #endregion Constructors 

        #region Properties (2) 

        public bool IsMinMaxButtonEnabled {
            get { return false; }
        }

        #endregion Properties 
        #region IPlugin Members

        public void OnPageSizeMaximized(Size newSize) {
        }

        public void OnPageSizeRestored() {
        }

        /// <summary>
        /// This only starts the request. Rows are added later in c_GetSmartObjectFieldsCompleted,
        /// so ItemsStack stays empty until the call completes.
        /// </summary>
        public void Initialize(string extraData, string objectData) {
            this._objectData = objectData;
            this._extraData = extraData;

            Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient cBrowser = Page.GetFrameworkInteropSoapClient();

            cBrowser.GetSmartObjectFieldsCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetSmartObjectFieldsCompletedEventArgs>(c_GetSmartObjectFieldsCompleted);
            // Sends the application's InputData together with the extra data. The completed
            // handler is attached before the call so that the reply or error is not missed.
            cBrowser.GetSmartObjectFieldsAsync(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData, this._extraData);
        }

        void c_GetSmartObjectFieldsCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetSmartObjectFieldsCompletedEventArgs e) {
            // On a connection or service error, the message shows the endpoint address and the
            // error text, and the handler returns at once, skipping the rest of its body.
            if (e.Error != null) {
                Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
                return;
            } else {
                // An empty result adds no rows but still reaches the loader stop at the end.
                if (!string.IsNullOrEmpty(e.Result)) {
                    XDocument d = null;

                    // Saved bindings are parsed once here and then searched for every returned
                    // field.
                    if (!string.IsNullOrEmpty(this._objectData)) {
                        d = XDocument.Parse(this._objectData);
                    }


                    XDocument xdoc = XDocument.Parse(e.Result);
                    // The service reports failure with a root named error or Error; the text
                    // Page.GetErrorMessage returns for the document is appended to the message.
                    if (xdoc.Root.Name == "error" || xdoc.Root.Name == "Error") {
                        Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_UnableToLoadSharepointColumsData + "\r\r" + Page.GetErrorMessage(xdoc), false);
                    } else {
                        // Each child of the result root is one field, and each field gets exactly
                        // one row, in result order.
                        foreach (XElement el in xdoc.Root.Elements()) {
                            SmartObjectLineControl cc = null;
                            if (d != null) {
                                // Each saved Binding must contain one Left element with at least
                                // one child, or Single and First throw.
                                foreach (XElement binding in d.Root.Elements()) {
                                    var t = (from tm in (from tmp in binding.Elements()
                                                         where tmp.Name == "Left"
                                                         select tmp).Single().Elements() select tm).First();

                                    // Matching compares the full serialized XML of the saved field
                                    // and the returned field. Any difference in attributes, values
                                    // or child order means no match, and the field starts unbound.
                                    // The first matching Binding wins.
                                    if (t.ToString() == el.ToString()) {
                                        cc = new SmartObjectLineControl(binding);
                                        break;
                                    }
                                }
                            }
                            // When no saved binding matched, the row is built from the bare field,
                            // with nothing loaded into its expression box.
                            if (cc == null) {
                                cc = new SmartObjectLineControl(el);
                            }
                            this.ItemsStack.Children.Add(cc);
                        }
                    }
                }
            }

            // This is reached on every non-error path, whether or not any rows were added.
            this.LoaderAnimation.StopAnimation();
        }

        public event EventHandler<KeyEventArgs> KeyDown;

        public bool CanFinish(bool showMessage) {
            return true;
        }

        /// <summary>
        /// Concatenates each row's fragment under a SmartObject root, and unbound rows contribute
        /// an empty string. For example, with three fields and only the second bound, the result is
        /// a SmartObject element holding a single Binding. Every child of ItemsStack must be a
        /// SmartObjectLineControl, or the cast throws.
        /// </summary>
        public string GetResultXml() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<SmartObject>");

            foreach (var item in ItemsStack.Children) {
                SmartObjectLineControl ctrl = (SmartObjectLineControl)item;

                sb.Append(ctrl.GetXml());
            }

            sb.Append("</SmartObject>");

            return sb.ToString();
        }

        public string GetResultDisplayText() {
            return string.Empty;
        }

        public int HelpId {
            get { return 10163; }
        }

        public bool ShowDataFieldsInContextBrowser {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser {
            get { return true; }
        }

        public bool RequiresUsersSearch {
            get { return false; }
        }

        public string ContextBrowserType {
            get { return string.Empty; }
        }

        public bool RequiresContextBrowser {
            get { return false; }
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages) {

        }

        #endregion

        #region IDisposable Members

        public bool IsDisposed {
            get { return this._isDisposed; }
        }

        public void Dispose() {
            this._isDisposed = true;
        }

        #endregion

        #region IDragDrop Members

        /// <summary>
        /// Asks the rows in stack order and returns the first non-null target, which is the first
        /// row whose compare area contains the pointer and whose expression box accepts the data.
        /// Null means no row took the drag.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e) {
            foreach (var item in this.ItemsStack.Children) {
                var val = ((SmartObjectLineControl)item).OnDragOver(dragData, e);
                if (val != null) {
                    return val;
                }

            }
            return null;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e) {

        }

        public void OnDrop(object dragData, MouseEventArgs e) {

        }

        #endregion
        #region IPlugin Members


        public bool WaitForAsynchronousIsComplete() {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod) {

        }

        public string GetResultReturnType() {
            return string.Empty;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop) {

        }

        #endregion

        #region IPlugin Members

        /// <summary>
        /// The argument must be an OnPluginInitializationCompleted delegate. It is invoked at once,
        /// without waiting for the field request started in Initialize.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted) {

            (onInitializationCompleted as Sourcecode.WebDesigner.Designer.MainApplication.OnPluginInitializationCompleted).Invoke();
        }

        #endregion
    }
}

#pragma warning restore 1591
