/*
 * A WPF control that lets a user build a connection string in a K2ConnectionWindow and test it,
 * reading from and writing back to an optional bound TextBox. The template's build button seeds
 * the window with the box's trimmed text and shows it, and the window's OK click copies the edited
 * string back. The template's test button parses the box text with SCConnectionStringBuilder and
 * opens either a workflow client connection or a BaseAPI connection, chosen by IsWorkflow. It then
 * reports the outcome through OnConnectionTest. The ConnectionWindow getter creates the window
 * lazily, and Dispose detaches the button and window handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// K2ConnectionBuilder Methods for users.
    /// </summary>
    public class K2ConnectionBuilder : Control, IDisposable
    {
        #region Vars

        /// <summary>
        /// Template parts found in OnApplyTemplate, kept so Dispose can detach their Click
        /// handlers.
        /// </summary>
        private Button _button;
        private Button _buttonTest;
        /// <summary>
        /// Cached OkClick handler, created together with the window in the ConnectionWindow getter,
        /// so the same delegate is added on each build click and removed in Dispose.
        /// </summary>
        private RoutedEventHandler _connectionWindowOkClick;
        private const int _cdiscoPort = 49599;
        private K2ConnectionWindow _connectionWindow;
        /// <summary>
        /// Source and target of the connection string; when null, a test click raises no event and
        /// OK writes nothing back.
        /// </summary>
        private System.Windows.Controls.TextBox _boundTextBox;
        /// <summary>
        /// Chooses the test path in ConnectionTest_Click: true opens a workflow client connection,
        /// false a BaseAPI connection.
        /// </summary>
        private bool _isWorkflow;
        private bool _isDisposed;

        /// <summary>
        /// Raised by the test paths with a ConnectionTestResult and, for parse or connect failures,
        /// the caught exception; cleared on dispose or finalization.
        /// </summary>
        public event EventHandler<ConnectionTestEventArgs> OnConnectionTest;

        #endregion vars

        /// <summary>
        /// Points DefaultStyleKey at this type so WPF takes the control's default style, and with
        /// it the template holding the PART_ buttons, from the theme resources.
        /// </summary>
        static K2ConnectionBuilder()
        {
            //New Instance for Static Dependencies
            DefaultStyleKeyProperty.OverrideMetadata(typeof(K2ConnectionBuilder), new FrameworkPropertyMetadata(typeof(K2ConnectionBuilder)));
        } //Ctor

        public K2ConnectionBuilder()
        {
            _boundTextBox = null;
            // The window handle is passed on at Load rather than here, so a WindowHandle assigned
            // after construction is the one the connection window receives.
            Loaded += K2ConnectionBuilder_Loaded;
        } //Ctor

        void K2ConnectionBuilder_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Loaded -= K2ConnectionBuilder_Loaded;
            // Runs only once because the handler removes itself first. Reading the
            // ConnectionWindow property instead of the field creates the window if it is
            // missing, which happens when nothing read ConnectionWindow or set it
            // before Load.
            this.ConnectionWindow.WindowHandle = this.WindowHandle;
        }

        /// <param name="isWorkflow"></param>
        public K2ConnectionBuilder(bool isWorkflow)
            : this()
        {
            _isWorkflow = isWorkflow;
        } //Ctor

        /// <param name="boundTextBox"></param>
        public K2ConnectionBuilder(System.Windows.Controls.TextBox boundTextBox)
        {
            _boundTextBox = boundTextBox;
        } //Ctor

        /// <param name="isWorkflow"></param>
        /// <param name="boundTextBox"></param>
        public K2ConnectionBuilder(bool isWorkflow, System.Windows.Controls.TextBox boundTextBox)
        {
            _isWorkflow = isWorkflow;
            _boundTextBox = boundTextBox;
        } //Ctor

        #region Methods

        /// <param name="e"></param>
        private void TestWorkflowServer(RoutedEventArgs e)
        {
            //New Instance, Vars
            ConnectionTestResult ctr = ConnectionTestResult.NullOp;

            // Outcomes: empty text or a string SCConnectionStringBuilder rejects gives
            // InvalidString, a completed Open gives PingSucceeded, and an exception from Open
            // gives PingFailed. With no bound box the method returns without raising the event or
            // marking e as handled.
            try
            {
                //test for null
                if (_boundTextBox != null)
                {
                    //test for empty
                    if (String.IsNullOrEmpty(_boundTextBox.Text) == true)
                    {
                        ctr = ConnectionTestResult.InvalidString;
                        this.RaiseConnectionTestEvent(ctr, null);
                        e.Handled = true;
                        return;
                    }

                    //New Instance, Vars
                    Hosting.Client.BaseAPI.SCConnectionStringBuilder stringBuilder = null;
                    try
                    {
                        // Trimmed so surrounding spaces in the box do not reach the parser; a
                        // parse exception is passed to subscribers with InvalidString.
                        stringBuilder = new Hosting.Client.BaseAPI.SCConnectionStringBuilder(_boundTextBox.Text.Trim());
                    }
                    catch (Exception exception)
                    {
                        ctr = ConnectionTestResult.InvalidString;
                        this.RaiseConnectionTestEvent(ctr, exception);
                        e.Handled = true;
                        return;
                    }

                    //New Inst
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                    //New Inst
                    Workflow.Client.Connection connection = null;

                    //Try Ping
                    try
                    {
                        //New Instance
                        connection = new Workflow.Client.Connection();
                        // Opens against the parsed host with the full connection string; reaching
                        // the next line without an exception is what counts as PingSucceeded.
                        connection.Open(stringBuilder.Host, stringBuilder.ConnectionString);
                        ctr = ConnectionTestResult.PingSucceeded;
                        this.RaiseConnectionTestEvent(ctr, null);
                        e.Handled = true;
                        
                    }
                    catch (Exception exception)
                    {
                        // Restores the default cursor before the failure event is raised; finally
                        // restores it again.
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                        //Set Var
                        ctr = ConnectionTestResult.PingFailed;

                        //Fire Event
                        this.RaiseConnectionTestEvent(ctr, exception);

                        e.Handled = true;
                        
                    }
                    finally
                    { 

                        //Dispose
                        if (connection != null)
                        {
                            // Closes and disposes the connection whether Open succeeded or threw;
                            // if the Connection constructor threw, connection is still null and
                            // this is skipped.
                            connection.Close();
                            connection.Dispose();
                        }

                        //Reset the Mouse.
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    } // Try/Catch/Finally/Ping
                } // Null
            } //Try
            catch (Exception exception)
            {
                //Set Var
                ctr = ConnectionTestResult.PingFailed;

                //Fire Event
                this.RaiseConnectionTestEvent(ctr, exception);

                // Reached by exceptions outside the inner handlers, including ones thrown by a
                // subscriber of the InvalidString or PingFailed event; these are reported as
                // PingFailed with that exception.
                e.Handled = true;

            } //Catch
        } // TestWorkflowServer(RoutedEventArgs e)

        /// <param name="e"></param>
        private void TestNonWorkflowServer(RoutedEventArgs e)
        {
            //New Instance, Vars
            ConnectionTestResult ctr = ConnectionTestResult.NullOp;

            // Same outcomes and null-box behaviour as TestWorkflowServer; only the connection step
            // differs.
            try
            {
                //test for null
                if (_boundTextBox != null)
                {
                    //test for empty
                    if (String.IsNullOrEmpty(_boundTextBox.Text) == true)
                    {
                        ctr = ConnectionTestResult.InvalidString;
                        this.RaiseConnectionTestEvent(ctr, null);
                        e.Handled = true;
                        return;
                    }

                    //New Instance, Vars
                    Hosting.Client.BaseAPI.SCConnectionStringBuilder scConnectionStringBuilder = null;
                    try
                    {
                        scConnectionStringBuilder = new Hosting.Client.BaseAPI.SCConnectionStringBuilder(_boundTextBox.Text.Trim());
                    }
                    catch (Exception exception)
                    {
                        ctr = ConnectionTestResult.InvalidString;
                        this.RaiseConnectionTestEvent(ctr, exception);
                        e.Handled = true;
                        return;
                    }

                    //New Inst
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                    //New Inst
                    Hosting.Client.BaseAPI.BaseAPI baseAPI = null;

                    //Try Ping
                    try
                    {
                        //New Instance
                        baseAPI = new Hosting.Client.BaseAPI.BaseAPI();
                        // The Connection is created before Open is called on it, and Open receives
                        // the string rebuilt by scConnectionStringBuilder.ToString(), not the raw
                        // box text.
                        baseAPI.CreateConnection();
                        baseAPI.Connection.Open(scConnectionStringBuilder.ToString());
                        ctr = ConnectionTestResult.PingSucceeded;
                        this.RaiseConnectionTestEvent(ctr, null);
                        e.Handled = true;
                    }
                    catch (Exception exception)
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                        //Set Var
                        ctr = ConnectionTestResult.PingFailed;

                        //Fire Event
                        this.RaiseConnectionTestEvent(ctr, exception);

                        e.Handled = true;
                    }
                    finally
                    {
                        //Dispose
                        if (baseAPI != null)
                        {
                            // Connection is checked separately because CreateConnection may have
                            // thrown after baseAPI was constructed, leaving nothing to close.
                            if (baseAPI.Connection != null)
                            {
                                baseAPI.Connection.Close();
                                baseAPI.Connection.Dispose();
                                baseAPI = null;
                            }
                        }

                        //Reset the Mouse.
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    } // Try/Catch/Finally/Ping
                } // Null
            } //Try
            catch (Exception exception)
            {
                //Set Var
                ctr = ConnectionTestResult.PingFailed;

                //Fire Event
                this.RaiseConnectionTestEvent(ctr, exception);

                e.Handled = true;

            } //Catch
        } //TestNonWorkflowServer


        /// <summary>
        /// Looks up the two template parts and wires their clicks; a template lacking either part
        /// makes this throw ArgumentNullException with the resource message. The test button's
        /// label comes from resources and replaces any content the template gave it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //New Inst
            _button = this.GetTemplateChild("PART_ConnectionBuild") as Button;

            //Validate
            if (_button == null)
                throw new ArgumentNullException(Properties.Resources.K2ConnectionBuilderException);

            //Bind Event
            _button.Click += ConnectionBuild_Click;

            //New Inst
            _buttonTest = this.GetTemplateChild("PART_ConnectionTest") as Button;

            //Validate
            if (_buttonTest == null)
                throw new ArgumentNullException(Properties.Resources.K2ConnectionBuilderException);

            //Set Content
            _buttonTest.Content = Properties.Resources.lblTest;

            //Bind Event
            _buttonTest.Click += ConnectionTest_Click;
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionBuild_Click(object sender, RoutedEventArgs e)
        {
            // Seeds the window with the box's trimmed text, subscribes the cached OK handler and
            // shows the window; ConnectionWindow_OkClick removes itself after OK is clicked.
            try
            {
                //test for null
                if (_boundTextBox != null)
                    this.ConnectionWindow.ConnectionString = _boundTextBox.Text.Trim();

                ConnectionWindow.OkClick += _connectionWindowOkClick;
                this.ConnectionWindow.Show();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        } //ConnectionBuild_Click

        /// <summary>
        /// Raises the Connection Test Event to consumers of this code.
        /// </summary>
        /// <param name="result"></param>
        private void RaiseConnectionTestEvent(ConnectionTestResult result, Exception exception)
        {
            // Args are built only when someone subscribes; exception is null for success and for
            // empty text.
            if (OnConnectionTest != null)
            {
                ConnectionTestEventArgs args = new ConnectionTestEventArgs(this, result, exception);
                OnConnectionTest(this, args);
            }
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionTest_Click(object sender, RoutedEventArgs e)
        {
            if (this._isWorkflow == true)
                this.TestWorkflowServer(e);
            else
                this.TestNonWorkflowServer(e);
        }

        /// <summary>
        /// Unsubscribes from the window that raised OK, undoing the subscription made in
        /// ConnectionBuild_Click. It then copies the string from the cached _connectionWindow, not
        /// from sender, into the bound box.
        /// </summary>
        private void ConnectionWindow_OkClick(object sender, RoutedEventArgs e)
        {
            ((K2ConnectionWindow)(sender)).OkClick -= ConnectionWindow_OkClick;

            //test for null
            if (_boundTextBox != null)
                _boundTextBox.Text = this._connectionWindow.ConnectionString;
        }

        #endregion //Methods

        #region Properties

        /// <summary>
        /// First read creates the window, sets its header and creates the cached OK handler. A
        /// window assigned through the setter is used as is, with no header set and no handler
        /// created.
        /// </summary>
        public K2ConnectionWindow ConnectionWindow
        {
            get
            {
                if (_connectionWindow == null)
                {
                    if (_connectionWindowOkClick == null)
                        _connectionWindowOkClick = new RoutedEventHandler(ConnectionWindow_OkClick);

                    _connectionWindow = new K2ConnectionWindow();
                    _connectionWindow.Header = Properties.Resources.lblConnectionStringHeader;
                }

                return _connectionWindow;
            }
            set { _connectionWindow = value; }
        }

        /// <summary>
        /// Setting a non-null box immediately copies its trimmed text into the connection window,
        /// creating the window through the getter if needed.
        /// </summary>
        public System.Windows.Controls.TextBox BoundTextBox
        {
            get { return _boundTextBox; }
            set
            {
                _boundTextBox = value;

                //test for null
                if (_boundTextBox != null)
                    this.ConnectionWindow.ConnectionString = _boundTextBox.Text.Trim();
            }
        }

        public bool IsWorkflow
        {
            get { return _isWorkflow; }
            set { _isWorkflow = value; }
        }

        /// <summary>
        /// The handle of the window.
        /// </summary>
        public IntPtr WindowHandle { get; set; }

        #endregion //Properties

        #region Destructors

        /// <summary>
        /// Finalizer path: Dispose(false) only clears the cached handler and the event subscribers,
        /// leaving template parts and the window untouched.
        /// </summary>
        ~K2ConnectionBuilder()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Guarded by _isDisposed so repeated calls return at once; SuppressFinalize keeps the
        /// finalizer from running the cleanup a second time.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed == true)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                //Re: framework design guidelines
                //When implementing Dispose(bool), "free unmanaged resources" and do 
                //something like "set large fields to null".
                //In other words, expect that the object will still be resurrectable, 
                //so you don't want to surpress the Finalizer. The “void Dispose(bool)” 
                //method is really only there to call from code inside the object – 
                //never via an external public API call. Also, “void Dispose(bool)” 
                //should always be protected.

                //Free Unmanaged(like) resources
                if (_button != null)
                    _button.Click -= ConnectionBuild_Click;

                if (_buttonTest != null)
                    _buttonTest.Click -= ConnectionTest_Click;

                // Removing the cached delegate undoes the += from ConnectionBuild_Click, so this
                // must run before _connectionWindowOkClick is nulled below.
                if (_connectionWindow != null)
                    _connectionWindow.OkClick -= _connectionWindowOkClick;

                //..null out
                _buttonTest = null;
                _boundTextBox = null;
                _button = null;
                _buttonTest = null;
                _connectionWindow = null;
                _connectionWindowOkClick = null;

            }

            //..null out
            _connectionWindowOkClick = null;
            // Runs on both the disposing and finalizer paths, dropping every OnConnectionTest
            // subscriber.
            OnConnectionTest = null;
        }

        /// <summary>
        /// Whether this has been disposed or not.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion //Destructors

    } // class K2ConnectionBuilder
} // namespace SourceCode.Workflow.WizardFramework.Controls
