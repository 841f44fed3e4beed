/*
 * Builds and validates a wizard page for editing one SharePoint publishing page field, with one
 * labelled text box row per value. Each activation rebuilds the rows: InitializePage clears the
 * panel, LoadData creates one row per value and fills K2TxTPageFieldProperties, and InitializeK2
 * then wires every box in that list. OnValidate reads the same list back and writes checked values
 * into PublishingPageField or its properties, matching boxes to properties by box name. The browse
 * button and the full-screen image open modal pages, and MyModalImageOK copies the chosen image
 * into the first box. PublishingPageField must be set before the page loads or activates, since
 * the Loaded handler, LoadData and OnValidate all read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using System.Windows.Interop;
using SourceCode.Workflow.Authoring.Validation;
using SourceCode.Workflow.WizardFramework.Localization;
using ptp = SourceCode.Workflow.Design.SharePoint;
using cs = SourceCode.Workflow.Design.SharePoint.ContentTypes;
using SourceCode.Workflow.Wizards.SharePoint.Publishing.NextGenPublishingItemFeature;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Design.SharePoint.ContentTypes;
using System.Drawing.Imaging;
using sea = SourceCode.Workflow.Wizards.SharePoint.SharedEditFunctionality.Administrators;
using sec = SourceCode.Workflow.Wizards.SharePoint.SharedEditFunctionality.Contributors;
using so = SourceCode.Workflow.Wizards.SharePoint.SharedEditFunctionality.Owners;
using sem = SourceCode.Workflow.Wizards.SharePoint.SharedEditFunctionality.Members;
using sev = SourceCode.Workflow.Wizards.SharePoint.SharedEditFunctionality.Visitors;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.Mail.Resources;
using ap = System.Windows.Forms;


namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature
{
    /// <summary>
    /// Interaction logic for CMSPublishingPageField.xaml
    /// </summary>
    public partial class CMSPublishingPageField : WizardPage
    {
        /// <summary>
        /// Created on first read of ResourceManager and disposed in Dispose.
        /// </summary>
        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private IModalWindow _modalWindow;
        private Window _avalonWindow;
        private string _sharePointSite;
        /// <summary>
        /// The field being edited; set through PublishingPageField before activation, read to build
        /// the rows and written by OnValidate and MyModalImageOK.
        /// </summary>
        private PublishingPageField _publishingPageField;
        /// <summary>
        /// Reassigned for every row LoadData builds, so after a multi-property load it refers only
        /// to the last row's box.
        /// </summary>
        private K2TextBox MyK2TextBox;
        /// <summary>
        /// Image browsing page shown in a modal window; kept so MyModalImageOK can read its
        /// ImageUri and SharePointSite after OK.
        /// </summary>
        private CMSModalImages _CMSModalImages;
        private Button MyButton;
        private Image MyBrowserImage;
        /// <summary>
        /// Expanded editor page opened from the full-screen image on HTML rows.
        /// </summary>
        private CMSPublishingPageFieldExpanded _CMSPublishingPageFieldExpanded;
        /// <summary>
        /// One box per row, in the order LoadData adds them; index 0 is the value-type box or the
        /// first property's box, and several handlers target it directly.
        /// </summary>
        public List<K2TextBox> MyK2TxTPageFieldProperties;
        /// <summary>
        /// Created on first read of SharePointValidation once a wizard host is available.
        /// </summary>
        private SharePointValidation _sharePointValidation;

        /// <summary>
        /// This overload stores no site and does not subscribe to Loaded, so the field title text
        /// block is not filled on load.
        /// </summary>
        public CMSPublishingPageField( PersistableContainerObject dataObj )
            : base( dataObj )
        {
            InitializeComponent();
        }

        /// <summary>
        /// The site string is stored for MyBrowserImage_MouseDown, which passes it to the image
        /// page unchecked.
        /// </summary>
        public CMSPublishingPageField( PersistableContainerObject dataObj, string SharePointSite )
            : base( dataObj )
        {
            InitializeComponent();
            this._sharePointSite = SharePointSite;
            Loaded += new RoutedEventHandler( CMSPublishingPageField_Loaded );
        }

        /// <summary>
        /// The window is used as ParentWindow for the boxes only when InitializeK2 finds no Wizard.
        /// </summary>
        public CMSPublishingPageField( PersistableContainerObject dataObj, String SharePointSite, Window avalonWindow )
            : base( dataObj )
        {
            InitializeComponent();
            AvalonWindow = avalonWindow;
            this._sharePointSite = SharePointSite;
            Loaded += new RoutedEventHandler( CMSPublishingPageField_Loaded );
        }

        /// <summary>
        /// Casts DataObject with as, so a DataObject that is not a PublishingServerEvent makes the
        /// member access throw NullReferenceException.
        /// </summary>
        private PublishingServerEventItem EventItem
        {
            get 
            {
                PublishingServerEventItem eventItem = ( this.DataObject as PublishingServerEvent ).EventItem;
                return eventItem; 
            }
        }

        public IWizardHostService WizardHost
        {
            get
            {
                return _wizardHostService;
            }
            set
            {
                _wizardHostService = value;
            }
        }

        /// <summary>
        /// Returns null when the event's definition is not a PublishingServerEventWizardDefinition;
        /// the same DataObject cast rule as EventItem applies.
        /// </summary>
        public PublishingServerEventWizardDefinition WizardDefinition
        {
            get { return ( this.DataObject as PublishingServerEvent ).WizardDefinition as PublishingServerEventWizardDefinition; }
        }

        public List<K2TextBox> K2TxTPageFieldProperties
        {
            get
            {
                return MyK2TxTPageFieldProperties;
            }
            set
            {
                MyK2TxTPageFieldProperties = value;
            }
        }

        public PublishingPageField PublishingPageField
        {
            get
            {
                return _publishingPageField;
            }
            set
            {
                _publishingPageField = value;
            }
        }

        public Window AvalonWindow
        {
            get
            {
                return _avalonWindow;
            }
            set
            {
                this._avalonWindow = value;
            }
        }

        /// <summary>
        /// Stays null until WizardHost is set; once built with the host, the event item and its
        /// CredentialCache, the same instance is reused unless replaced through the setter.
        /// </summary>
        public SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation SharePointValidation
        {
            get
            {
                if ( this.WizardHost != null && _sharePointValidation == null )
                {
                    _sharePointValidation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation( this.WizardHost, this.EventItem, this.EventItem.CredentialCache );
                }
                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }

        /// <summary>
        /// Loaded from the named resource set on first use and cached for later lookups.
        /// </summary>
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResourceManager
        {
            get
            {
                if ( this._resourceManager == null )
                {
                    this._resourceManager = new ResManager( "SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources" );
                }
                return this._resourceManager;
            }
        }

        /// <summary>
        /// Read fresh on each access, so resource lookups follow any change to the thread's UI
        /// culture.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        private String SharePointSite
        {
            get
            {
                return this._sharePointSite;
            }
            set
            {
                this._sharePointSite = value;
            }
        }

        protected override void OnInitialized( EventArgs e )
        {
            base.OnInitialized( e );
        }

        /// <summary>
        /// The page is rebuilt on every activation so the rows always reflect the current
        /// PublishingPageField.
        /// </summary>
        protected override bool OnActivate()
        {
            InitializePage();
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Runs in three phases: reject the page if every box is empty, then check and store each
        /// box's value by the field's type, then save.
        /// </summary>
        protected override bool OnValidate()
        {
            string message = string.Empty;
            // Stays true only when every box reports IsEmpty; with three boxes where only the
            // second has content it becomes false.
            bool emptyTextbox = true;
            for ( int i = 0; i < K2TxTPageFieldProperties.Count; i++ )
            {
                if ( !K2TxTPageFieldProperties[i].IsEmpty )
                {
                    emptyTextbox = false;
                }
            }

            if ( emptyTextbox )
            {
                // The error is always shown on the first box, whichever boxes exist.
                ShowK2Error( K2TxTPageFieldProperties[0], SPSharedResources.errorEmptyValue );
                return false;
            }

            // Value-type fields store one value on PublishingPageField itself; other fields store
            // one value per property.
            if ( this.PublishingPageField.IsValueType )
            {
                // Only the first box's part count decides this branch; with zero parts the field's
                // value is reset to a new empty K2Field.
                if ( K2TxTPageFieldProperties[0].K2Field.Parts.Count != 0 )
                {
                    foreach ( K2TextBox box in K2TxTPageFieldProperties )
                    {
                        if ( !box.IsEmpty )
                        {
                            // A box that is not empty but has an empty DesignTimeValue leaves the
                            // stored field unchanged.
                            if ( box.DesignTimeValue.Length > 0 )
                            {
                                // Type.GetType with throwOnError false and ignoreCase true yields
                                // null for unknown names, and GetTypeCode(null) is TypeCode.Empty,
                                // so unknown type names are checked as strings; for example
                                // "System.Int32" checks as Int32 while "HTML" falls back to
                                // String.
                                TypeCode type = TypeCode.String;

                                if ( Type.GetTypeCode( Type.GetType( this.PublishingPageField.TypeAsString, false, true ) ) != TypeCode.Empty )
                                {
                                    type = Type.GetTypeCode( Type.GetType( this.PublishingPageField.TypeAsString, false, true ) );
                                }

                                // On the first failed type check the message is shown on that box
                                // and validation stops; values stored for earlier boxes stay
                                // stored.
                                if ( K2Regex.CheckForType( box.DesignTimeValue, type, out message ) )
                                {
                                    this.PublishingPageField.K2Field = box.K2Field;
                                }
                                else
                                {
                                    ShowK2Error( box, message );
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            // An empty box clears the field by giving it a new empty K2Field.
                            this.PublishingPageField.K2Field = new K2Field();
                        }
                    }
                }
                else
                {
                    this.PublishingPageField.K2Field = new K2Field();
                }
            }
            else
            {
                if ( !this.PublishingPageField.IsValueType )
                {
                    foreach ( K2TextBox box in K2TxTPageFieldProperties )
                    {
                        if ( !box.IsEmpty )
                        {
                            // LoadData names each box "TxT_" plus the property name, so removing
                            // that text gives the property's key; for example "TxT_ImageUrl" looks
                            // up "ImageUrl".
                            PublishingPageFieldProperty ppfp = this.PublishingPageField.PublishingPageFieldProperties[((FrameworkElement)box).Name.Replace("TxT_", "")];
                            string typeAsString = ppfp.TypeAsString;

                            if ( box.DesignTimeValue.Length > 0 )
                            {
                                TypeCode type = TypeCode.String;
                                // Same fallback as the value-type branch: property type names that
                                // do not resolve are checked as strings.
                                if ( Type.GetTypeCode( Type.GetType( typeAsString, false, true ) ) != TypeCode.Empty )
                                {
                                    type = Type.GetTypeCode( Type.GetType( typeAsString, false, true ) );
                                }

                                if ( K2Regex.CheckForType( box.DesignTimeValue, type, out message ) )
                                {
                                    this.PublishingPageField.PublishingPageFieldProperties[((FrameworkElement)box).Name.Replace("TxT_", "")].K2Field = box.K2Field;
                                }
                                else
                                {
                                    ShowK2Error( box, message );
                                    return false;
                                }
                            }

                        }
                        else
                        {
                            // An empty box clears that property's value with a new empty K2Field.
                            this.PublishingPageField.PublishingPageFieldProperties[( (FrameworkElement)box ).Name.Replace( "TxT_", "" )].K2Field = new K2Field();
                        }
                    }
                }
            }

            Save();
            return base.OnValidate();
        }

        /// <summary>
        /// Looks the tip text up by resource key in the current UI culture.
        /// </summary>
        protected internal virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString( "TODO_INFOTIP", CultureInfo );

        }

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
        }

        /// <summary>
        /// With disposing true, owned pages, windows, boxes and row controls are disposed and event
        /// handlers detached; the references are then cleared in either case before the base class
        /// disposes.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {

            if ( disposing )
            {
                if ( this._resourceManager != null )
                {
                    this._resourceManager.Dispose();
                }

                if ( _publishingPageField != null )
                {
                    _publishingPageField.Dispose();
                }

                if ( K2TxTPageFieldProperties != null )
                {
                    K2TxTPageFieldProperties.Clear();
                    K2TxTPageFieldProperties = null;
                }

                if ( _sharePointValidation != null )
                {
                    _sharePointValidation.Dispose();
                }

                if ( _CMSModalImages != null )
                {
                    _CMSModalImages.Dispose();
                    _CMSModalImages = null;
                }

                if ( _CMSPublishingPageFieldExpanded != null )
                {
                    _CMSPublishingPageFieldExpanded.Dispose();
                    _CMSPublishingPageFieldExpanded = null;
                }

                if ( _modalWindow != null )
                {
                    _modalWindow.Dispose();
                    _modalWindow = null;
                }
                if ( this._publishingPageField != null )
                {
                    this._publishingPageField.Dispose();
                }

                // Each row control is disposed before the panel's children are cleared, since
                // clearing alone would only detach them.
                foreach ( UIElement uiElement in PageFieldProperties.Children )
                {
                    if ( uiElement is K2PageFieldProperty )
                    {
                        ( uiElement as K2PageFieldProperty ).Dispose();
                    }
                }

                PageFieldProperties.Children.Clear();
                this.Loaded -= new RoutedEventHandler( CMSPublishingPageField_Loaded );
                Loaded -= new RoutedEventHandler( CMSPublishingPageField_Loaded );
                if ( _modalWindow != null )
                {
                    _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>( MyModalImageOK );
                    this._modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>( MyModalImageOK );
                }
                if ( MyK2TextBox != null )
                {
                    MyK2TextBox.AddingFieldPart -= new AddingPartHandler( MyK2TextBox_FieldPartDrop );
                    MyK2TextBox.AddingFieldPart -= new AddingPartHandler( MyK2TextBox_FieldPartDrop );
                    MyK2TextBox.Dispose();
                    MyK2TextBox = null;
                }
                if ( this.MyButton != null )
                {
                    this.MyButton.Click -= new RoutedEventHandler( MyButton_Click );
                }
                if ( this.MyBrowserImage != null )
                {
                    this.MyBrowserImage.MouseDown -= new System.Windows.Input.MouseButtonEventHandler( MyExpandedBrowserImage_MouseDown );
                }
            }
            // These fields are cleared whether or not disposing is true, so no managed references
            // remain after Dispose.
            this._wizardHostService = null;
            this._resourceManager = null;
            K2TxTPageFieldProperties = null;
            txbCMSModalPublishingPageFieldName = null;
            _publishingPageField = null;
            _sharePointValidation = null;
            _publishingPageField = null;
            base.Dispose( disposing );
        }

        /// <summary>
        /// Shows the field's title once the page is loaded; throws if PublishingPageField has not
        /// been set by then.
        /// </summary>
        private void CMSPublishingPageField_Loaded( object sender, EventArgs e )
        {
            this.txbCMSModalPublishingPageFieldName.Text = this.PublishingPageField.Title;
            int count = this.K2TxTPageFieldProperties.Count;
        }

        /// <summary>
        /// Opens the image browser only after checking the design-time SharePoint site; the check
        /// may replace the site field through the ref argument.
        /// </summary>
        private void MyButton_Click( object sender, RoutedEventArgs e )
        {
            SourceCode.Workflow.Authoring.K2Field sharePointSiteField = this.WizardDefinition.SharePointSite;
            bool isValid = false;

            // Only an OK result from the site check stores the possibly updated site field back
            // into the wizard definition.
            if ( SharePointValidation.EvaluateDesignTimeSharePointSite( this.EventItem.PublishingPage.PublishingServer.SharePointSite, ref sharePointSiteField, true ) == ModalWindowButtonTypes.OK )
            {
                this.WizardDefinition.SharePointSite = sharePointSiteField;
                isValid = true;
            }

            if ( !isValid )
            {
                // A failed site check shows the validator's ErrorMessage on the first box and no
                // window opens.
                ShowK2Error( K2TxTPageFieldProperties[0], SharePointValidation.ErrorMessage );
                return;
            }

            try
            {
                // The image page gets the resolved site's DesignTimeValue as a string, built from
                // the publishing server site and the wizard definition's site field.
                this._CMSModalImages = new CMSModalImages( this.DataObject as PublishingServerEvent, SharePointValidation.GetSharePointSite( this.EventItem.PublishingPage.PublishingServer.SharePointSite, this.WizardDefinition.SharePointSite ).DesignTimeValue );
                this._CMSModalImages.WizardHost = WizardHost;
                this._CMSModalImages.PublishingPageField = _publishingPageField;
                // The image location box's ParentWindow can only be set after the modal exists,
                // since it uses the modal's window object.
                this._modalWindow = _wizardHostService.ShowModalWindow( new IWizardPage[] { this._CMSModalImages }, new System.Drawing.Size( 560, 380 ), false );
                this._CMSModalImages.K2TxTImageLocation.ParentWindow = (Window)_modalWindow.AvalonWindowObject;
                this._modalWindow.SetTitle( ResourceManager.GetString( "labelImageBrowserTitle", CultureInfo ) );
                // OK on this modal runs MyModalImageOK, which writes the chosen image into the
                // first box.
                this._modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>( MyModalImageOK );
                this._modalWindow.EnabledUndoTransaction( this.EventItem.Event.Activity.Process );
                this._modalWindow.ShowButton( ModalWindowButtonTypes.OK );
                this._modalWindow.ShowButton( ModalWindowButtonTypes.Cancel );
                this._modalWindow.Show();

            }
            catch ( Exception ex )
            {
                // Any exception while building or showing the modal is shown as an error on the
                // first box.
                ShowK2Error( K2TxTPageFieldProperties[0], ex.Message );
            }
        }

        /// <summary>
        /// Opens the same image browser as MyButton_Click but passes the stored site string without
        /// the site check, and any exception silently ends the handler.
        /// </summary>
        private void MyBrowserImage_MouseDown( object sender, EventArgs e )
        {
            try
            {
                this._CMSModalImages = new CMSModalImages( this.DataObject as PublishingServerEvent, SharePointSite );
                this._CMSModalImages.WizardHost = WizardHost;
                this._CMSModalImages.PublishingPageField = _publishingPageField;
                this._modalWindow = _wizardHostService.ShowModalWindow( new IWizardPage[] { this._CMSModalImages }, new System.Drawing.Size( 560, 380 ), false );
                this._CMSModalImages.K2TxTImageLocation.ParentWindow = (Window)_modalWindow.AvalonWindowObject;
                this._modalWindow.SetTitle( ResourceManager.GetString( "labelImageBrowserTitle", CultureInfo ) );
                this._modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>( MyModalImageOK );
                this._modalWindow.EnabledUndoTransaction( this.EventItem.Event.Activity.Process );
                this._modalWindow.ShowButton( ModalWindowButtonTypes.OK );
                this._modalWindow.ShowButton( ModalWindowButtonTypes.Cancel );
                this._modalWindow.Show();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Opens the expanded editor on a clone of the first box's field, so edits do not reach the
        /// box until the copy below.
        /// </summary>
        private void MyExpandedBrowserImage_MouseDown( object sender, EventArgs e )
        {
            try
            {
                K2TextBox K2TxT = K2TxTPageFieldProperties[0];
                this._CMSPublishingPageFieldExpanded = new CMSPublishingPageFieldExpanded( this.DataObject as PublishingServerEvent );
                this._CMSPublishingPageFieldExpanded.WizardHost = WizardHost;
                this._CMSPublishingPageFieldExpanded.Field = K2TxT.K2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
                this._CMSPublishingPageFieldExpanded.PublishingPageField = _publishingPageField;
                // The expanded editor uses a larger 740 by 500 window; its content box gets the
                // modal's window as ParentWindow.
                this._modalWindow = _wizardHostService.ShowModalWindow( new IWizardPage[] { this._CMSPublishingPageFieldExpanded }, new System.Drawing.Size( 740, 500 ), false );
                this._CMSPublishingPageFieldExpanded.K2TxTPublishingPageFieldContentExpanded.ParentWindow = (Window)_modalWindow.AvalonWindowObject;
                this._modalWindow.SetTitle( ResourceManager.GetString( "labelPublishingExtendedFieldTitle", CultureInfo ) );
                this._modalWindow.EnabledUndoTransaction( this.EventItem.Event.Activity.Process );
                this._modalWindow.ShowButton( ModalWindowButtonTypes.OK );
                this._modalWindow.ShowButton( ModalWindowButtonTypes.Cancel );
                this._modalWindow.Show();
                // Runs after Show returns and copies a clone of the editor's Field back into the
                // first box.
                K2TxT.K2Field = this._CMSPublishingPageFieldExpanded.Field.Clone<K2Field>();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Handles AddingFieldPart for every box; the return value decides whether the dropped part
        /// is accepted, and parts that are not XmlFieldPart are always accepted.
        /// </summary>
        private bool MyK2TextBox_FieldPartDrop( object sender, SourceCode.Workflow.Authoring.K2FieldPart part )
        {
            bool result = true;
            if ( part is SourceCode.Workflow.Design.XmlFieldPart )
            {
                 // The part is rejected with an error when EvaluateXmlFieldPartWithSchema returns
                 // true for the page field schema.
                 result = !StandardValidation.EvaluateXmlFieldPartWithSchema( this.EventItem.Event.Activity.Process, part as SourceCode.Workflow.Design.XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.Publishing.Resources.PageField.xsd" );
                if ( !result )
                {
                    ShowK2Error( ( sender as K2TextBox ), SPSharedResources.errorInvalidContent );
                    return false;
                }
            }

            if ( part is SourceCode.Workflow.Design.XmlFieldPart )
            {
                 // A true result for the default field resource also rejects the part, but the
                 // error is shown only when the part's XPath is exactly one character long;
                 // otherwise false is returned with no message.
                 result = !StandardValidation.EvaluateXmlFieldPartWithSchema( this.EventItem.Event.Activity.Process, part as SourceCode.Workflow.Design.XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml" );
                if ( !result && ( part as SourceCode.Workflow.Design.XmlFieldPart ).XPath.Length == 1 )
                {
                    ShowK2Error( ( sender as K2TextBox ), SPSharedResources.errorInvalidContent );
                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Initializes wizard resources.
        /// </summary>
        private void InitializeResources()
        {
            ResourceManager.InitializeResources( this );
        }

        /// <summary>
        /// Replaces the first box's field with a new field holding only the chosen image URI, then
        /// marks the first property as a URL with the image's site; assumes at least one property
        /// and an open image page.
        /// </summary>
        public void MyModalImageOK( object sender, ModalWindowButtonClickEventArgs e )
        {

            K2Field K2FLDCMSImage = new K2Field( this.EventItem );

            K2FLDCMSImage.Parts.Add( _CMSModalImages.ImageUri );
            K2TxTPageFieldProperties[0].K2Field = K2FLDCMSImage;
            this.PublishingPageField.PublishingPageFieldProperties[0].IsUrl = true;
            this.PublishingPageField.PublishingPageFieldProperties[0].SharePointSite = _CMSModalImages.SharePointSite;
        }

        /// <summary>
        /// A new list and a cleared panel on each call keep rows from being duplicated when the
        /// page is activated again.
        /// </summary>
        private void InitializePage()
        {
            this.PageHelpIndex = "20029";
            K2TxTPageFieldProperties = new List<K2TextBox>();
            this.PageFieldProperties.Children.Clear();
            // LoadData must run before InitializeK2, because InitializeK2 only wires the boxes
            // already in the list.
            LoadData();
            InitializeK2( K2TxTPageFieldProperties );
            InitializeResources();
        }

        private void LoadData()
        {
            // A value-type field gets a single row; other fields get one row per property.
            if ( this.PublishingPageField.IsValueType )
            {
                TextBlock txbCMSModalPublishingElementValueType = new TextBlock();
                // A name of "url" in any letter case is shown as "URL"; other names are shown as
                // they are.
                if ( this.PublishingPageField.Name.ToUpper() == "URL" )
                    txbCMSModalPublishingElementValueType.Text = this.PublishingPageField.Name.ToUpper();
                else
                    txbCMSModalPublishingElementValueType.Text = this.PublishingPageField.Name;
                txbCMSModalPublishingElementValueType.HorizontalAlignment = HorizontalAlignment.Left;
                txbCMSModalPublishingElementValueType.Margin = new Thickness( 8, 0, 0, 0 );

                MyK2TextBox = new K2TextBox();
                // OnValidate relies on this "TxT_" prefix to map boxes back to properties.
                MyK2TextBox.Name = "TxT_" + this.PublishingPageField.Name;
                MyK2TextBox.HorizontalContentAlignment = HorizontalAlignment.Left;
                MyK2TextBox.HorizontalAlignment = HorizontalAlignment.Left;
                MyK2TextBox.TabIndex = 0;
                this.MyK2TextBox.AddingFieldPart += new AddingPartHandler( MyK2TextBox_FieldPartDrop );

                // Only XML, data and value-type parts can be dropped into the box.
                System.Type[] partTypes = { typeof( SourceCode.Workflow.Design.XmlFieldPart ), typeof( SourceCode.Workflow.Design.DataFieldPart ), typeof( SourceCode.Workflow.Design.ValueTypePart ) };
                MyK2TextBox.SingleField = false;
                MyK2TextBox.AllowUserInput = true;
                MyK2TextBox.FieldPartFilter = partTypes;

                // HTML values are multi-line and unformatted, and a NaN height lets the box grow
                // with its content.
                if ( PublishingPageField.TypeAsString.ToUpper() == "HTML" )
                {
                    MyK2TextBox.AcceptsReturn = true;
                    MyK2TextBox.EnableFormatting = false;
                    MyK2TextBox.Height = double.NaN;
                }

                MyK2TextBox.K2Field = this.PublishingPageField.K2Field;

                Button ctxButton = new Button();
                ctxButton.Name = "CMDK2CTX_" + this.PublishingPageField.Name;
                // FindResource throws if the style key cannot be found in the page's resources.
                ctxButton.Style = ( Style )this.FindResource( "K2ContextBrowserButtonStyle" );
                MyK2TextBox.ContextBrowserButton = ctxButton;
                MyK2TextBox.IsRequired = false;
                K2TxTPageFieldProperties.Add( MyK2TextBox );

                // HTML rows also get a 16 by 16 full-screen image that opens the expanded editor;
                // failures while setting it up are ignored and the image is still passed to the
                // row.
                if ( PublishingPageField.TypeAsString.ToUpper() == "HTML" )
                {
                    MyBrowserImage = new Image();
                    try
                    {
                        MyBrowserImage.Name = "IMg_" + this.PublishingPageField.Name;
                        MyBrowserImage.Source = CommonMethods.CreateBitmapFromSource( Resource.FullScreenImage, ImageFormat.Png );
                        MyBrowserImage.Height = 16;
                        MyBrowserImage.Width = 16;
                        MyBrowserImage.RenderSize = new Size( 16, 16 );
                        MyBrowserImage.Stretch = Stretch.Uniform;
                        MyBrowserImage.StretchDirection = StretchDirection.Both;
                        MyBrowserImage.Cursor = System.Windows.Input.Cursors.Hand;
                        MyBrowserImage.VerticalAlignment = VerticalAlignment.Top;
                        MyBrowserImage.MouseDown += new System.Windows.Input.MouseButtonEventHandler( MyExpandedBrowserImage_MouseDown );
                    }
                    catch
                    {
                    }
                    K2PageFieldProperty k2pfp = new K2PageFieldProperty( "GRID_" + this.PublishingPageField.Name, txbCMSModalPublishingElementValueType, MyK2TextBox, ctxButton, 100, MyBrowserImage );
                    this.PageFieldProperties.Children.Add( k2pfp );
                }
                else
                {

                    K2PageFieldProperty k2pfp = new K2PageFieldProperty( "GRID_" + this.PublishingPageField.Name, txbCMSModalPublishingElementValueType, MyK2TextBox, ctxButton );
                    this.PageFieldProperties.Children.Add( k2pfp );
                }
            }
            else
            {

                // iTabIndex sets each box's tab order and also tells whether the current property
                // is the first one.
                int iTabIndex = 0;
                bool foundImageBrowser = false;
                foreach ( PublishingPageFieldProperty ppfp in this.PublishingPageField.PublishingPageFieldProperties )
                {
                    TextBlock txbCMSModalPublishingPageField = new TextBlock();

                    if ( ppfp.Name.ToUpper() == "URL" )
                        txbCMSModalPublishingPageField.Text = ppfp.Name.ToUpper();
                    else
                        txbCMSModalPublishingPageField.Text = ppfp.Name;
                    txbCMSModalPublishingPageField.HorizontalAlignment = HorizontalAlignment.Left;
                    txbCMSModalPublishingPageField.Margin = new Thickness( 8, 0, 0, 0 );

                    MyK2TextBox = new K2TextBox();
                    MyK2TextBox.Name = "TxT_" + ppfp.Name;
                    MyK2TextBox.HorizontalContentAlignment = HorizontalAlignment.Left;
                    MyK2TextBox.HorizontalAlignment = HorizontalAlignment.Left;
                    MyK2TextBox.TabIndex = iTabIndex;
                    this.MyK2TextBox.AddingFieldPart += new AddingPartHandler( MyK2TextBox_FieldPartDrop );

                    System.Type[] partTypes = { typeof( SourceCode.Workflow.Design.XmlFieldPart ), typeof( SourceCode.Workflow.Design.DataFieldPart ), typeof( SourceCode.Workflow.Design.ValueTypePart ) };
                    MyK2TextBox.SingleField = false;
                    MyK2TextBox.AllowUserInput = true;
                    MyK2TextBox.FieldPartFilter = partTypes;
                    MyK2TextBox.K2Field = ppfp.K2Field;

                    Button ctxButton = new Button();
                    ctxButton.Name = "CMDK2CTX_" + ppfp.Name;
                    ctxButton.Style = ( Style )this.FindResource( "K2ContextBrowserButtonStyle" );
                    MyK2TextBox.ContextBrowserButton = ctxButton;
                    MyK2TextBox.IsRequired = false;
                    K2TxTPageFieldProperties.Add( MyK2TextBox );

                    // Only the first property gets a browse button: when the field type is IMAGE,
                    // or when that property is PUBLISHINGCONTACTPICTURE and the field type is URL;
                    // all comparisons ignore case through ToUpper.
                    if ( ( this.PublishingPageField.TypeAsString.ToUpper() == "IMAGE" && iTabIndex == 0 )
                        || ( ppfp.Name.ToUpper() == "PUBLISHINGCONTACTPICTURE" && this.PublishingPageField.TypeAsString.ToUpper() == "URL" && iTabIndex == 0 ) )
                    {
                        MyButton = new Button();
                        MyButton.Name = "CMD_" + this.PublishingPageField.Name;
                        MyButton.Content = ResourceManager.GetString( "labelPageFieldBrowse", CultureInfo );
                        MyButton.ToolTip = "Browse for an Image located in a SharePoint Site";
                        MyButton.Click += new RoutedEventHandler( MyButton_Click );

                        K2PageFieldProperty k2pfp = new K2PageFieldProperty( "GRID_" + ppfp.Name, txbCMSModalPublishingPageField, MyK2TextBox, ctxButton, MyButton );
                        PageFieldProperties.Children.Add( k2pfp );
                        foundImageBrowser = true;
                    }
                    else if ( foundImageBrowser )
                    {
                        K2PageFieldProperty k2pfp = new K2PageFieldProperty( "GRID_" + ppfp.Name, txbCMSModalPublishingPageField, MyK2TextBox, ctxButton, ( Button )null );
                        this.PageFieldProperties.Children.Add( k2pfp );
                    }
                    else
                    {
                        K2PageFieldProperty k2pfp = new K2PageFieldProperty( "GRID_" + ppfp.Name, txbCMSModalPublishingPageField, MyK2TextBox, ctxButton );
                        this.PageFieldProperties.Children.Add( k2pfp );
                    }
                    iTabIndex++;
                }
            }
        }

        /// <summary>
        /// Gives each box the current wizard's context service and shared settings; the as cast
        /// passes null when the current wizard is not a PropertyWizard.
        /// </summary>
        private void InitializeK2( List<K2TextBox> K2TxTPageFieldProperties )
        {
            foreach ( K2TextBox k2TxTBox in K2TxTPageFieldProperties )
            {
                Shared.AddContextService( k2TxTBox, WizardHost.CurrentWizard as PropertyWizard );
                Shared.SetK2TextboxProperties( k2TxTBox, false );
                // Without a hosting Wizard, the window given to the constructor becomes each box's
                // parent window.
                if ( Wizard == null )
                {
                    k2TxTBox.ParentWindow = AvalonWindow;
                }
            }
        }

        private bool Save()
        {
            return true;
        }

    }
}
