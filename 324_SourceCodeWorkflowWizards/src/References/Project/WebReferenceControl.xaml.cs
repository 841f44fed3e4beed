/*
 * Lets the user enter a web service address, optionally with domain credentials, discover the
 * service and turn it into a compiled reference assembly. Typing a URL resets any earlier
 * discovery and enables the Discover button only for absolute, non-file URIs. Discover_Click
 * validates the input, builds credentials and stores the resulting DiscoveryClientProtocol in
 * _protocol. OnSelectReference, called through IReferenceControl, then generates code from
 * _protocol, compiles it into the project's obj folder and returns a ReferenceItem that describes
 * the built assembly. The selection lives in _webReferenceItem, and changes to it are announced
 * through OnSelectionChanged.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Web.Services.Description;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Services.Discovery;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.CodeDom;
using System.Reflection;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.References.Project.Resources;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Framework.Deployment;

namespace SourceCode.Workflow.Wizards.References.Project
{
	/// <summary>
	/// Interaction logic for WebReferenceControl.xaml
	/// </summary>
	public partial class WebReferenceControl : UserControl, IReferenceControl
	{
        public event EventHandler<DoubleClickEventArgs> OnDoubleClicked;
        /// <summary>
        /// Raised after a successful discovery and on every assignment to SelectedItem.
        /// </summary>
        public event EventHandler<EventArgs> OnSelectionChanged;
 
		private SourceCode.Framework.IProject _currentProject;
        /// <summary>
        /// Reset on each URL edit by Uri.TryCreate, so it is null whenever the current text does
        /// not parse as an absolute URI.
        /// </summary>
        private Uri _webServiceUri;
        /// <summary>
        /// After discovery this holds an empty placeholder, which OnSelectReference replaces with a
        /// filled-in item once the reference has compiled.
        /// </summary>
        private ReferenceItem _webReferenceItem;
        /// <summary>
        /// Result of the last discovery. It is disposed and cleared when the URL changes or
        /// discovery runs again, and OnSelectReference reads it to generate code.
        /// </summary>
        private DiscoveryClientProtocol _protocol;
        private ProjectReferenceCanvas _projectReferenceCanvas;

        public WebReferenceControl(IProject currentProject, ProjectReferenceCanvas projectReferenceCanvas)
		{
            _currentProject = currentProject;
		    _projectReferenceCanvas = projectReferenceCanvas;
			InitializeComponent();
		}

        #region Events

        #region OnInitialized
        /// <summary>
        /// Sets the localized captions and starts with Discover disabled and the credential fields
        /// off, matching the unchecked credentials box. WsdlUrl_TextChanged and
        /// CredentialsUsageCheck change these states later.
        /// </summary>
        protected override void OnInitialized( EventArgs e )
        {
            base.OnInitialized( e );

            cbUseCredentials.IsChecked = false;
            lblWsdlUrl.Content         = SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblWsdlUrl;
            lblUseCredentials.Content  = SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblUseCredentials;
            lblName.Content            = SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblName;
            lblUserName.Content        = SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblUserName;
            lblPassword.Content        = SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblPassword;
            lblDomain.Content          = SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblDomain;
            btDiscover.Content         = SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblDiscover;
            lblDiscoverySucceeded.Content = SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblDiscoverySucceeded;

            btDiscover.IsEnabled = false;
            lblDiscoverySucceeded.Visibility = Visibility.Collapsed;

            txtDomain.IsEnabled   = false;
            txtUserName.IsEnabled = false;
            txtPassword.IsEnabled = false;
        }
        #endregion

        #region WsdlUrl_TextChanged
        private void WsdlUrl_TextChanged( object sender, TextChangedEventArgs e )
        {
            // Any edit invalidates the earlier discovery, so the reference name and the success
            // label are reset before the new text is parsed.
            txtReferenceName.Clear();
            lblDiscoverySucceeded.Visibility = Visibility.Collapsed;
            if ( _protocol != null )
            {
                _protocol.Dispose();
                _protocol = null;
                // The placeholder selection made after discovery goes too, so Select waits for a new discovery.
                SelectedItem = null;
            }

            if ( !string.IsNullOrEmpty( txtWsdlUrl.Text.Trim() ) && Uri.TryCreate( txtWsdlUrl.Text.Trim(), UriKind.Absolute, out _webServiceUri ) && !_webServiceUri.IsFile )
            {
                txtReferenceName.Text = _webServiceUri.Host;
                btDiscover.IsEnabled  = true;
            }
            else
            {
                txtReferenceName.Text = string.Empty;
                btDiscover.IsEnabled  = false;
            }
        }
        #endregion

        #region CredentialsUsageCheck
        /// <summary>
        /// The three credential fields follow the check box, and an indeterminate (null) state
        /// counts as unchecked.
        /// </summary>
        private void CredentialsUsageCheck( object sender, RoutedEventArgs e )
        {
            bool isEnabled = cbUseCredentials.IsChecked.GetValueOrDefault();
            txtDomain.IsEnabled   = isEnabled;
            txtUserName.IsEnabled = isEnabled;
            txtPassword.IsEnabled = isEnabled;
        }
        #endregion

        #region ValidateInput
        /// <summary>
        /// Shows an error beside each missing field and returns false. Credential fields are
        /// checked only when credentials are on, and all missing ones are reported at once, not
        /// just the first. The password is not trimmed, so a password made only of spaces counts as
        /// filled.
        /// </summary>
        private bool ValidateInput()
        {
            if ( string.IsNullOrEmpty( txtWsdlUrl.Text.Trim() ) )
            {
                _projectReferenceCanvas.CanvasModalWindow.ShowK2Error( txtWsdlUrl, SourceCode.Workflow.Wizards.References.Project.Resources.Resources.errorUrl );
                return false;
            }

            if ( cbUseCredentials.IsChecked.GetValueOrDefault() )
            {
                bool isError =
                  string.IsNullOrEmpty( txtUserName.Text.Trim() )
                  || string.IsNullOrEmpty( txtPassword.Password )
                  || string.IsNullOrEmpty( txtDomain.Text.Trim() );

                if ( isError )
                {
                    if ( string.IsNullOrEmpty( txtUserName.Text.Trim() ) )
                    {
                        _projectReferenceCanvas.CanvasModalWindow.ShowK2Error( txtUserName, SourceCode.Workflow.Wizards.References.Project.Resources.Resources.errorUserName );
                    }
                    if ( string.IsNullOrEmpty( txtPassword.Password ) )
                    {
                        _projectReferenceCanvas.CanvasModalWindow.ShowK2Error( txtPassword, SourceCode.Workflow.Wizards.References.Project.Resources.Resources.errorPassword );
                    }
                    if ( string.IsNullOrEmpty( txtDomain.Text.Trim() ) )
                    {
                        _projectReferenceCanvas.CanvasModalWindow.ShowK2Error( txtDomain, SourceCode.Workflow.Wizards.References.Project.Resources.Resources.errorDomain );
                    }
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Discover_Click
        private void Discover_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                // Disabled during the call to block repeated clicks. The finally block re-enables
                // it on every exit path, including the early return after failed validation.
                btDiscover.IsEnabled = false;
                if ( !ValidateInput() )
                { return; }

                string name;
                ICredentials credentials;
                if ( cbUseCredentials.IsChecked.GetValueOrDefault() )
                {
                    ADCredentials adCredentials = new ADCredentials();
                    credentials = adCredentials.GetCredentials( _webServiceUri.AbsoluteUri, string.Concat( txtDomain.Text.Trim(), "\\", txtUserName.Text.Trim() ), txtPassword.Password );
                }
                else
                {
                    credentials = CredentialCache.DefaultCredentials;
                }

                // An earlier protocol is released before it is replaced.
                if ( _protocol != null )
                {
                    _protocol.Dispose();
                    _protocol = null;
                }
                _protocol = WebServiceUtil.Discover( _webServiceUri.AbsoluteUri, credentials, out name );
                // The name reported by discovery is used only if the box is empty, because the box
                // normally already holds the host set in WsdlUrl_TextChanged.
                if ( txtReferenceName.Text.Trim().Length == 0 ) txtReferenceName.Text = name;

                if ( _protocol != null )
                {
                    btDiscover.IsEnabled = false;
                    lblDiscoverySucceeded.Visibility = Visibility.Visible;

                    // The empty ReferenceItem is stored only when a listener is attached, so
                    // SelectedItem reports a selection after discovery. The real item is built
                    // later in OnSelectReference.
                    if ( OnSelectionChanged != null )
                    {
                        _webReferenceItem = new ReferenceItem();
                        OnSelectionChanged( this, new EventArgs() );
                    }
                }
            }
            catch ( Exception ex )
            {
                // The message shows the exception text and, when present, the inner exception's
                // text on a second line.
                StringBuilder sb = new StringBuilder();
                sb.Append( ex.Message );
                if ( ex.InnerException != null )
                {
                    sb.AppendLine();
                    sb.Append( ex.InnerException.Message );
                }

                _projectReferenceCanvas.CanvasModalWindow.ShowK2Error( txtWsdlUrl, sb.ToString() );
            }
            finally
            {
                btDiscover.IsEnabled = true;
            }
        }
        #endregion

        #region SelectedItem
        /// <summary>
        /// Anything other than a ReferenceItem, null included, clears the selection. Every
        /// assignment raises OnSelectionChanged, even when the value does not change.
        /// </summary>
        public object SelectedItem
        {
            get { return _webReferenceItem; }
            set
            {
                if ( value is ReferenceItem )
                {
                    _webReferenceItem = value as ReferenceItem;
                }
                else
                {
                    _webReferenceItem = null;
                }

                if ( OnSelectionChanged != null )
                {
                    OnSelectionChanged( this, new EventArgs() );
                }
            }
        }
        #endregion

        #endregion

        #region IReferenceControl 

        #region OnKeyPressed
        /// <summary>
        /// Key input has no effect on this control.
        /// </summary>
        public void OnKeysPressed( string inputSequence )
        {
        }
        #endregion

        #region OnSelectReference
        /// <summary>
        /// Generates code from _protocol, compiles it for the project's TargetFrameworkVersion and
        /// reads the identity of the built assembly. Each failure shows an error beside the
        /// relevant box and returns null instead of throwing.
        /// </summary>
        public ReferenceItem[] OnSelectReference()
        {
            string referenceName = txtReferenceName.Text.Trim();

            if ( string.IsNullOrEmpty( referenceName ) )
            {
                _projectReferenceCanvas.CanvasModalWindow.ShowK2Error( txtReferenceName, SourceCode.Workflow.Wizards.References.Project.Resources.Resources.errorReferenceName );
                return null;
            }

            CodeCompileUnit compileUnit = null;
            try
            {
                compileUnit = WebServiceUtil.MakeReference( referenceName, _protocol );
            }
            catch ( InvalidOperationException ex )
            {
                _projectReferenceCanvas.CanvasModalWindow.ShowK2Error( txtReferenceName, ex.Message );
                return null;
            }
            catch ( Exception ex )
            {
                _projectReferenceCanvas.CanvasModalWindow.ShowK2Error( txtWsdlUrl, ex.Message );
                return null;
            }

            // The project must implement IProjectFoldersContainer and IDeploymentProperties, or
            // the casts throw. Output goes to the project folder's obj subfolder, which is created
            // if it is missing.
            var buildFolder = Path.Combine( ((IProjectFoldersContainer)_currentProject).FolderPath, "obj" );
            if ( !Directory.Exists( buildFolder ) )
            {
                Directory.CreateDirectory( buildFolder );
            }

            string referenceFilePath;
            CompilerResults results = WebServiceUtil.CompileReference( referenceName, buildFolder, compileUnit, out referenceFilePath,
                ((IDeploymentProperties)_currentProject).GetProperty( "TargetFrameworkVersion" ) );
            StringBuilder sb = null;
            // Every entry in Errors, warnings included, is joined into one message, one entry per
            // line, but only when at least one entry is an error.
            if ( results.Errors != null && results.Errors.HasErrors )
            {
                sb = new StringBuilder();
                foreach ( CompilerError item in results.Errors )
                {
                    sb.AppendLine( item.ErrorText );
                }
            }

            if ( sb != null && !string.IsNullOrEmpty( sb.ToString() ) )
            {
                _projectReferenceCanvas.CanvasModalWindow.ShowK2Error( txtWsdlUrl, sb.ToString() );
                return null;
            }

            // A new item replaces the post-discovery placeholder, and its Location points to the
            // compiled file.
            _webReferenceItem = new ReferenceItem();
            _webReferenceItem.Location = referenceFilePath;
            try
            {
                // Throws if the file cannot be read as an assembly. The AssemblyName is kept in
                // AdditionalInfo, and its Version and Name fill the item.
                var assemblyName = AssemblyName.GetAssemblyName( referenceFilePath );
                _webReferenceItem.AdditionalInfo.Add( "AssemblyName", assemblyName );
                _webReferenceItem.Version = assemblyName.Version.ToString();
                _webReferenceItem.Name = assemblyName.Name;
            }
            catch ( Exception ex )
            {
                _projectReferenceCanvas.CanvasModalWindow.ShowK2Error( txtWsdlUrl, ex.Message );
                return null;
            }
            _webReferenceItem.Runtime = RuntimeTypes.Net;

            // On success the result is always a single-element array.
            return new[] { _webReferenceItem };
        }
        #endregion

        #region CurrentProject
        public IProject CurrentProject
        {
            get { return _currentProject; }
            set { _currentProject = value; }
        }
        #endregion

        #region EnableFocusVisual
        /// <summary>
        /// Selecting the existing text lets the user's typing replace it.
        /// </summary>
        public void EnableFocusVisual()
        {
            txtWsdlUrl.Focus();
            if ( txtWsdlUrl.Text.Length > 0 )
                txtWsdlUrl.SelectAll();
        }
        #endregion

        #region AllowBrowseButton
        /// <summary>
        /// References here come from a URL, so no file browse button is offered.
        /// </summary>
        public bool AllowBrowseButton
        {
            get { return false; }
        }
        #endregion

        #region WebServiceUri
        /// <summary>
        /// This is the last URI parsed from the URL box, and it is null when the current text does
        /// not parse.
        /// </summary>
        public Uri WebServiceUri
        {
            get { return _webServiceUri; }
        }
        #endregion
        #endregion
	}
    
}
