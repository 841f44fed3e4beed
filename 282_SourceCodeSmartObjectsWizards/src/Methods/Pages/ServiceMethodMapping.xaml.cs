/*
 * Wizard page that binds one service object method to a smart object method. It lists the service
 * method's input parameters, input properties and return properties in three DataTables shown in
 * list views. Each row records what its item is bound to: a smart object property, a method
 * parameter, a system value, a literal value or a set of XML mappings. Constructors or OnActivate
 * load the service method for an existing execution block, CheckIfEditable decides whether the
 * rows may be edited, and ShowSvcProperties fills the tables. Dropping a method on the
 * ServiceMethodName field replaces the block and refills the tables, and the ribbon handlers edit
 * rows until OnDeactivate hands the page to the wizard's MapServiceMethod.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Text;
using SourceCode.Workflow.WizardFramework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.SmartObjects.Management;
using System.Data;
using SourceCode.EnvironmentSettings.Client;
using SMO = SourceCode.SmartObjects;
using VD = SourceCode.Workflow.VisualDesigners;
using C = SourceCode.SmartObjects.Wizards;
using SC = System.Collections;
using SCG = System.Collections.Generic;
using F = SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using System.CodeDom.Compiler;
using System.Drawing.Imaging;
using SourceCode.Workflow.WizardFramework.Controls;
using QueryBuilder = SourceCode.Workflow.VisualDesigners.QueryBuilder.Controls;
using SourceCode.SmartObjects.Wizards.Methods.Pages.Wizards.Method.Parameters;
using SourceCode.SmartObjects.Wizards.Methods.Resources;
using System.Windows;
using System.Windows.Media;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Authoring;
using WorkflowServiceFields = SourceCode.Workflow.Design.EnvironmentSettings;
using WorkflowField = SourceCode.Workflow.Authoring;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Wizards.Properties;
using SourceCode.Configuration;

namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
    /// <summary>
    /// Interaction logic for ServiceMethodMapping.xaml
    /// </summary>
    public partial class ServiceMethodMapping : WizardPage
    {
        /// <summary>
        /// Holds the three tables inputProps, returnProps and inputParams built by
        /// InitializeDataSet. The list views are bound to these tables, and every mapping decision
        /// on the page is made by reading and writing their cells.
        /// </summary>
        DataSet _set;
        /// <summary>
        /// When set and holding a non-zero handle, message boxes are parented to this window
        /// instead of to the wizard host.
        /// </summary>
        ModalWindow _window = null;
        SmartMethodDefinition _method;
        SmartObjectDefinition _soDef;
        /// <summary>
        /// Null means no service method is bound yet. OnDeactivate then obtains a block through
        /// _method.Map; otherwise it remaps this block.
        /// </summary>
        ExecutionBlock _currentExecBlock;
        /// <summary>
        /// The service method whose members fill the tables. It is loaded from the server, taken
        /// from a dropped field part, or taken from the execution block's stored copy when loading
        /// fails.
        /// </summary>
        ServiceObjectMethod _svcMethod;
        /// <summary>
        /// Properties created by Create All through CreateProperty. The unique-name helpers also
        /// check this list, so two new items never receive the same name. The list is passed to the
        /// Mapping and XML dialogs, and CheckForUnmappedStuff reads it.
        /// </summary>
        List<SmartPropertyDefinition> _TempProperties;
        List<SmartMethodParameterDefinition> _TempParameters;
        
        /// <summary>
        /// The list view whose selected row Assign, Clear and the dialog callbacks act on. It is
        /// set by the selection, click and double-click handlers.
        /// </summary>
        ListView _lastListViewClicked;
        /// <summary>
        /// The single-value mapping dialog while Assign_Property has it open. MapRow reads its
        /// combos, so it must still be assigned when OKClicked fires.
        /// </summary>
        Mapping _mapping;
        bool _canChangeProps;
        SourceCode.Workflow.WizardFramework.Wizard _wizard;
        /// <summary>
        /// Set by ShowSvcProperties when it adds rows for stored bindings whose service item no
        /// longer exists. CheckIfValidMappings then asks the user to confirm before leaving the
        /// page.
        /// </summary>
        bool _hasDeletedMappings = false;
        XmlPropertyMappings _xmlMapping;
        /// <summary>
        /// One table per XML-typed property or parameter, named after its system name. Each table
        /// holds the XPath rows built by WriteXmlMapping or edited in the XML dialog.
        /// </summary>
        DataSet _xmlSet;
        //Boolean to know if the creation of a smartmethod is in a editable state
        bool _editable;
        /// <summary>
        /// Set to true only by the change-method drop handler that the execution-block constructor
        /// registers.
        /// </summary>
        bool _inconsistentMethod = false;
        internal DataSet XmlSet
        {
            get { return _xmlSet; }
        }

        /// <summary>
        /// Write-only, so the host that opens this page in its own modal window can have message
        /// boxes parented there.
        /// </summary>
        internal ModalWindow Window
        {
            set { _window = value; }
        }

        /// <summary>
        /// Passed to the XML property dialog. Initialize sets it from the wizard mode, or to true
        /// when no wizard is attached yet, and OnActivate recomputes it.
        /// </summary>
        bool _isAdvancedMethodMode = false;

        /// <summary>
        /// The service method that this execution block maps to
        /// </summary>
        internal ServiceObjectMethod SvcMethod
        {
            get { return _svcMethod; }
        }
        /// <summary>
        /// Returns a boolean that states if we can change properties on a method
        /// </summary>
        internal bool CanChangeProps
        {
            get { return _canChangeProps; }
        }
        /// <summary>
        /// List of temporary parameters
        /// </summary>
        internal List<SmartMethodParameterDefinition> TempParameters
        {
            get { return _TempParameters; }
        }
        /// <summary>
        /// List of temporary properties
        /// </summary>
        internal List<SmartPropertyDefinition> TempProperties
        {
            get { return _TempProperties; }
        }
        /// <summary>
        /// The current execution block
        /// </summary>
        internal ExecutionBlock CurrentExecutionBlock
        {
            get { return _currentExecBlock; }
        }
        /// <summary>
        /// The parameters and properties datatable
        /// </summary>
        internal DataTable SvcInputProperties
        {
            // Looks the table up by name on each call, so the name must match the one used in
            // InitializeDataSet.
            get { return _set.Tables["inputProps"]; }
        }

        internal DataTable SvcReturnProperties
        {
            get { return _set.Tables["returnProps"]; }
        }

        internal DataTable SvcInputParameters
        {
            get { return _set.Tables["inputParams"]; }
        }

        internal bool Editable
        {
            get { return _editable; }
        }

        internal bool InconsistentMethod
        {
            get { return _inconsistentMethod; }
        }


        /// <summary>
        /// Builds the page for a given definition and method without a wizard reference. It points
        /// the object browser at soDef, takes the method's first execution block as current when
        /// one exists, and subscribes to drops on the method field.
        /// </summary>
        public ServiceMethodMapping(SmartObjectDefinition soDef, SmartMethodDefinition method)
        {

            // Initialize has to run first, because it creates the XAML controls and the data set
            // that every later line uses.
            Initialize();
            this.ServiceMethodName.ContextBrowserButton = this.contextdots;

            // The browser service comes from the definition's site, and setting its Context scopes
            // what the context button lists to this smart object.
            IObjectBrowserService objectBrowserService = (soDef.Site.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService);
            objectBrowserService.Context = soDef;
            this.ServiceMethodName.PluginContext = soDef;
            _soDef = soDef;
            _method = method;
            if (_soDef == null)
                _soDef = _method.SmartObjectDefinition;
            if (_method != null)
                if (_method.ExecutionBlocks.Count > 0)
                    _currentExecBlock = _method.ExecutionBlocks[0];
            this.ServiceMethodName.FieldPartFilter = new Type[] { typeof(ServiceMethodFieldPart), typeof(WorkflowServiceFields.WorkflowServiceField) };
            this.ServiceMethodName.FieldPartAdded += new FieldPartAddedHandler(ServiceMethodName_FieldPartAdded);
            this.ServiceMethodName.FieldPartFilter = new Type[] { typeof(ServiceMethodFieldPart) };
        }
        /// <summary>
        /// Used when a wizard adds a new mapping. No execution block is current, so the tables stay
        /// empty and _canChangeProps stays true until a service method is dropped.
        /// </summary>
        public ServiceMethodMapping(SourceCode.Workflow.WizardFramework.Wizard wizard, SmartObjectDefinition soDef, SmartMethodDefinition method)
        {

            Initialize();

            _soDef = soDef;
            _method = method;
            _wizard = wizard;
            this.ServiceMethodName.ContextBrowserButton = this.contextdots;

            IObjectBrowserService objectBrowserService = (soDef.Site.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService);
            objectBrowserService.Context = soDef;
            this.ServiceMethodName.PluginContext = soDef;
            this.ServiceMethodName.OverrideInfoMessage = true;
            // The field's placeholder text is replaced with the drop hint from the resources.
            this.ServiceMethodName.InfoMessage = Methods.Resources.Resource.SvcMethodDrop;
            _canChangeProps = true;
            this.ServiceMethodName.FieldPartAdded += new FieldPartAddedHandler(ServiceMethodName_FieldPartAdded);
            this.ServiceMethodName.FieldPartFilter = new Type[] { typeof(ServiceMethodFieldPart), typeof(WorkflowServiceFields.WorkflowServiceField) };
            this.ServiceMethodName.FieldPartFilter = new Type[] { typeof(ServiceMethodFieldPart) };
        }

        /// <summary>
        /// Opens the page on an existing execution block. It fetches the current service definition
        /// from the management server, decides editability, fills the tables and preloads the
        /// method field with the block's method.
        /// </summary>
        public ServiceMethodMapping(SourceCode.Workflow.WizardFramework.Wizard wizard, SmartObjectDefinition soDef, ExecutionBlock exec)
        {

            Initialize();
            _soDef = soDef;
            _method = exec.SmartMethodDefinition;
            _currentExecBlock = exec;
            _wizard = wizard;
            this.ServiceMethodName.ContextBrowserButton = this.contextdots;

            if (_currentExecBlock != null)
            {
                // A management connection is opened for the one lookup below and is closed again
                // straight after it.
                SmartObjectManagementServer management = new SmartObjectManagementServer();
                management.CreateConnection();

                EnvironmentField env = Common.InitializeEnvironment(_soDef);

                // The environment field's value is passed to Open as the connection target. It
                // comes from Common.InitializeEnvironment for this definition.
                management.Connection.Open(env.Value);
                ServiceInstance svcInstance = null;
                bool couldLoadSvcObj = true;
                try
                {
                    // Only the first service object and its first method are used, looked up by
                    // the names stored in the block. Any failure leaves couldLoadSvcObj false and
                    // _svcMethod unchanged, and InitializeMethod then falls back to the block's
                    // stored method.
                    svcInstance = ServiceInstance.Create(management.GetServiceInstanceForExtend(_currentExecBlock.ServiceInstance.Guid, _currentExecBlock.ServiceInstance.ServiceObjects[0].Name));
                    _svcMethod = svcInstance.ServiceObjects[0].Methods[_currentExecBlock.ServiceInstance.ServiceObjects[0].Methods[0].Name];
                }
                catch (Exception)
                {
                    couldLoadSvcObj = false;
                }
                management.Connection.Close();

                // The browser button is hidden first. CheckIfEditable, reached through
                // InitializeMethod, shows it again for inconsistent or unavailable methods, and
                // the visibility test below reads that result.
                this.contextdots.Visibility = System.Windows.Visibility.Collapsed;
                InitializeMethod(couldLoadSvcObj);

                // Replaces whatever the field held with one part naming the resolved method, so
                // the field displays the current binding.
                WorkflowField.K2Field field = ServiceMethodName.K2Field;
                field.Parts.Clear();
                this.ServiceMethodName.FieldPartFilter = new Type[] { typeof(ServiceMethodFieldPart) };
                ServiceMethodFieldPart part = new ServiceMethodFieldPart();
                // The part is built from _svcMethod after InitializeMethod, so it reflects any
                // replacement made by CheckIfEditable, such as an association's method.
                part.PartServiceInstance = _svcMethod.ServiceObject.ServiceInstance;
                part.ObjectName = _svcMethod.ServiceObject.Name;
                part.ObjectMethodName = _svcMethod.Name;
                field.Parts.Add(part);
                ServiceMethodName.K2Field = field;

                // Set context since method is editable
                if (this.contextdots.Visibility == System.Windows.Visibility.Visible)
                {
                    IObjectBrowserService objectBrowserService = (soDef.Site.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService);
                    objectBrowserService.Context = soDef;
                    this.ServiceMethodName.PluginContext = soDef;
                    this.ServiceMethodName.OverrideInfoMessage = true;
                    this.ServiceMethodName.InfoMessage = Methods.Resources.Resource.SvcMethodDrop;
                    _canChangeProps = true;
                    // Drops in this mode go through the change-method handler, which reopens the
                    // lists and flags _inconsistentMethod before running the common drop handler.
                    this.ServiceMethodName.FieldPartAdded += new FieldPartAddedHandler(ServiceMethodNameChangeMethod_FieldPartAdded);
                    this.ServiceMethodName.FieldPartFilter = new Type[] { typeof(ServiceMethodFieldPart), typeof(WorkflowServiceFields.WorkflowServiceField) };
                }
            }
        }
        /// <summary>
        /// Wizard activate is here
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // Recomputed here because Wizard may not have been attached yet when Initialize ran.
            _isAdvancedMethodMode = (Wizard.WizardMode == F.WizardModes.AdvanceMethodMode);

            // The method always comes from the hosting SOMethodDefaultWizard, replacing any value
            // a constructor set, and the cast assumes the host is of that type.
            _method = (base.Wizard as C.Methods.SOMethodDefaultWizard).SoMethod;
            this.ServiceMethodName.OverrideInfoMessage = true;
            this.ServiceMethodName.InfoMessage = Methods.Resources.Resource.SvcMethodDrop;

            if (_method == null)
            {
                // With no method chosen yet, the wizard is moved to its second page instead of
                // showing this one. Returning true still completes activation.
                base.Wizard.CurrentPage = base.Wizard.Pages[1];
                return true;
            }

            if (_currentExecBlock != null)
            {
                SmartObjectManagementServer management = new SmartObjectManagementServer();
                management.CreateConnection();

                //Get environment information
                EnvironmentSettingsManager esm = new EnvironmentSettingsManager(false);
                esm.InitializeSettingsManager();

                EnvironmentField env;
                try
                {
                    // If no environment can be resolved, an error is shown and activation returns
                    // true, leaving the tables as they were.
                    env = Common.InitializeEnvironment(_soDef);
                }
                catch
                {
                    // Picks the message owner in this order: the modal window if it has a handle,
                    // otherwise the wizard host. The same choice recurs in every handler below.
                    IntPtr hwnd;
                    if (_window != null && _window.WindowHandle != IntPtr.Zero)
                        hwnd = _window.WindowHandle;
                    else
                        hwnd = base.Wizard.Host.WindowHandle;
                    ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Error, Resource.ErrorHead, Resource.NoEnvironment, F.ModalWindowButtonTypes.Ok);
                    return true;
                }

                // The same management lookup as in the execution-block constructor, repeated
                // because the page may be reactivated after the block's service changed.
                management.Connection.Open(env.Value);
                ServiceInstance svcInstance = null;
                bool couldLoadSvcObj = true;
                try
                {
                    // On failure the block's stored method is used at once, so _svcMethod is never
                    // null in the lines that follow.
                    svcInstance = ServiceInstance.Create(management.GetServiceInstanceForExtend(_currentExecBlock.ServiceInstance.Guid, _currentExecBlock.ServiceInstance.ServiceObjects[0].Name));
                    _svcMethod = svcInstance.ServiceObjects[0].Methods[_currentExecBlock.ServiceInstance.ServiceObjects[0].Methods[0].Name];
                }
                catch
                {
                    couldLoadSvcObj = false; //if this fails it the svcMethod will be null
                    _svcMethod = _currentExecBlock.ServiceInstance.ServiceObjects[0].Methods[0];
                }
                management.Connection.Close();

                this.contextdots.Visibility = System.Windows.Visibility.Collapsed;

                // The field is rebuilt with a single part for the resolved method so that it shows
                // what the block is bound to.
                WorkflowField.K2Field field = ServiceMethodName.K2Field;
                field.Parts.Clear();
                ServiceMethodFieldPart part = new ServiceMethodFieldPart();
                part.PartServiceInstance = _svcMethod.ServiceObject.ServiceInstance;
                part.ObjectName = _svcMethod.ServiceObject.Name;
                part.ObjectMethodName = _svcMethod.Name;
                field.Parts.Add(part);
                ServiceMethodName.K2Field = field;

                // Set context since method is editable
                if (base.Wizard != null && _method.ExecutionBlocks.Count > 0)
                {
                    this.contextdots.Visibility = System.Windows.Visibility.Visible;
                    IObjectBrowserService objectBrowserService = ((base.Wizard as C.Methods.SOMethodDefaultWizard).SoDef.Site.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService);
                    objectBrowserService.Context = (base.Wizard as C.Methods.SOMethodDefaultWizard).SoDef;
                    this.ServiceMethodName.PluginContext = (base.Wizard as C.Methods.SOMethodDefaultWizard).SoDef;
                    this.ServiceMethodName.FieldPartFilter = new Type[] { typeof(ServiceMethodFieldPart), typeof(WorkflowServiceFields.WorkflowServiceField) };
                    // Resets the current block to the method's first block, which is the one
                    // CheckIfEditable, ShowSvcProperties and OnDeactivate's Remap act on.
                    _currentExecBlock = _method.ExecutionBlocks[0];
                }
                // Editability is decided before the tables are filled, because CheckIfEditable can
                // replace _svcMethod.
                CheckIfEditable(couldLoadSvcObj);
                ShowSvcProperties();
            }
            else
            {
                // No block yet: the browser button is shown so the user can pick a service method,
                // and the tables stay empty until a method is dropped.
                this.contextdots.Visibility = System.Windows.Visibility.Visible;
                IObjectBrowserService objectBrowserService = ((base.Wizard as C.Methods.SOMethodDefaultWizard).SoDef.Site.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService);
                objectBrowserService.Context = (base.Wizard as C.Methods.SOMethodDefaultWizard).SoDef;
                this.ServiceMethodName.PluginContext = (base.Wizard as C.Methods.SOMethodDefaultWizard).SoDef;
                this.ServiceMethodName.FieldPartFilter = new Type[] { typeof(ServiceMethodFieldPart), typeof(WorkflowServiceFields.WorkflowServiceField) };
            }
            return true;
        }
        /// <summary>
        /// Commits the page when a method is chosen and the page is editable, and returns true in
        /// every case so navigation continues. Without a current block, the block for the chosen
        /// method is obtained through _method.Map and handed to the wizard. With an existing block,
        /// it is remapped and cleared unless the method is inconsistent and no live binding
        /// remains.
        /// </summary>
        protected override bool OnDeactivate()
        {
            if (!this.ServiceMethodName.IsEmpty)
                if (_editable)
                {
                    if (_currentExecBlock == null)
                    {
                        // Map's return value is used as an index into ExecutionBlocks to get the
                        // block for the chosen service method.
                        _currentExecBlock = _method.ExecutionBlocks[_method.Map(_svcMethod)];
                        (base.Wizard as C.Methods.SOMethodDefaultWizard).MapServiceMethod(this, _currentExecBlock.Name);
                    }
                    else
                    {

                        // An inconsistent method with no current, non-deleted binding leaves the
                        // block untouched.
                        if (_svcMethod.Inconsistent == false || HasCurrentMappingsNotDeleted())
                        {
                            // Remap receives the loaded service object's version, so accepting a
                            // newer version in CheckIfEditable takes effect here. ClearMappings
                            // then empties the block before the wizard's MapServiceMethod receives
                            // this page.
                            _method.Remap(_currentExecBlock, _svcMethod.ServiceObject.Version);
                            _currentExecBlock.ClearMappings();
                            (base.Wizard as C.Methods.SOMethodDefaultWizard).MapServiceMethod(this, _currentExecBlock.Name);
                        }
                    }
                    // Runs after mapping, so IsMapped on the temporary items reflects the bindings
                    // that were just written.
                    CheckForUnmappedStuff(this.Wizard.Host.WindowHandle);
                }
            return true;
        }
        /// <summary>
        /// Pagevalidator
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            if (this.ServiceMethodName.IsEmpty)
            {
                this.ShowK2Error(ServiceMethodName, Resource.ReqError);
                return false;
            }
            if (CheckIfValidMappings() == false)
                return false;

            return true;
        }

        /// <summary>
        /// Empties and disposes the data tables, unhooks and disposes any dialog still referenced,
        /// disposes the method field and removes it from the grid. After the disposing block, every
        /// reference is cleared, even when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_set != null)
                {
                    for (int i = 0; i < _set.Tables.Count; ++i)
                    {
                        _set.Tables[i].Rows.Clear();
                        _set.Tables[i].Dispose();
                    }
                    _set.Dispose();
                }

                if (_TempProperties != null)
                {
                    for (int i = 0; i < _TempProperties.Count; ++i)
                        _TempProperties[i] = null;

                    _TempProperties.Clear();
                }

                if (_TempParameters != null)
                {
                    for (int i = 0; i < _TempParameters.Count; ++i)
                        _TempParameters[i] = null;

                    _TempParameters.Clear();
                }

                if (_mapping != null)
                {
                    // The handler is detached before disposal so that a late OKClicked cannot call
                    // MapRow on a disposed dialog.
                    _mapping.OKClicked -= new Mapping.OnOKClicked(_mapping_OKClicked);
                    _mapping.Dispose();
                }

                if (_xmlMapping != null)
                {
                    _xmlMapping.Dispose();
                }

                if (_xmlSet != null)
                {
                    for (int i = 0; i < _xmlSet.Tables.Count; ++i)
                    {
                        _xmlSet.Tables[i].Rows.Clear();
                    }
                    _xmlSet.Dispose();
                }

                if (_propertyWindow != null)
                {
                    // Both handlers attached in Assign_Property are removed, matching what that
                    // method detaches after Show.
                    _propertyWindow.OKClicked -= new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(propertyXmlWindow_OKClicked);
                    _propertyWindow.CancelClicked -= new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);
                    _propertyWindow.Dispose();
                }

                if (this.ServiceMethodName != null)
                {
                    this.ServiceMethodName.Dispose();
                    if (this.mainGrid != null)
                    {
                        // The field is removed from mainGrid after its own Dispose so the grid no
                        // longer holds it.
                        this.mainGrid.Children.Remove(this.ServiceMethodName);
                    }
                }
            }
            this.ServiceMethodName = null;
            _window = null;
            _wizard = null;
            _method = null;
            _soDef = null;
            _currentExecBlock = null;
            _svcMethod = null;
            _lastListViewClicked = null;
            _set = null;
            _TempParameters = null;
            _TempProperties = null;
            _mapping = null;
            _xmlMapping = null;
            _xmlSet = null;
            _propertyWindow = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns false at the first required input property not marked deleted, or the first
        /// required parameter, whose propboundtotype is empty, and names that item in an error. The
        /// flags were stored from bool values and are compared as the text "True". If rows for
        /// removed bindings exist, the user must also confirm that they will be dropped; answering
        /// No keeps the page.
        /// </summary>
        internal bool CheckIfValidMappings()
        {
            // First we look to see if all required mappings are there
            IntPtr hwnd;
            if (_window != null && _window.WindowHandle != IntPtr.Zero)
                hwnd = _window.WindowHandle;
            else
                hwnd = base.Wizard.Host.WindowHandle;
            for (int i = 0; i < _set.Tables["inputProps"].Rows.Count; ++i)
            {
                if (_set.Tables["inputProps"].Rows[i]["isrequired"].ToString() == "True" && _set.Tables["inputProps"].Rows[i]["isdeleted"].ToString() != "True" && String.IsNullOrEmpty(_set.Tables["inputProps"].Rows[i]["propboundtotype"].ToString()))
                {
                    //This property is required and cannot be bound to anything
                    ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Error, Resource.ErrorHead, String.Format(Resource.InvalidMethodMapping, _set.Tables["inputProps"].Rows[i]["propname"].ToString()), F.ModalWindowButtonTypes.Ok);
                    return false;
                }
            }
            // Unlike the input-property check, this loop does not test isdeleted.
            for (int i = 0; i < _set.Tables["inputParams"].Rows.Count; ++i)
            {
                if (_set.Tables["inputParams"].Rows[i]["isrequiredP"].ToString() == "True" && String.IsNullOrEmpty(_set.Tables["inputParams"].Rows[i]["propboundtotype"].ToString()))
                {
                    //This parameter is required and cannot be bound to anything
                    ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Error, Resource.ErrorHead, String.Format(Resource.InvalidMethodMapping, _set.Tables["inputParams"].Rows[i]["propname"].ToString()), F.ModalWindowButtonTypes.Ok);
                    return false;
                }
            }
            //Also the old deleted ones need to be deleted
            if (_hasDeletedMappings)
            {
                // if some are deleted we want to ask is the user wants to delete them
                if (ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Warning, Resource.WarningHead, Resource.DeleteInvalidPropertyMethodMapping,
                    F.ModalWindowButtonTypes.Yes, F.ModalWindowButtonTypes.No) == F.ModalWindowButtonTypes.Yes)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The shared tail of loading a method. It falls back to the block's stored method when
        /// nothing was loaded, decides editability only when a block exists, and then refills the
        /// tables. The fallback reads _currentExecBlock, so a block must be current whenever
        /// _svcMethod is null.
        /// </summary>
        internal void InitializeMethod(bool couldLoadSvcMethod)
        {
            if (_svcMethod == null)
                _svcMethod = _currentExecBlock.ServiceInstance.ServiceObjects[0].Methods[0];
            if (_currentExecBlock != null)
                CheckIfEditable(couldLoadSvcMethod);
            ShowSvcProperties();
        }

        /// <summary>
        /// Common constructor setup. Every ribbon button starts disabled with its dimmed image, and
        /// ShowSvcProperties and the selection handler enable them later.
        /// </summary>
        private void Initialize()
        {
            InitializeComponent();
            // The data set has to exist before the lists' DataContext is set inside
            // InitializeDataSet.
            InitializeDataSet();

            this.PageHelpIndex = "42005";

            _editable = true;
            // The XML table set and both temporary lists start empty, and ShowMapping,
            // Assign_Property and CreateAll fill them later.
            _xmlSet = new DataSet();
            _TempParameters = new List<SmartMethodParameterDefinition>();
            _TempProperties = new List<SmartPropertyDefinition>();

            this.AssignImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.AddDim, ImageFormat.Gif);
            this.ClearImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
            ClearButton.IsEnabled = false;
            AssignButton.IsEnabled = false;
            this.ClearAllImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
            ClearAllButton.IsEnabled = false;
            this.CreateAllImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.CreateAllDim, ImageFormat.Gif);
            CreateAllButton.IsEnabled = false;
            this.AutoMapImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.AutomapDim, ImageFormat.Gif);
            AutoMapButton.IsEnabled = false;

            this.ServiceMethod.Text = Methods.Resources.Resource.ServiceMethod;
            base.TitleBarContent = Methods.Resources.Resource.addSvcMethodTitle;
            base.InfoBarContent = Methods.Resources.Resource.ServiceMethodMappingInfo;

            // Assumes each list view has a GridView whose first three columns are name, type and
            // bound-to, in that order.
            GridView view = this.InputPropertyList.View as GridView;
            view.Columns[0].Header = Resource.PropInputHeading;
            view.Columns[1].Header = Resource.PropTypeHeading;
            view.Columns[2].Header = Resource.PropBoundToHeading;

            GridView view2 = ReturnPropertyList.View as GridView;
            view2.Columns[0].Header = Resource.PropReturnHeading;
            view2.Columns[1].Header = Resource.PropTypeHeading;
            view2.Columns[2].Header = Resource.PropBoundToHeading;

            GridView view3 = this.ParameterList.View as GridView;
            view3.Columns[0].Header = Resource.ParamHeading;
            view3.Columns[1].Header = Resource.PropTypeHeading;
            view3.Columns[2].Header = Resource.PropBoundToHeading;

            this.PropAssign.Content = Resource.PropAssign;
            this.PropClear.Content = Resource.PropClear;
            this.PropClearAll.Content = Resource.PropClearAll;
            this.PropCreateAll.Content = Resource.PropCreateAll;
            this.PropAutoMap.Content = Resource.PropAutoMap;
            this.ServiceMethodName.OverrideInfoMessage = true;
            //drag and drop handling
            this.ServiceMethodName.AllowDrop = true;
            // Users cannot type into the method field. One method part has to come from a drag and
            // drop or from the browser button.
            this.ServiceMethodName.AllowUserInput = false;
            this.ServiceMethodName.SingleField = true;
            this.ServiceMethodName.InfoMessage = Methods.Resources.Resource.SvcMethodDrop;

            // Wizard is usually not attached yet during construction, so advanced mode is assumed
            // until OnActivate reads the real mode.
            if (Wizard != null)
                this._isAdvancedMethodMode = (Wizard.WizardMode == F.WizardModes.AdvanceMethodMode);
            else
                this._isAdvancedMethodMode = true;
        }
        /// <summary>
        /// Columns are added without a data type, so every cell is a string. Assigning true stores
        /// "True", and a cell never assigned holds DBNull, whose ToString gives an empty string.
        /// Only returnProps lacks a required flag, and the parameter table names its flag
        /// isrequiredP. The list views get the tables as DataContext, so row edits show at once.
        /// </summary>
        private void InitializeDataSet()
        {
            _set = new DataSet();
            DataTable table = new System.Data.DataTable("inputProps");
            table.Columns.Add("isrequired");
            table.Columns.Add("star");
            table.Columns.Add("isdeleted");
            table.Columns.Add("propname");
            table.Columns.Add("propsystemname");
            table.Columns.Add("proptype");
            table.Columns.Add("propboundtotypedisplay");
            table.Columns.Add("propboundtotype");
            table.Columns.Add("propboundtoname");
            table.Columns.Add("propboundtosystemname");
            table.Columns.Add("boundtosodef");
            _set.Tables.Add(table);

            table = new System.Data.DataTable("returnProps");
            table.Columns.Add("propname");
            table.Columns.Add("star");
            table.Columns.Add("isdeleted");
            table.Columns.Add("propsystemname");
            table.Columns.Add("proptype");
            table.Columns.Add("propboundtotypedisplay");
            table.Columns.Add("propboundtotype");
            table.Columns.Add("propboundtoname");
            table.Columns.Add("propboundtosystemname");
            table.Columns.Add("boundtosodef");
            _set.Tables.Add(table);

            table = new System.Data.DataTable("inputParams");
            table.Columns.Add("isrequiredP");
            table.Columns.Add("star");
            table.Columns.Add("isdeleted");
            table.Columns.Add("propname");
            table.Columns.Add("propsystemname");
            table.Columns.Add("proptype");
            table.Columns.Add("propboundtotypedisplay");
            table.Columns.Add("propboundtotype");
            table.Columns.Add("propboundtoname");
            table.Columns.Add("propboundtosystemname");
            table.Columns.Add("boundtosodef");
            _set.Tables.Add(table);

            // These bindings tie the three XAML lists to the tables. Later code only edits rows
            // and never rebinds.
            InputPropertyList.DataContext = _set.Tables["inputProps"];
            ParameterList.DataContext = _set.Tables["inputParams"];
            ReturnPropertyList.DataContext = _set.Tables["returnProps"];
        }
        /// <summary>
        /// Decides whether the current block can be remapped, and sets _editable, _canChangeProps,
        /// the ribbon, the explanation border and the list area to match. The checks run in order
        /// and the first that applies returns: the object's default base service method, an
        /// inconsistent method, a method the server could not return, and a version mismatch the
        /// user may accept. Callers fill the tables afterwards, because several branches replace
        /// _svcMethod.
        /// </summary>
        private void CheckIfEditable(bool couldLoadSvcObj)
        {
            
            IntPtr hwnd;
            if (_window != null && _window.WindowHandle != IntPtr.Zero)
                hwnd = _window.WindowHandle;
            else if (_wizard != null)
                hwnd = _wizard.Host.WindowHandle;
            else
            {
                // The fallback uses the page's own Wizard when neither a modal window nor a wizard
                // was passed to a constructor.
                hwnd = base.Wizard.Host.WindowHandle;
            }

            // The block counts as the object's base method only when the instance GUID and the
            // first service object's name both match the extendible definition's base.
            if (_soDef.IsExtendible && _currentExecBlock.ServiceInstance.Guid == _soDef.GetBaseServiceInstanceGuid()
                && _currentExecBlock.ServiceInstance.ServiceObjects[0].Name == _soDef.GetBaseServiceObjectName())
            {
                // The configured setting is parsed with the Guid constructor, so it must hold a
                // valid GUID string.
                if (_currentExecBlock.ServiceInstance.Guid.Equals(new Guid(ConfigurationManager.Settings["SmartObject Default ServiceInstance GUID"].Value)))
                {
                    //The SmartBox method cannot be edited
                    _canChangeProps = false;
                    MappingRibbon.Visibility = Visibility.Collapsed;

                    CannotEditReason.Text = Resource.CannotEditSmartBoxMethod;
                    CannotEditBorder.Visibility = Visibility.Visible;
                    ListsGridBorder.Visibility = Visibility.Hidden;

                    // The block's stored method replaces any loaded one, so the read-only tables
                    // show what the block holds.
                    _svcMethod = _currentExecBlock.ServiceInstance.ServiceObjects[0].Methods[0];
                    _editable = false;
                    this.contextdots.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
            }

            // For an inconsistent method, _canChangeProps is false while _editable stays true, so
            // OnDeactivate still commits whatever replacement method is dropped.
            if (_svcMethod.Inconsistent == true)
            {
                //This method cannot be edited, its inconsistent
                _canChangeProps = false;
                MappingRibbon.Visibility = Visibility.Collapsed;
                CannotEditReason.Text = Resource.CannotEditInconsistentMethod;
                CannotEditBorder.Visibility = Visibility.Visible;
                this.contextdots.Visibility = System.Windows.Visibility.Visible;
                ListsGridBorder.Visibility = Visibility.Hidden;
                //allow the user to choose a new method
                _editable = true;

                return;
            }
            else
            {
                // When the server lookup failed, the block may belong to an association. Its
                // service object is matched by name, its method by the block's first method name,
                // and the first matching association wins.
                if (couldLoadSvcObj == false)
                {
                    bool foundIt = false;
                    for (int i = 0; i < _soDef.Associations.Count; ++i)
                    {
                        if (_soDef.Associations[i].AssociationServiceObject != null)
                        {
                            if (_soDef.Associations[i].AssociationServiceObject.Name == _currentExecBlock.ServiceInstance.ServiceObjects[0].Name)
                            {
                                // The association's method replaces _svcMethod, so the tables list
                                // that method's members rather than the block's copy.
                                _svcMethod = _soDef.Associations[i].AssociationServiceObject.Methods[_currentExecBlock.ServiceInstance.ServiceObjects[0].Methods[0].Name];
                                //This method cannot be edited, its an assoc method
                                _canChangeProps = false;
                                MappingRibbon.Visibility = Visibility.Collapsed;
                                CannotEditReason.Text = String.Format(Resource.CannotEditAssocMethod, _soDef.Associations[i].Metadata.DisplayName);
                                CannotEditBorder.Visibility = Visibility.Visible;
                                ListsGridBorder.Visibility = Visibility.Hidden;
                                _editable = false;
                                foundIt = true;
                                this.contextdots.Visibility = System.Windows.Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                    if (foundIt == false)
                    {
                        // Instance, object and method display names fill the message. An empty
                        // display name is replaced by the system name followed by the
                        // SystemNameText resource.
                        F.ModalWindowButtonTypes[] buttons = new F.ModalWindowButtonTypes[1];
                        buttons[0] = F.ModalWindowButtonTypes.Ok;
                        string[] names = new string[3];
                        names[0] = _currentExecBlock.ServiceInstance.Metadata.DisplayName;
                        names[1] = _currentExecBlock.ServiceInstance.ServiceObjects[0].Metadata.DisplayName;
                        names[2] = _currentExecBlock.ServiceInstance.ServiceObjects[0].Methods[0].Metadata.DisplayName;
                        if (string.IsNullOrEmpty(names[0]))
                        {
                            names[0] = _currentExecBlock.ServiceInstance.Name + Resource.SystemNameText;
                        }
                        if (string.IsNullOrEmpty(names[1]))
                        {
                            names[1] = _currentExecBlock.ServiceInstance.ServiceObjects[0].Name + Resource.SystemNameText;
                        }
                        if (string.IsNullOrEmpty(names[2]))
                        {
                            names[2] = _currentExecBlock.ServiceInstance.ServiceObjects[0].Methods[0].Name + Resource.SystemNameText;
                        }

                        ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Error, Resource.ErrorHead, String.Format(Resource.CouldNotFindSvcMethodMessage, names), buttons);
                        _canChangeProps = false;
                        MappingRibbon.Visibility = Visibility.Collapsed;
                        CannotEditReason.Text = Resource.CannotEditUnavailableMethod;
                        CannotEditBorder.Visibility = Visibility.Visible;
                        ListsGridBorder.Visibility = Visibility.Hidden;
                        _editable = false;
                        // Unlike the association case, the browser button stays visible, so the
                        // user can pick another method for this block.
                        this.contextdots.Visibility = System.Windows.Visibility.Visible;
                        return;
                    }
                }
                else
                {
                    // The server returned a definition whose version differs from the one saved in
                    // the block. Yes accepts it and keeps the page editable, and No locks the
                    // page.
                    if (_currentExecBlock.ServiceInstance.ServiceObjects[0].Version != _svcMethod.ServiceObject.Version)
                    {
                        //This method has another version number than the executionblock
                        //cannot changed this (unless service object is updated)
                        F.ModalWindowButtonTypes[] buttons = new F.ModalWindowButtonTypes[2];
                        buttons[0] = F.ModalWindowButtonTypes.Yes;
                        buttons[1] = F.ModalWindowButtonTypes.No;

                        if (ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Warning, Resource.WarningHead, Resource.VersionMethodMessage, buttons) == F.ModalWindowButtonTypes.No)
                        {
                            _canChangeProps = false;
                            MappingRibbon.Visibility = Visibility.Collapsed;
                            CannotEditReason.Text = Resource.CannotEditWrongVersionMethod;
                            CannotEditBorder.Visibility = Visibility.Visible;
                            ListsGridBorder.Visibility = Visibility.Hidden;
                            _editable = false;
                            return;
                        }
                        else
                        {
                            _editable = true;
                            _canChangeProps = true;
                            MappingRibbon.Visibility = Visibility.Visible;
                            CannotEditBorder.Visibility = Visibility.Collapsed;
                            ListsGridBorder.Visibility = Visibility.Visible;
                            return;
                        }
                    }

                    //This method can be edited
                    _editable = true;
                    _canChangeProps = true;
                    MappingRibbon.Visibility = Visibility.Visible;
                    CannotEditBorder.Visibility = Visibility.Collapsed;
                    ListsGridBorder.Visibility = Visibility.Visible;
                }
            }
        }
        private void ShowSvcProperties()
        {
            bool doneSomeMapping = false;
            ServiceObjectPropertyCollection propCollection = null;
            ServiceObjectMethodParameterCollection paramCollection = null;
            if (_currentExecBlock != null)
            {
                propCollection = _currentExecBlock.ServiceInstance.ServiceObjects[0].Properties;
                paramCollection = _currentExecBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters;
            }
            //make sure all tables are cleared before we show the properties
            _set.Tables["inputParams"].Clear();
            _set.Tables["inputProps"].Clear();
            _set.Tables["returnProps"].Clear();

            //First the input parameters
            if (_svcMethod.Inconsistent == false)
            {
                // Parameters come first, matching grid row 0 set further down.
                for (int i = 0; i < _svcMethod.Parameters.Count; ++i)
                {
                    DataRow row = _set.Tables["inputParams"].NewRow();
                    row["propsystemname"] = _svcMethod.Parameters[i].Name;
                    if (_svcMethod.Parameters[i].IsRequired)
                        row["star"] = "*";
                    else
                        row["star"] = " ";
                    row["propname"] = _svcMethod.Parameters[i].Metadata.DisplayName;
                    row["isrequiredP"] = _svcMethod.Parameters[i].IsRequired;
                    row["proptype"] = _svcMethod.Parameters[i].Type.ToString();
                    if (_currentExecBlock != null)
                    {
                        // A stored parameter with the same system name supplies the row's current
                        // binding.
                        if (paramCollection.Contains(_svcMethod.Parameters[i].Name))
                        {
                            ShowMapping(row, paramCollection[paramCollection.GetIndexByName(_svcMethod.Parameters[i].Name)]);
                            doneSomeMapping = true;
                        }
                    }
                    _set.Tables["inputParams"].Rows.Add(row);
                }
                //First the input props
                for (int i = 0; i < _svcMethod.InputProperties.Count; ++i)
                {
                    DataRow row = _set.Tables["inputProps"].NewRow();
                    row["propsystemname"] = _svcMethod.InputProperties[i].Name;
                    // Whether an input property is required comes from the method's validation
                    // list, not from a flag on the property itself.
                    if (_svcMethod.Validation.RequiredProperties.Contains(_svcMethod.InputProperties[i]))
                    {
                        row["star"] = "*";
                        row["propname"] = _svcMethod.InputProperties[i].Metadata.DisplayName;
                    }
                    else
                    {
                        row["star"] = " ";
                        row["propname"] = _svcMethod.InputProperties[i].Metadata.DisplayName;
                    }
                    // Stored as "True" or "False" text. CheckIfValidMappings compares against
                    // "True".
                    row["isrequired"] = _svcMethod.Validation.RequiredProperties.Contains(_svcMethod.InputProperties[i]);
                    row["proptype"] = _svcMethod.InputProperties[i].Type.ToString();
                    if (_currentExecBlock != null)
                    {
                        if (propCollection.Contains(_svcMethod.InputProperties[i].Name))
                        {
                            ShowMapping(row, propCollection[propCollection.GetIndexByName(_svcMethod.InputProperties[i].Name)]);
                            doneSomeMapping = true;
                        }
                    }
                    _set.Tables["inputProps"].Rows.Add(row);
                }
                // propCollection is null only when no block is current, and then no stored
                // bindings exist to check.
                if (propCollection != null)
                {
                    for (int i = 0; i < propCollection.Count; ++i)
                    {
                        // Compares against the whole service object's property list, not only the
                        // method's inputs, so that stored bindings whose property was removed from
                        // the service are detected.
                        if (_svcMethod.ServiceObject.Properties.Contains(propCollection[i].Name) == false)
                        {
                            DataRow row = _set.Tables["inputProps"].NewRow();
                            row["propsystemname"] = propCollection[i].Name;
                            row["star"] = " ";
                            row["propname"] = propCollection[i].Metadata.DisplayName;
                            row["isrequired"] = true;
                            row["proptype"] = propCollection[i].Type.ToString();
                            // The deleted flag keeps the row out of Auto Map and Create All.
                            // CheckIfValidMappings skips it as a required property but, through
                            // _hasDeletedMappings, asks for confirmation.
                            row["isdeleted"] = true;
                            ShowMapping(row, propCollection[i]);
                            _set.Tables["inputProps"].Rows.Add(row);
                            _hasDeletedMappings = true;
                            doneSomeMapping = true;
                        }
                    }
                }
                //First the output props
                for (int i = 0; i < _svcMethod.ReturnProperties.Count; ++i)
                {
                    DataRow row = _set.Tables["returnProps"].NewRow();
                    row["propsystemname"] = _svcMethod.ReturnProperties[i].Name;
                    row["propname"] = _svcMethod.ReturnProperties[i].Metadata.DisplayName;
                    row["proptype"] = _svcMethod.ReturnProperties[i].Type.ToString();
                    if (_currentExecBlock != null)
                    {

                        // A return property that is also an input finds the same stored property,
                        // so both rows show one binding. The Assign, Clear and XML handlers keep
                        // such pairs in step by system name.
                        if (propCollection.Contains(_svcMethod.ReturnProperties[i].Name))
                        {
                            ShowMapping(row, propCollection[propCollection.GetIndexByName(_svcMethod.ReturnProperties[i].Name)]);
                            doneSomeMapping = true;
                        }
                    }
                    _set.Tables["returnProps"].Rows.Add(row);
                }
                // Each of the three grid rows gets a third of the space when its list has items
                // and collapses to zero height otherwise. For example, 2 parameters, 3 inputs and
                // no return properties show rows 0 and 1 side by side and hide row 2.
                if (_svcMethod.Parameters.Count > 0)
                    this.ListsGrid.RowDefinitions[0].Height = new GridLength(0.33, GridUnitType.Star);
                else
                    this.ListsGrid.RowDefinitions[0].Height = new GridLength(0);
                if (_svcMethod.InputProperties.Count > 0)
                    this.ListsGrid.RowDefinitions[1].Height = new GridLength(0.33, GridUnitType.Star);
                else
                    this.ListsGrid.RowDefinitions[1].Height = new GridLength(0);
                if (_svcMethod.ReturnProperties.Count > 0)
                    this.ListsGrid.RowDefinitions[2].Height = new GridLength(0.33, GridUnitType.Star);
                else
                    this.ListsGrid.RowDefinitions[2].Height = new GridLength(0);
            }
            else
            {
                // For an inconsistent method, the input-property row is always shown and the
                // return row always hidden, because every service object property is listed as an
                // input.
                if (_svcMethod.Parameters.Count > 0)
                    this.ListsGrid.RowDefinitions[0].Height = new GridLength(0.33, GridUnitType.Star);
                else
                    this.ListsGrid.RowDefinitions[0].Height = new GridLength(0);
                this.ListsGrid.RowDefinitions[1].Height = new GridLength(0.33, GridUnitType.Star);
                this.ListsGrid.RowDefinitions[2].Height = new GridLength(0);
                //First the input parameters
                for (int i = 0; i < _svcMethod.Parameters.Count; ++i)
                {
                    DataRow row = _set.Tables["inputParams"].NewRow();
                    // This loop runs once per method parameter and reads that parameter.
                    row["propsystemname"] = _svcMethod.Parameters[i].Name;
                    row["star"] = " ";
                    row["propname"] = _svcMethod.Parameters[i].Metadata.DisplayName;
                    row["isrequiredP"] = true;
                    row["proptype"] = _svcMethod.Parameters[i].Type.ToString();
                    row["isdeleted"] = true;
                    ShowMapping(row, _svcMethod.Parameters[i]);
                    _set.Tables["inputParams"].Rows.Add(row);
                    _hasDeletedMappings = true;
                    doneSomeMapping = true;

                }
                //First the input props
                for (int i = 0; i < _svcMethod.ServiceObject.Properties.Count; ++i)
                {
                    DataRow row = _set.Tables["inputProps"].NewRow();
                    row["propsystemname"] = _svcMethod.ServiceObject.Properties[i].Name;
                    row["star"] = " ";
                    row["propname"] = _svcMethod.ServiceObject.Properties[i].Metadata.DisplayName;
                    row["isrequired"] = true;
                    row["proptype"] = _svcMethod.ServiceObject.Properties[i].Type.ToString();
                    row["isdeleted"] = true;
                    ShowMapping(row, _svcMethod.ServiceObject.Properties[i]);
                    _set.Tables["inputProps"].Rows.Add(row);
                    _hasDeletedMappings = true;
                    doneSomeMapping = true;
                }
            }
            // Auto Map and Create All become available once a method is shown, even when the
            // tables are empty.
            AutoMapButton.IsEnabled = true;
            AutoMapImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.Automap, ImageFormat.Gif);
            CreateAllImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.CreateAll, ImageFormat.Gif);
            CreateAllButton.IsEnabled = true;
            // Clear All is enabled only when at least one stored binding was shown. Otherwise it
            // keeps the state it had before.
            if (doneSomeMapping)
            {
                ClearAllImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
                ClearAllButton.IsEnabled = true;
            }
        }
        /// <summary>
        /// Shows the mapping if a mapping is found on a DataRow
        /// </summary>
        /// <param name="row"></param>
        /// <param name="propParam"></param>
        private void ShowMapping(DataRow row, F.PersistableObject propParam)
        {
            ServiceObjectProperty svcProp = null;
            ServiceObjectMethodParameter svcParam = null;

            // The argument is cast to all four kinds. The XML kinds are handled first, and the
            // plain property and parameter kinds only when neither XML cast succeeded.
            SMO.Authoring.XmlServiceObjectProperty xmlSVcProp = propParam as SMO.Authoring.XmlServiceObjectProperty;
            SMO.Authoring.XmlServiceObjectMethodParameter xmlSvcParam = propParam as SMO.Authoring.XmlServiceObjectMethodParameter;
            svcProp = propParam as ServiceObjectProperty;
            svcParam = propParam as ServiceObjectMethodParameter;
            if (xmlSVcProp == null && xmlSvcParam == null)
            {
                if (svcProp != null)
                {
                    if (svcProp.Map != null)
                    {
                        // propboundtotype holds the enum name Property, Parameter, System or
                        // Value, the same text MapRow and AutoMapSingle write. The display columns
                        // depend on the type: property and parameter names are looked up on _soDef
                        // or _method, system names go through Common.GetSystemMappingDisplayName,
                        // and values show the literal.
                        row["propboundtotype"] = svcProp.Map.MappingType.ToString();
                        row["propboundtosystemname"] = svcProp.Map.Name;
                        if (svcProp.Map.MappingType == PropertyMappingType.Property)
                        {
                            // The lookup by the mapped name requires that the bound smart object
                            // property still exists on _soDef.
                            row["propboundtoname"] = _soDef.Properties[svcProp.Map.Name].Metadata.DisplayName;
                            row["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                            row["propboundtotypedisplay"] = Resource.MappingProperty;
                        }
                        else if (svcProp.Map.MappingType == PropertyMappingType.Parameter)
                        {
                            row["propboundtoname"] = _method.Parameters[svcProp.Map.Name].Metadata.DisplayName;
                            row["boundtosodef"] = _method.Metadata.DisplayName + ": ";
                            row["propboundtotypedisplay"] = Resource.MappingParameter;
                        }
                        else if (svcProp.Map.MappingType == PropertyMappingType.System)
                        {
                            row["propboundtoname"] = Common.GetSystemMappingDisplayName(svcProp.Map.Name);
                            row["propboundtotypedisplay"] = Resource.MappingSystem;
                            row["boundtosodef"] = Resource.SystemName + " ";
                        }
                        else if (svcProp.Map.MappingType == PropertyMappingType.Value)
                        {
                            row["propboundtoname"] = svcProp.Map.Name;
                            row["propboundtotypedisplay"] = Resource.MappingValue;
                            row["boundtosodef"] = Resource.ValueName + " ";
                        }
                    }
                }
                else if (svcParam != null)
                {
                    // Same rules as for properties above, applied to a method parameter's Map.
                    if (svcParam.Map != null)
                    {
                        row["propboundtotype"] = svcParam.Map.MappingType.ToString();
                        row["propboundtosystemname"] = svcParam.Map.Name;
                        if (svcParam.Map.MappingType == PropertyMappingType.Property)
                        {
                            row["propboundtoname"] = _soDef.Properties[svcParam.Map.Name].Metadata.DisplayName;
                            row["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                            row["propboundtotypedisplay"] = Resource.MappingProperty;
                        }
                        else if (svcParam.Map.MappingType == PropertyMappingType.Parameter)
                        {
                            row["propboundtoname"] = _method.Parameters[svcParam.Map.Name].Metadata.DisplayName;
                            row["boundtosodef"] = _method.Metadata.DisplayName + ": ";
                            row["propboundtotypedisplay"] = Resource.MappingParameter;
                        }
                        else if (svcParam.Map.MappingType == PropertyMappingType.System)
                        {
                            row["propboundtoname"] = Common.GetSystemMappingDisplayName(svcParam.Map.Name);
                            row["propboundtotypedisplay"] = Resource.MappingSystem;
                            row["boundtosodef"] = Resource.SystemName + " ";
                        }
                        else if (svcParam.Map.MappingType == PropertyMappingType.Value)
                        {
                            row["propboundtoname"] = svcParam.Map.Name;
                            row["propboundtotypedisplay"] = Resource.MappingValue;
                            row["boundtosodef"] = Resource.ValueName + " ";
                        }
                    }
                }
            }
            else if (xmlSVcProp != null)
            {
                // An XML property with at least one mapping is shown with the type "xml", and its
                // XPath rows are loaded into the _xmlSet table named after the property. An XML
                // property with no mappings leaves the row unbound.
                if (xmlSVcProp.Mappings.Count > 0)
                {
                    row["propboundtotype"] =  "xml";
                    row["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                    row["propboundtotypedisplay"] =Resource.MappingXml;
                    row["propboundtoname"] = Resource.MappingXml;
                    //We need to create a table for this prop
                    DataTable xmlTable = new DataTable(xmlSVcProp.Name);
                    // An existing table is cleared and reused, so repeated calls do not duplicate
                    // rows. In that case the DataTable created above is not used.
                    if (!_xmlSet.Tables.Contains(xmlSVcProp.Name))
                    {
                        _xmlSet.Tables.Add(xmlTable);
                        xmlTable.Columns.Add("isdeleted");
                        xmlTable.Columns.Add("propname");
                        xmlTable.Columns.Add("propsystemname");
                        xmlTable.Columns.Add("propboundtoname");
                        xmlTable.Columns.Add("propboundtosystemname");
                        xmlTable.Columns.Add("boundtosodef");
                        xmlTable.Columns.Add("xmlmappingtype");
                    }
                    else
                    {
                        xmlTable = _xmlSet.Tables[xmlSVcProp.Name];
                        xmlTable.Clear();
                    }

                    // One row per stored mapping, filled by WriteXmlMapping.
                    for (int i = 0; i < xmlSVcProp.Mappings.Count; ++i)
                    {
                        DataRow xmlRow = xmlTable.NewRow();
                        WriteXmlMapping(xmlSVcProp.Mappings[i], xmlRow);
                        xmlTable.Rows.Add(xmlRow);
                    }
                }
            }
            else if (xmlSvcParam != null && xmlSvcParam.Mappings.Count > 0)
            {
                row["propboundtotype"] =  "xml";
                row["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                row["propboundtotypedisplay"] =Resource.MappingXml;
                row["propboundtoname"] = Resource.MappingXml;

                //We need to create a table for this prop
                DataTable xmlTable = new DataTable(xmlSvcParam.Name);
                if (!_xmlSet.Tables.Contains(xmlSvcParam.Name))
                {
                    _xmlSet.Tables.Add(xmlTable);
                    xmlTable.Columns.Add("isdeleted");
                    xmlTable.Columns.Add("propname");
                    xmlTable.Columns.Add("propsystemname");
                    xmlTable.Columns.Add("propboundtoname");
                    xmlTable.Columns.Add("propboundtosystemname");
                    xmlTable.Columns.Add("boundtosodef");
                    xmlTable.Columns.Add("xmlmappingtype");
                }
                else
                {
                    xmlTable = _xmlSet.Tables[xmlSvcParam.Name];
                    xmlTable.Clear();
                }

                    for (int i = 0; i < xmlSvcParam.Mappings.Count; ++i)
                    {
                        DataRow xmlRow = xmlTable.NewRow();
                        WriteXmlMapping(xmlSvcParam.Mappings[i], xmlRow);
                        xmlTable.Rows.Add(xmlRow);
                    }
            }
        }
        /// <summary>
        /// Turns an XPath into a dotted display name. For example, "/Root/Item/text()" loses its
        /// first character to "Root/Item/text()", is cut before "/text()" to "Root/Item", and
        /// becomes "Root.Item". The full XPath stays in propsystemname.
        /// </summary>
        private void WriteXmlMapping(SourceCode.SmartObjects.Authoring.Mapping mapping, DataRow row)
        {
            row["propsystemname"] = mapping.XPath;
            string name = mapping.XPath;
            name = name.Substring(1, name.Length - 1);
            // Remove starts one character before "text()" so that the preceding slash goes as
            // well.
            if (name.IndexOf("text()") > -1)
            {
                name = name.Remove(name.IndexOf("text()") - 1);
            }
            name = name.Replace('/', '.');
            row["propname"] = name;
            row["xmlmappingtype"] = mapping.XmlMappingType.ToString();
            // Switches on the enum's name. Property and Parameter rows show the bound item's
            // display name, while System and Value rows show the raw name. Property lookups use
            // the method's own SmartObjectDefinition rather than _soDef.
            switch (mapping.MappingType.ToString())
            {
                case "Property":
                    row["propboundtosystemname"] = mapping.Name;
                    row["propboundtoname"] = _method.SmartObjectDefinition.Properties[mapping.Name].Metadata.DisplayName;
                    row["boundtosodef"] = _method.SmartObjectDefinition.Metadata.DisplayName + ": ";
                    break;
                case "Parameter":
                    row["propboundtosystemname"] = mapping.Name;
                    row["propboundtoname"] = _method.Parameters[mapping.Name].Metadata.DisplayName;
                    row["boundtosodef"] = _method.Metadata.DisplayName + ": ";
                    break;
                case "System":
                    row["propboundtosystemname"] = mapping.Name;
                    row["propboundtoname"] = mapping.Name;
                    break;
                case "Value":
                    row["propboundtosystemname"] = mapping.Name;
                    row["propboundtoname"] = mapping.Name;
                    break;
            }

        }
        /// <summary>
        /// This method is only meant for AutoMapping
        /// </summary>
        /// <param name="prop"></param>
        private bool AutoMapSingle(DataRow row, F.PersistableObject propParam, bool overrideMappings)
        {
            // Binds a row by case-insensitive display name. A service property is bound to the
            // smart object property with the same display name, and anything else to the method
            // parameter with the same display name. XML properties are left alone. Returns true
            // when the row was changed.
            bool changedMapping = false;
            if (propParam is SMO.Authoring.XmlServiceObjectProperty == false)
            {
                ServiceObjectProperty svcProp = propParam as ServiceObjectProperty;
                ServiceObjectMethodParameter svcParam = propParam as ServiceObjectMethodParameter;

                if (svcProp != null)
                {
                    for (int i = 0; i < _soDef.Properties.Count; ++i)
                    {
                        SmartPropertyDefinition soProp = _soDef.Properties[i];
                        if (String.Compare(soProp.Metadata.DisplayName, svcProp.Metadata.DisplayName, true) == 0)
                        {
                            // An existing binding is kept unless overrideMappings is true. The
                            // loop does not stop at a match, so when several names compare equal
                            // the first wins without override and the last wins with it.
                            if (String.IsNullOrEmpty(row["propboundtotype"].ToString()) || overrideMappings)
                            {
                                row["propboundtotype"] = PropertyMappingType.Property.ToString();
                                row["propboundtosystemname"] = soProp.Name;
                                row["propboundtoname"] = soProp.Metadata.DisplayName;
                                row["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                                row["propboundtotypedisplay"] = Resource.MappingProperty;
                                changedMapping = true;
                            }
                        }
                    }
                }
                else
                {
                    // Non-property items are treated as parameters and matched against the smart
                    // method's parameters.
                    for (int i = 0; i < _method.Parameters.Count; ++i)
                    {
                        SmartMethodParameterDefinition smartParam = _method.Parameters[i];
                        if (String.Compare(smartParam.Metadata.DisplayName, svcParam.Metadata.DisplayName, true) == 0)
                        {
                            if (String.IsNullOrEmpty(row["propboundtotype"].ToString()) || overrideMappings)
                            {
                                row["propboundtotype"] = PropertyMappingType.Parameter.ToString();
                                row["propboundtosystemname"] = smartParam.Name;
                                row["propboundtoname"] = smartParam.Metadata.DisplayName;
                                row["boundtosodef"] = _method.Metadata.DisplayName + ": ";
                                row["propboundtotypedisplay"] = Resource.MappingParameter;
                                changedMapping = true;
                            }

                        }
                    }
                }
            }
            return changedMapping;
        }
        /// <summary>
        /// Runs after OnDeactivate has mapped the method. Temporary parameters and then temporary
        /// properties that IsMapped reports as unbound are listed by display name. If the user
        /// answers Yes, each is removed by system name from the method's parameters or from the
        /// smart object's properties.
        /// </summary>
        internal void CheckForUnmappedStuff(IntPtr handle)
        {
            List<string> paramsList = new List<string>();
            System.Text.StringBuilder sb = new StringBuilder();

            for (int i = 0; i < this._TempParameters.Count; ++i)
            {
                if (!this._TempParameters[i].IsMapped())
                {
                    paramsList.Add(this._TempParameters[i].Name);
                    sb.Append(_TempParameters[i].Metadata.DisplayName);
                    sb.Append(Resource.CommaDivider);
                }
            }

            // The same Yes/No button array serves both prompts below.
            F.ModalWindowButtonTypes[] buttons = new F.ModalWindowButtonTypes[2];
            buttons[0] = F.ModalWindowButtonTypes.Yes;
            buttons[1] = F.ModalWindowButtonTypes.No;

            if (paramsList.Count > 0)
            {
                string names = sb.ToString();
                int lastCommaPos = names.LastIndexOf(Resource.CommaDivider);
                // The text drops the final divider. With a divider of ", ", the built string "A,
                // B, " has its last divider at index 4, and Substring(0, 4) yields "A, B".
                if (ModalWindow.ShowMessage(handle, F.ModalWindowIconTypes.Warning, Resource.WarningHead, string.Format(Resource.UnMappedParameters, names.Substring(0, names.Length - (names.Length - lastCommaPos))), buttons) == F.ModalWindowButtonTypes.Yes)
                {
                    //every parameter that were not mapped should nolonger be there (make sure its in the TempParameters list)
                    for (int i = 0; i < paramsList.Count; ++i)
                    {
                        // Removal is by system name from the method. The temporary list keeps its
                        // entries.
                        _method.Parameters.Remove(_method.Parameters[paramsList[i]]);
                    }
                }
            }


            // The property pass builds its own list and text, so the two prompts are independent,
            // and answering No to one does not skip the other.
            List<string> propsList = new List<string>();
            sb = new StringBuilder();

            for (int i = 0; i < this._TempProperties.Count; ++i)
            {
                if (!this._TempProperties[i].IsMapped())
                {
                    propsList.Add(this._TempProperties[i].Name);
                    sb.Append(this._TempProperties[i].Metadata.DisplayName);
                    sb.Append(Resource.CommaDivider);
                }
            }
            if (propsList.Count > 0)
            {
                string names = sb.ToString();
                int lastCommaPos = names.LastIndexOf(Resource.CommaDivider);
                if (ModalWindow.ShowMessage(handle, F.ModalWindowIconTypes.Warning, Resource.WarningHead, string.Format(Resource.UnMappedProperties, names.Substring(0, names.Length - (names.Length - lastCommaPos))), buttons) == F.ModalWindowButtonTypes.Yes)
                {
                    //every property that were not mapped should nolonger be there (make sure its in the TempParameters list)
                    for (int i = 0; i < propsList.Count; ++i)
                    {
                        // The same removal by system name, applied to the smart object's
                        // properties.
                        _soDef.Properties.Remove(_soDef.Properties[propsList[i]]);
                    }
                }
            }
        }

        /// <summary>
        /// Counts a row only when its binding type is non-empty and its isdeleted text,
        /// lower-cased, equals "false". OnDeactivate uses this to decide whether an inconsistent
        /// method's block is still remapped.
        /// </summary>
        private bool HasCurrentMappingsNotDeleted()
        {
            for (int i = 0; i < this.SvcInputProperties.Rows.Count; i++)
            {
                if (!string.IsNullOrEmpty(this.SvcInputProperties.Rows[i]["propboundtotype"].ToString()) && this.SvcInputProperties.Rows[i]["isdeleted"].ToString().ToLower() == "false") return true;
            }
            for (int i = 0; i < this.SvcReturnProperties.Rows.Count; i++)
            {
                if (!string.IsNullOrEmpty(this.SvcReturnProperties.Rows[i]["propboundtotype"].ToString()) && this.SvcReturnProperties.Rows[i]["isdeleted"].ToString().ToLower() == "false") return true;
            }
            for (int i = 0; i < this.SvcInputParameters.Rows.Count; i++)
            {
                if (!string.IsNullOrEmpty(this.SvcInputParameters.Rows[i]["propboundtotype"].ToString()) && this.SvcInputParameters.Rows[i]["isdeleted"].ToString().ToLower() == "false") return true;
            }
            return false;
        }
        /// <summary>
        /// Blanks the five binding columns of one row and leaves the name, type and flags as they
        /// are. An empty propboundtotype is what every other check treats as unbound.
        /// </summary>
        private void ClearSingle(DataRow row)
        {
            row["propboundtotype"] = "";
            row["propboundtosystemname"] = "";
            row["propboundtoname"] = "";
            row["boundtosodef"] = "";
            row["propboundtotypedisplay"] = "";
        }
        /// <summary>
        /// This method is only meant for CreateAll
        /// </summary>
        /// <param name="prop"></param>
        private void CreateSingle(DataRow row, F.PersistableObject propParam, bool overrideMappings)
        {
            // For a non-XML item, looks for a target with the same display name, ignoring case. It
            // searches the smart object's properties or the method's parameters first, then the
            // items already created this session. A new item is created only when none matches and
            // the row may be overwritten. XML properties and parameters are left unchanged.
            if (propParam is SMO.Authoring.XmlServiceObjectProperty == false && propParam is SMO.Authoring.XmlServiceObjectMethodParameter == false)
            {
                ServiceObjectProperty svcProp = propParam as ServiceObjectProperty;
                ServiceObjectMethodParameter svcParam = propParam as ServiceObjectMethodParameter;
                bool foundIt = false;
                if (svcProp != null)
                {
                    SmartPropertyDefinition sProp = null;
                    // When nothing matches, sProp holds the last item tried. It is replaced by
                    // CreateProperty and used only under the same overwrite condition, so a stale
                    // value is never written to the row.
                    for (int i = 0; i < _soDef.Properties.Count; ++i)
                    {
                        sProp = _soDef.Properties[i];
                        if (String.Compare(sProp.Metadata.DisplayName, svcProp.Metadata.DisplayName, true) == 0)
                        {
                            foundIt = true;
                            break;
                        }
                    }
                    if (!foundIt)
                    {
                        for (int i = 0; i < _TempProperties.Count; ++i)
                        {
                            sProp = _TempProperties[i];
                            if (String.Compare(sProp.Metadata.DisplayName, svcProp.Metadata.DisplayName, true) == 0)
                            {
                                foundIt = true;
                                break;
                            }
                        }
                    }
                    if (!foundIt)
                    {
                        //ok we did not find the prop with the name so we 'll create it
                        if ((String.IsNullOrEmpty(row["propboundtotype"].ToString()) || overrideMappings))
                            sProp = CreateProperty(svcProp.Metadata.DisplayName, svcProp.Name, svcProp.Metadata.Description, svcProp.Type);
                    }
                    //Now we need to mark the propertymapping so we know what the mapping is bound to
                    //But only if we really updated it (clear and overridemappings is false)
                    if (String.IsNullOrEmpty(row["propboundtotype"].ToString()) || overrideMappings)
                    {
                        // The row is bound to the found or created property by system name, with
                        // the object's display name as prefix.
                        row["propboundtotype"] = PropertyMappingType.Property.ToString();
                        row["propboundtosystemname"] = sProp.Name;
                        row["propboundtoname"] = sProp.Metadata.DisplayName;
                        row["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                        row["propboundtotypedisplay"] = Resource.MappingProperty;
                    }
                }
                else
                {
                    // The same search and creation for parameters, against _method.Parameters and
                    // then _TempParameters.
                    SmartMethodParameterDefinition sParam = null;
                    for (int i = 0; i < _method.Parameters.Count; ++i)
                    {
                        sParam = _method.Parameters[i];
                        if (String.Compare(sParam.Metadata.DisplayName, svcParam.Metadata.DisplayName, true) == 0)
                        {
                            foundIt = true;
                            break;
                        }
                    }
                    if (!foundIt)
                    {
                        for (int i = 0; i < _TempParameters.Count; ++i)
                        {
                            sParam = _TempParameters[i];
                            if (String.Compare(sParam.Metadata.DisplayName, svcParam.Metadata.DisplayName, true) == 0)
                            {
                                foundIt = true;
                                break;
                            }
                        }
                    }
                    if (!foundIt)
                    {
                        //ok we did not find the prop with the name so we 'll create it
                        if (String.IsNullOrEmpty(row["propboundtotype"].ToString()) || overrideMappings)
                            sParam = CreateParameter(svcParam.Metadata.DisplayName, svcParam.Name, svcParam.Metadata.Description, svcParam.Type);
                    }
                    //Now we need to mark the propertymapping so we know what the mapping is bound to
                    if (String.IsNullOrEmpty(row["propboundtotype"].ToString()) || overrideMappings)
                    {
                        // The parameter binding uses the method's display name as prefix, matching
                        // ShowMapping and MapRow.
                        row["propboundtotype"] = PropertyMappingType.Parameter.ToString();
                        row["propboundtosystemname"] = sParam.Name;
                        row["propboundtoname"] = sParam.Metadata.DisplayName;
                        row["boundtosodef"] = _method.Metadata.DisplayName + ": ";
                        row["propboundtotypedisplay"] = Resource.MappingParameter;
                    }
                }
            }
        }
        /// <summary>
        /// Builds a new method parameter with unique system and display names and stores it in
        /// _TempParameters. This method does not add it to _method itself.
        /// </summary>
        private SmartMethodParameterDefinition CreateParameter(string displayname, string name, string description, PropertyDefinitionType type)
        {
            SmartMethodParameterDefinition newParam = new SmartMethodParameterDefinition();
            // Both name helpers check the definition's properties and parameters and both
            // temporary lists, so a new parameter never repeats a new property's name.
            newParam.Name = CreateUniquePropName(name);
            newParam.Metadata.DisplayName = CreateUniquePropDispName(displayname);
            newParam.Metadata.Description = description;
            // The parameter type is copied unchanged. Properties created in
            // CreateProperty keep the source type as is.
            newParam.Type = type;
            _TempParameters.Add(newParam);
            return newParam;
        }
        /// <summary>
        /// The property counterpart of CreateParameter. The new property is recorded only in
        /// _TempProperties.
        /// </summary>
        private SmartPropertyDefinition CreateProperty(string displayname, string name, string description, PropertyDefinitionType type)
        {
            SmartPropertyDefinition newProp = new SmartPropertyDefinition();
            newProp.Name = CreateUniquePropName(name);
            newProp.Metadata.DisplayName = CreateUniquePropDispName(displayname);
            newProp.Metadata.Description = description;
            newProp.Type = type;
            _TempProperties.Add(newProp);
            return newProp;
        }
        /// <summary>
        /// Creates a unique displayname for a property and also update the temp property
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        string CreateUniquePropDispName(string name)
        {
            // Appends or increments a parenthesized counter until no display name on the smart
            // object and no temporary item matches. For example, a taken "Name" gives "Name(1)";
            // if that is taken too, the text between the last "(" and ")" parses as 1, giving
            // "Name(2)". "Total (net)" holds no number there, so it becomes "Total (net)(1)".
            if (_soDef.Properties.ContainsDisplayName(name) || _soDef.CheckForParameterDisplayName(name))
            {
                int index;
                int firstIndexOfParanthesesFound = name.LastIndexOf('(');
                int lastIndexOfParanthesesFound = name.LastIndexOf(')');
                if (firstIndexOfParanthesesFound > -1 && lastIndexOfParanthesesFound > firstIndexOfParanthesesFound && name.Length >= 2 && int.TryParse(name.Substring(firstIndexOfParanthesesFound + 1, lastIndexOfParanthesesFound - firstIndexOfParanthesesFound - 1), out index))
                {
                    index += 1;
                    // The text before the last "(" is kept and the counter rebuilt, so "Name(2)"
                    // becomes "Name(3)" rather than "Name(2)(1)".
                    name = name.Substring(0, firstIndexOfParanthesesFound) + "(" + index + ")";
                    name = CreateUniquePropDispName(name);
                }
                else
                {
                    name = name + "(1)";
                    name = CreateUniquePropDispName(name);
                }
            }
            // The temporary lists are compared ignoring case. Each recursive call rechecks the
            // definition and both lists from the start, so the returned name is free everywhere.
            for (int i = 0; i < _TempProperties.Count; ++i)
            {
                if (_TempProperties[i].Metadata.DisplayName.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    //but we found the property that we added and we need to change its name then
                    int index;
                    int firstIndexOfParanthesesFound = name.LastIndexOf('(');
                    int lastIndexOfParanthesesFound = name.LastIndexOf(')');
                    if (firstIndexOfParanthesesFound > -1 && lastIndexOfParanthesesFound > firstIndexOfParanthesesFound && name.Length >= 2 && int.TryParse(name.Substring(firstIndexOfParanthesesFound + 1, lastIndexOfParanthesesFound - firstIndexOfParanthesesFound - 1), out index))
                    {
                        index += 1;
                        name = name.Substring(0, firstIndexOfParanthesesFound) + "(" + index + ")";
                        name = CreateUniquePropDispName(name);
                    }
                    else
                    {
                        name = name + "(1)";
                        name = CreateUniquePropDispName(name);
                    }
                }
            }
            // Parameters share one name space with properties here, so a new property display name
            // cannot equal a new parameter's.
            for (int i = 0; i < _TempParameters.Count; ++i)
            {
                if (_TempParameters[i].Metadata.DisplayName.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    //but we found the property that we added and we need to change its name then
                    int index;
                    int firstIndexOfParanthesesFound = name.LastIndexOf('(');
                    int lastIndexOfParanthesesFound = name.LastIndexOf(')');
                    if (firstIndexOfParanthesesFound > -1 && lastIndexOfParanthesesFound > firstIndexOfParanthesesFound && name.Length >= 2 && int.TryParse(name.Substring(firstIndexOfParanthesesFound + 1, lastIndexOfParanthesesFound - firstIndexOfParanthesesFound - 1), out index))
                    {
                        index += 1;
                        name = name.Substring(0, firstIndexOfParanthesesFound) + "(" + index + ")";
                        name = CreateUniquePropDispName(name);
                    }
                    else
                    {
                        name = name + "(1)";
                        name = CreateUniquePropDispName(name);
                    }
                }
            }
            return name;
        }
        /// <summary>
        /// Creates a unique name for a property and also update the temp property
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        string CreateUniquePropName(string name)
        {
            // The same scheme with an underscore counter. A taken "Name" gives "Name_1" and then
            // "Name_2". "Order_Id" has "Id" after its last underscore, which does not parse, so it
            // becomes "Order_Id_1".
            if (_soDef.Properties.Contains(name) || _soDef.CheckForParameterName(name))
            {
                int index;
                int firstIndexOfParanthesesFound = name.LastIndexOf('_');
                if (firstIndexOfParanthesesFound > -1 && int.TryParse(name.Substring(firstIndexOfParanthesesFound + 1), out index))
                {
                    index += 1;
                    // The text before the last underscore is kept, so "Name_2" becomes "Name_3".
                    name = name.Substring(0, firstIndexOfParanthesesFound) + "_" + index;
                    name = CreateUniquePropName(name);
                }
                else
                {
                    name = name + "_1";
                    name = CreateUniquePropName(name);
                }
            }
            // The temporary items are compared case-insensitively, and a clash recurses so the new
            // name is checked against everything again.
            for (int i = 0; i < _TempProperties.Count; ++i)
            {
                if (_TempProperties[i].Name.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    //but we found the property that we added and we need to change its name then
                    int index;
                    int firstIndexOfParanthesesFound = name.LastIndexOf('_');
                    if (firstIndexOfParanthesesFound > -1 && int.TryParse(name.Substring(firstIndexOfParanthesesFound + 1), out index))
                    {
                        index += 1;
                        name = name.Substring(0, firstIndexOfParanthesesFound) + "_" + index;
                        name = CreateUniquePropName(name);
                    }
                    else
                    {
                        name = name + "_1";
                        name = CreateUniquePropName(name);
                    }
                }
            }
            for (int i = 0; i < _TempParameters.Count; ++i)
            {
                if (_TempParameters[i].Name.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    //but we found the property that we added and we need to change its name then
                    int index;
                    int firstIndexOfParanthesesFound = name.LastIndexOf('_');
                    if (firstIndexOfParanthesesFound > -1 && int.TryParse(name.Substring(firstIndexOfParanthesesFound + 1), out index))
                    {
                        index += 1;
                        name = name.Substring(0, firstIndexOfParanthesesFound) + "_" + index;
                        name = CreateUniquePropName(name);
                    }
                    else
                    {
                        name = name + "_1";
                        name = CreateUniquePropName(name);
                    }
                }
            }
            return name;
        }
        /// <summary>
        /// Checks if we currently have any mappings in the window
        /// </summary>
        /// <returns></returns>
        private bool HasCurrentMappings()
        {
            // Unlike HasCurrentMappingsNotDeleted, rows for removed bindings count too. Auto Map
            // and Create All use this to decide whether to ask before overwriting.
            for (int i = 0; i < _set.Tables["inputParams"].Rows.Count; ++i)
            {
                if (!String.IsNullOrEmpty(_set.Tables["inputParams"].Rows[i]["propboundtotype"].ToString())) return true;
            }
            for (int i = 0; i < _set.Tables["inputProps"].Rows.Count; ++i)
            {
                if (!String.IsNullOrEmpty(_set.Tables["inputProps"].Rows[i]["propboundtotype"].ToString())) return true;
            }
            for (int i = 0; i < _set.Tables["returnProps"].Rows.Count; ++i)
            {
                if (!String.IsNullOrEmpty(_set.Tables["returnProps"].Rows[i]["propboundtotype"].ToString())) return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the editor for the selected row of the active list. Non-XML rows open the Mapping
        /// dialog, and _mapping_OKClicked writes the choice back. XML rows open XmlPropertyMappings
        /// over the row's table in _xmlSet, created empty on first use, and the OK and Cancel
        /// handlers update or restore it. Each dialog is disposed right after Show returns.
        /// </summary>
        private void Assign_Property(object sender, EventArgs e)
        {
            if (_lastListViewClicked != null)
            {
                IntPtr hwnd;
                if (_window != null && _window.WindowHandle != IntPtr.Zero)
                    hwnd = _window.WindowHandle;
                else
                    hwnd = base.Wizard.Host.WindowHandle;
                DataRowView view = (DataRowView)_lastListViewClicked.SelectedItem;
                // The type text was written by ShowSvcProperties from the type's ToString, so
                // "xml" here is the XML type's name in lower case.
                if (!(view.Row["proptype"].ToString().ToLower() == "xml"))
                {
                    bool createInputWithSameName = true;
                    // For a return property with no input row of the same system name, the dialog
                    // is told not to offer creating an input of that name.
                    if (_lastListViewClicked.Equals(this.ReturnPropertyList))
                    {
                        if (_set.Tables["inputProps"].Select("propsystemname = '" + view.Row["propsystemname"].ToString() + "'").Length == 0)
                        {
                            createInputWithSameName = false;
                        }
                    }


                    _mapping = new Mapping(_method, _TempProperties, _TempParameters, createInputWithSameName);
                    F.IModalWindow modalWindow = ModalWindow.ShowModalWindow(hwnd, _mapping, new Size(_mapping.Width, _mapping.Height), false);

                    _mapping.Window = modalWindow;
                    // The handler is attached just before Show and removed after it, so it only
                    // fires for this dialog instance.
                    _mapping.OKClicked += new Mapping.OnOKClicked(_mapping_OKClicked);
                    if (_lastListViewClicked.Equals(this.ParameterList))
                    {
                        modalWindow.SetTitle(String.Format(Resource.MapParameter, view.Row["propname"].ToString()));

                    }
                    else
                    {
                        modalWindow.SetTitle(String.Format(Resource.MapProperty, view.Row["propname"].ToString()));
                    }
                    // The row's stored type text is parsed back into PropertyDefinitionType, which
                    // relies on it being an enum name.
                    _mapping.SetCurrentMapping(view.Row["propboundtosystemname"].ToString(), view.Row["propboundtotype"].ToString(), view.Row["propname"].ToString(), (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType),view.Row["proptype"].ToString()));
                    modalWindow.Show();
                    modalWindow.Dispose();
                    modalWindow = null;
                    _mapping.OKClicked -= new Mapping.OnOKClicked(_mapping_OKClicked);
                    _mapping.Dispose();
                    _mapping = null;
                }
                else
                {

                    if (_lastListViewClicked.Equals(this.ParameterList))
                    {
                        DataTable xmlTable;
                        // The XML table is keyed by the parameter's system name, matching
                        // ShowMapping, so existing XPath rows are edited in place.
                        if (_xmlSet.Tables.Contains(view.Row["propsystemname"].ToString()))
                        {
                            xmlTable = _xmlSet.Tables[view.Row["propsystemname"].ToString()];
                        }
                        else
                        {
                            xmlTable = new DataTable(view.Row["propsystemname"].ToString());
                            _xmlSet.Tables.Add(xmlTable);
                            xmlTable.Columns.Add("isdeleted");
                            xmlTable.Columns.Add("propname");
                            xmlTable.Columns.Add("propsystemname");
                            xmlTable.Columns.Add("propboundtoname");
                            xmlTable.Columns.Add("propboundtosystemname");
                            xmlTable.Columns.Add("boundtosodef");
                            xmlTable.Columns.Add("xmlmappingtype");
                        }
                        // XML parameters are fetched from the method and XML properties from the
                        // service object, in both cases by the row's system name.
                        SMO.Authoring.XmlServiceObjectMethodParameter svcParam = (SMO.Authoring.XmlServiceObjectMethodParameter)_svcMethod.Parameters[view.Row["propsystemname"].ToString()];
                        _xmlMapping = new XmlPropertyMappings(xmlTable, svcParam, _TempProperties, _TempParameters, _method);
                        // _propertyWindow is kept in a field so that Dispose can unhook it if the
                        // page goes away while the window is open.
                        _propertyWindow = (ModalWindow)ModalWindow.ShowModalWindow(hwnd, _xmlMapping, new Size(_xmlMapping.Width, _xmlMapping.Height), false);
                        _xmlMapping.Window = _propertyWindow;
                        _propertyWindow.SetTitle(String.Format(Resource.XmlPropMapHead, _svcMethod.Parameters[view.Row["propsystemname"].ToString()].Metadata.DisplayName));
                        _propertyWindow.CreateButtonArea(true);
                        _propertyWindow.ShowButton(F.ModalWindowButtonTypes.Ok);
                        _propertyWindow.ShowButton(F.ModalWindowButtonTypes.Cancel);
                        _propertyWindow.OKClicked += new EventHandler<F.ModalWindowButtonClickEventArgs>(propertyXmlWindow_OKClicked);
                        _propertyWindow.CancelClicked += new EventHandler<F.ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);
                        _propertyWindow.Show();
                        _propertyWindow.OKClicked -= new EventHandler<F.ModalWindowButtonClickEventArgs>(propertyXmlWindow_OKClicked);
                        _propertyWindow.CancelClicked -= new EventHandler<F.ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);
                        _propertyWindow.Dispose();
                        _propertyWindow = null;
                        _xmlMapping.Dispose();
                        _xmlMapping = null;
                    }
                    else
                    {
                        DataTable xmlTable;
                        if (_xmlSet.Tables.Contains(view.Row["propsystemname"].ToString()))
                        {
                            xmlTable = _xmlSet.Tables[view.Row["propsystemname"].ToString()];
                        }
                        else
                        {
                            xmlTable = new DataTable(view.Row["propsystemname"].ToString());
                            _xmlSet.Tables.Add(xmlTable);
                            xmlTable.Columns.Add("isdeleted");
                            xmlTable.Columns.Add("propname");
                            xmlTable.Columns.Add("propsystemname");
                            xmlTable.Columns.Add("propboundtoname");
                            xmlTable.Columns.Add("propboundtosystemname");
                            xmlTable.Columns.Add("boundtosodef");
                            xmlTable.Columns.Add("xmlmappingtype");
                        }
                        SMO.Authoring.XmlServiceObjectProperty svcProp = (SMO.Authoring.XmlServiceObjectProperty)_svcMethod.ServiceObject.Properties[view.Row["propsystemname"].ToString()];
                        // Only the property variant of the dialog receives _isAdvancedMethodMode.
                        _xmlMapping = new XmlPropertyMappings(xmlTable, svcProp, _TempProperties, _TempParameters, _method, _isAdvancedMethodMode);
                        _propertyWindow = (ModalWindow)ModalWindow.ShowModalWindow(hwnd, _xmlMapping, new Size(_xmlMapping.Width, _xmlMapping.Height), false);
                        _xmlMapping.Window = _propertyWindow;
                        _propertyWindow.SetTitle(String.Format(Resource.XmlPropMapHead, _svcMethod.ServiceObject.Properties[view.Row["propsystemname"].ToString()].Metadata.DisplayName));
                        _propertyWindow.CreateButtonArea(true);
                        _propertyWindow.ShowButton(F.ModalWindowButtonTypes.Ok);
                        _propertyWindow.ShowButton(F.ModalWindowButtonTypes.Cancel);
                        _propertyWindow.OKClicked += new EventHandler<F.ModalWindowButtonClickEventArgs>(propertyXmlWindow_OKClicked);
                        _propertyWindow.CancelClicked += new EventHandler<F.ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);
                        _propertyWindow.Show();
                        _propertyWindow.OKClicked -= new EventHandler<F.ModalWindowButtonClickEventArgs>(propertyXmlWindow_OKClicked);
                        _propertyWindow.CancelClicked -= new EventHandler<F.ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);
                        _propertyWindow.Dispose();
                        _propertyWindow = null;
                        _xmlMapping.Dispose();
                        _xmlMapping = null;
                    }

                }
            }
        }

        /// <summary>
        /// The XML mapping window while it is open, and null otherwise.
        /// </summary>
        VD.WizardHost.ModalWindow _propertyWindow;

        /// <summary>
        /// On Cancel, the XML table is rebuilt from OrigXmlMappings, copied cell by cell by column
        /// position, so edits the dialog made to the shared table are discarded. Both tables must
        /// therefore have the same column order.
        /// </summary>
        private void propertyWindow_CancelClicked(object sender, F.ModalWindowButtonClickEventArgs e)
        {
            DataRowView view = (DataRowView)_lastListViewClicked.SelectedItem;
            _xmlSet.Tables[view.Row["propsystemname"].ToString()].Clear();
            for (int i = 0; i < _xmlMapping.OrigXmlMappings.Rows.Count; ++i)
            {
                DataRow row = _xmlSet.Tables[view.Row["propsystemname"].ToString()].NewRow();
                for (int j = 0; j < _xmlMapping.OrigXmlMappings.Columns.Count; ++j)
                {
                    row[j] = _xmlMapping.OrigXmlMappings.Rows[i][j];
                }
                _xmlSet.Tables[view.Row["propsystemname"].ToString()].Rows.Add(row);
            }
        }

        /// <summary>
        /// Has three outcomes. Valid, non-empty mappings mark the selected row as xml-bound, an
        /// empty table clears its binding, and invalid mappings set e.Cancelled so the dialog stays
        /// open. Each change is copied to the row with the same system name in the other property
        /// table.
        /// </summary>
        private void propertyXmlWindow_OKClicked(object sender, F.ModalWindowButtonClickEventArgs e)
        {
            if (_xmlMapping.IsValidMappings() && _xmlMapping.XmlMappings.Rows.Count > 0)
            {
                DataRowView view = (DataRowView)_lastListViewClicked.SelectedItem;
                view.Row["propboundtotype"] = "xml";
                view.Row["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                view.Row["propboundtotypedisplay"] = Resource.MappingXml;
                view.Row["propboundtoname"] = Resource.MappingXml;
                //We need to create a table for this prop

                if (_lastListViewClicked.Equals(this.InputPropertyList))
                {
                    // An input property that is also returned gets the same xml marking on its
                    // return row.
                    DataRow[] rows = _set.Tables["returnProps"].Select("propsystemname = '" + view["propsystemname"].ToString() + "'");
                    if (rows.Length > 0)
                    {
                        rows[0]["propboundtotype"] = "xml";
                        rows[0]["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                        rows[0]["propboundtotypedisplay"] = Resource.MappingXml;
                        rows[0]["propboundtoname"] = Resource.MappingXml;
                    }
                }
                else if (_lastListViewClicked.Equals(this.ReturnPropertyList))
                {
                    DataRow[] rows = _set.Tables["inputProps"].Select("propsystemname = '" + view["propsystemname"].ToString() + "'");
                    if (rows.Length > 0)
                    {
                        rows[0]["propboundtotype"] = "xml";
                        rows[0]["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                        rows[0]["propboundtotypedisplay"] = Resource.MappingXml;
                        rows[0]["propboundtoname"] = Resource.MappingXml;
                    }
                }
                else if (_lastListViewClicked.Equals(this.ParameterList))
                {
                    // For parameters, the lookup is in the parameter table itself, so it finds the
                    // selected row again.
                    DataRow[] rows = _set.Tables["inputParams"].Select("propsystemname = '" + view["propsystemname"].ToString() + "'");
                    if (rows.Length > 0)
                    {
                        rows[0]["propboundtotype"] = "xml";
                        rows[0]["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                        rows[0]["propboundtotypedisplay"] = Resource.MappingXml;
                        rows[0]["propboundtoname"] = Resource.MappingXml;
                    }
                }

            }
            else if (_xmlMapping.XmlMappings.Rows.Count == 0)
            {
                DataRowView view = (DataRowView)_lastListViewClicked.SelectedItem;
                view.Row["propboundtotype"] = "";
                view.Row["boundtosodef"] = "";
                view.Row["propboundtotypedisplay"] = "";
                view.Row["propboundtoname"] = "";
                if (_lastListViewClicked.Equals(this.InputPropertyList))
                {
                    DataRow[] rows = _set.Tables["returnProps"].Select("propsystemname = '" + view["propsystemname"].ToString() + "'");
                    if (rows.Length > 0)
                    {
                        rows[0]["propboundtotype"] = "";
                        rows[0]["boundtosodef"] = "";
                        rows[0]["propboundtotypedisplay"] = "";
                        rows[0]["propboundtoname"] = "";
                    }
                }
                else if (_lastListViewClicked.Equals(this.ReturnPropertyList))
                {
                    DataRow[] rows = _set.Tables["inputProps"].Select("propsystemname = '" + view["propsystemname"].ToString() + "'");
                    if (rows.Length > 0)
                    {
                        rows[0]["propboundtotype"] = "";
                        rows[0]["boundtosodef"] = "";
                        rows[0]["propboundtotypedisplay"] = "";
                        rows[0]["propboundtoname"] = "";
                    }
                }
                else if (_lastListViewClicked.Equals(this.ParameterList))
                {
                    DataRow[] rows = _set.Tables["inputParams"].Select("propsystemname = '" + view["propsystemname"].ToString() + "'");
                    if (rows.Length > 0)
                    {
                        rows[0]["propboundtotype"] = "";
                        rows[0]["boundtosodef"] = "";
                        rows[0]["propboundtotypedisplay"] = "";
                        rows[0]["propboundtoname"] = "";
                    }
                }
            }
            else
            {
                // Cancelling the OK click keeps the dialog open for the user to correct invalid
                // rows.
                e.Cancelled = true;
            }
        }

        /// <summary>
        /// Registered only by the execution-block constructor when the method can be replaced. It
        /// reopens the ribbon and lists, marks _inconsistentMethod, and then runs the common drop
        /// handler.
        /// </summary>
        private void ServiceMethodNameChangeMethod_FieldPartAdded(object sender, WorkflowField.K2FieldPart part)
        {
            _canChangeProps = true;
            MappingRibbon.Visibility = Visibility.Visible;
            CannotEditBorder.Visibility = Visibility.Collapsed;
            ListsGridBorder.Visibility = Visibility.Visible;
            _editable = true;
            _inconsistentMethod = true;
            ServiceMethodName_FieldPartAdded(sender, part);
        }

        /// <summary>
        /// Changed the miodel in the ServiceMethodName has changed
        /// </summary>
        private void ServiceMethodName_FieldPartAdded(object sender, WorkflowField.K2FieldPart part)
        {
            // Takes the method from the wizard when the page was built without one.
            if (_method == null)
                _method = (base.Wizard as C.Methods.SOMethodDefaultWizard).SoMethod;

            if (base.Wizard != null && _currentExecBlock != null)
            {
                // A drop replaces the existing binding. The method's first execution block is
                // removed and _currentExecBlock cleared, so OnDeactivate will obtain a new block
                // through Map.
                _method.ExecutionBlocks.RemoveAt(0);
                _currentExecBlock = null;
            }
            //Just to see if the user can only drag and drop when editable
            if (!_editable)
            {
                _editable = true;
                _canChangeProps = true;
                MappingRibbon.Visibility = Visibility.Visible;
                CannotEditBorder.Visibility = Visibility.Collapsed;
                ListsGridBorder.Visibility = Visibility.Visible;
            }

            ServiceMethodFieldPart smPart = part as ServiceMethodFieldPart;
            // The part names an instance, object and method. Only the resolved method is kept, and
            // the part is disposed.
            _svcMethod = smPart.PartServiceInstance.ServiceObjects[smPart.ObjectName].Methods[smPart.ObjectMethodName];
            smPart.Dispose();
            MethodDefinitionType type = _svcMethod.Type;
            // A method with several execution blocks is forced to the execute type. Otherwise it
            // takes the dropped method's type, so dropping an update service method on a
            // single-block method makes it an update method.
            if (_method.Type != type)
            {
                if (_method.ExecutionBlocks.Count > 1)
                {
                    _method.Type = MethodDefinitionType.execute;
                }
                //only changeable on methods with one execution block
                else
                {
                    _method.Type = type;
                }
            }

            // For update methods, the UpdateRow default is looked up and then the Load default. If
            // the Load default's method is not on the object, or either lookup throws, both
            // defaults are pointed at this method.
            if (_method.Type == MethodDefinitionType.update)
            {
                try
                {
                    DefaultMethod dmUpdate = _soDef.Default.DefaultMethods[DefaultMethodType.UpdateRow.ToString()];
                    dmUpdate = _soDef.Default.DefaultMethods[DefaultMethodType.Load.ToString()];
                    if (!_soDef.Methods.Contains(dmUpdate.Method.Name))
                    {
                        _soDef.Default.AddDefaultMethod(DefaultMethodType.UpdateRow, _method);
                        _soDef.Default.AddDefaultMethod(DefaultMethodType.Load, _method);
                    }
                }
                catch
                {
                    _soDef.Default.AddDefaultMethod(DefaultMethodType.UpdateRow, _method);
                    _soDef.Default.AddDefaultMethod(DefaultMethodType.Load, _method);
                }

            }
            // Passing true makes CheckIfEditable treat the dropped method as loaded from the
            // server and compare versions.
            InitializeMethod(true);
        }
        
        private void _mapping_OKClicked()
        {
            // The Mapping dialog's choice is written to the selected row first, and then to the
            // row of the same system name in the other property table.
            DataRow row = ((DataRowView)_lastListViewClicked.SelectedItem).Row;
            MapRow(row);

            //its a mapping on a parameter and we found a parameter so we will try to find a  property with the same name and change that too
            if (_lastListViewClicked.Equals(this.InputPropertyList))
            {
                DataRow[] rows = _set.Tables["returnProps"].Select("propsystemname ='" + row["propsystemname"] + "'");
                if (rows.Length > 0)
                {
                    // Map to property with same name
                    MapRow(rows[0]);
                }
            }
            else if (_lastListViewClicked.Equals(this.ReturnPropertyList))
            {
                DataRow[] rows = _set.Tables["inputProps"].Select("propsystemname ='" + row["propsystemname"] + "'");
                if (rows.Length > 0)
                {
                    // Map to property with same name
                    MapRow(rows[0]);
                }
            }
        }

        /// <summary>
        /// Copies the Mapping dialog's selection into a row. The type combo's value becomes
        /// propboundtotype, and the matching combo supplies the system name and display text. If a
        /// type is chosen but its combo has no selection, only the type changes and the old target
        /// columns remain.
        /// </summary>
        private void MapRow(DataRow row)
        {
            if (_mapping.MappingTypeCombo.SelectedIndex > -1)
            {
                row["propboundtotype"] = _mapping.MappingTypeCombo.SelectedValue.ToString();
                switch (_mapping.MappingTypeCombo.SelectedValue.ToString())
                {
                    case "Property":
                        {
                            if (_mapping.SOPropertyCombo.SelectedIndex > -1)
                            {
                                row["propboundtosystemname"] = _mapping.SOPropertyCombo.SelectedValue;
                                row["propboundtoname"] = _mapping.SOPropertyCombo.Text;
                                row["boundtosodef"] = _soDef.Metadata.DisplayName + ": ";
                                row["propboundtotypedisplay"] = Resource.MappingProperty;
                            }
                            break;
                        }
                    case "Parameter":
                        {
                            if (_mapping.SOParameterCombo.SelectedIndex > -1)
                            {
                                row["propboundtosystemname"] = _mapping.SOParameterCombo.SelectedValue;
                                row["propboundtoname"] = _mapping.SOParameterCombo.Text;
                                row["boundtosodef"] = _method.Metadata.DisplayName + ": ";
                                row["propboundtotypedisplay"] = Resource.MappingParameter;
                            }
                            break;
                        }
                    case "System":
                        {
                            if (_mapping.SystemCombo.SelectedIndex > -1)
                            {
                                row["propboundtosystemname"] = _mapping.SystemCombo.SelectedValue;
                                row["propboundtoname"] = _mapping.SystemCombo.Text;
                                row["propboundtotypedisplay"] = Resource.MappingSystem;
                                row["boundtosodef"] = Resource.SystemName + " ";
                            }
                            break;
                        }
                    case "Value":
                        {
                            // Value bindings store the concatenated field parts as both system
                            // name and display name.
                            row["propboundtosystemname"] = Common.ConcatFieldParts(_mapping.ValueText.K2Field);
                            row["propboundtoname"] = Common.ConcatFieldParts(_mapping.ValueText.K2Field);
                            row["propboundtotypedisplay"] = Resource.MappingValue;
                            row["boundtosodef"] = Resource.ValueName + " ";
                            break;
                        }

                }
            }
        }
        /// <summary>
        /// After an OK confirmation, clears the selected row and, for input or return properties,
        /// the row with the same system name in the other table, then disables Clear. Clear All
        /// keeps its current state.
        /// </summary>
        private void Clear_Property(object sender, EventArgs e)
        {
            if (_lastListViewClicked != null)
            {
                DataRowView view = (DataRowView)_lastListViewClicked.SelectedItem;
                F.ModalWindowButtonTypes[] buttons = new F.ModalWindowButtonTypes[2];
                buttons[0] = F.ModalWindowButtonTypes.Ok;
                buttons[1] = F.ModalWindowButtonTypes.Cancel;
                IntPtr hwnd;
                if (_window != null && _window.WindowHandle != IntPtr.Zero)
                    hwnd = _window.WindowHandle;
                else
                    hwnd = base.Wizard.Host.WindowHandle;
                // Only the Ok answer clears anything. Cancel or closing the box leaves the rows as
                // they are.
                if (ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Warning, Resource.WarningHead, String.Format(Resource.ClearMappingMessage, view.Row["propname"].ToString()), buttons) == F.ModalWindowButtonTypes.Ok)
                {
                    //also clear the other too
                    if (_lastListViewClicked.Equals(this.InputPropertyList))
                    {
                        DataRow[] rows = _set.Tables["returnProps"].Select("propsystemname = '" + view["propsystemname"].ToString() + "'");
                        if (rows.Length > 0)
                        {
                            ClearSingle(rows[0]);
                        }
                    }
                    else if (_lastListViewClicked.Equals(this.ReturnPropertyList))
                    {
                        DataRow[] rows = _set.Tables["inputProps"].Select("propsystemname = '" + view["propsystemname"].ToString() + "'");
                        if (rows.Length > 0)
                        {
                            ClearSingle(rows[0]);
                        }
                    }
                    ClearSingle(view.Row);
                    ClearImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
                    ClearButton.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// After confirmation, clears every row of all three tables, including rows for removed
        /// bindings, and dims both clear buttons.
        /// </summary>
        private void ClearAll_Properties(object sender, EventArgs e)
        {
            F.ModalWindowButtonTypes[] buttons = new F.ModalWindowButtonTypes[2];
            buttons[0] = F.ModalWindowButtonTypes.Ok;
            buttons[1] = F.ModalWindowButtonTypes.Cancel;
            IntPtr hwnd;
            if (_window != null && _window.WindowHandle != IntPtr.Zero)
                hwnd = _window.WindowHandle;
            else
                hwnd = base.Wizard.Host.WindowHandle;
            if (ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Warning, Resource.WarningHead, Resource.ClearAllMappingsMessage, buttons) == F.ModalWindowButtonTypes.Ok)
            {
                for (int i = 0; i < _set.Tables["inputParams"].Rows.Count; ++i)
                {
                    DataRow row = _set.Tables["inputParams"].Rows[i];
                    ClearSingle(row);
                }
                for (int i = 0; i < _set.Tables["inputProps"].Rows.Count; ++i)
                {
                    DataRow row = _set.Tables["inputProps"].Rows[i];
                    ClearSingle(row);
                }
                for (int i = 0; i < _set.Tables["returnProps"].Rows.Count; ++i)
                {
                    DataRow row = _set.Tables["returnProps"].Rows[i];
                    ClearSingle(row);
                }
                ClearAllImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
                ClearAllButton.IsEnabled = false;
                ClearImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
                ClearButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Binds rows by display name through AutoMapSingle. Without existing bindings it proceeds
        /// without asking, and otherwise a Yes answer allows overwriting. A display name shared by
        /// two rows of one table skips those rows and reports the first two names. Clear All is
        /// enabled when any row changed.
        /// </summary>
        private void AutoMap_Properties(object sender, EventArgs e)
        {
            #region Discovering if we already have mappings

            bool overrideMappings = false;
            if (HasCurrentMappings())
            {
                F.ModalWindowButtonTypes[] buttons = new F.ModalWindowButtonTypes[2];
                buttons[0] = F.ModalWindowButtonTypes.Yes;
                buttons[1] = F.ModalWindowButtonTypes.No;
                IntPtr hwnd;
                if (_window != null && _window.WindowHandle != IntPtr.Zero)
                    hwnd = _window.WindowHandle;
                else
                    hwnd = base.Wizard.Host.WindowHandle;
                if (ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Warning, Resource.WarningHead, Resource.AllreadyMappedMessage, buttons) == F.ModalWindowButtonTypes.Yes)
                {
                    overrideMappings = true;
                }
                else
                {
                    overrideMappings = false;
                }
            }
            #endregion
            bool showDupNameMsg = false;
            string[] duplicatedNames = new string[2];
            bool hasAutoMapped = false;
            #region Parameter mappings
            for (int i = 0; i < _set.Tables["inputParams"].Rows.Count; ++i)
            {
                DataRow row = _set.Tables["inputParams"].Rows[i];
                ServiceObjectMethodParameter svcParam = _svcMethod.Parameters[row["propsystemname"].ToString()];
                // Quotes in the display name are doubled for the Select filter, so "Cust'Id" is
                // queried as "Cust''Id".
                DataRow[] inputParamsrows = _set.Tables["inputParams"].Select("propname = '" + row["propname"].ToString().Replace("'", "''") + "'");
                if (inputParamsrows.Length == 1)
                {
                    if (AutoMapSingle(row, svcParam, overrideMappings))
                        hasAutoMapped = true;
                }
                else
                {
                    showDupNameMsg = true;
                    duplicatedNames[0] = inputParamsrows[0]["propname"].ToString();
                    duplicatedNames[1] = inputParamsrows[1]["propname"].ToString();
                }
            }
            #endregion
            #region Property mappings
            for (int i = 0; i < _set.Tables["inputProps"].Rows.Count; ++i)
            {
                DataRow row = _set.Tables["inputProps"].Rows[i];
                if (row["isdeleted"].ToString() != "True")
                {
                    ServiceObjectProperty svcProp = _svcMethod.InputProperties[row["propsystemname"].ToString()];
                    // "isdeleted is null" matches rows whose flag was never set, meaning current
                    // service inputs. Rows for removed bindings hold "True" and are not counted.
                    DataRow[] inputPropsrows = _set.Tables["inputProps"].Select("propname = '" + row["propname"].ToString().Replace("'", "''") + "' and isdeleted is null  ");
                    if (inputPropsrows.Length == 1)
                    {
                        if (AutoMapSingle(row, svcProp, overrideMappings))
                            hasAutoMapped = true;
                    }
                    else
                    {
                        showDupNameMsg = true;
                        duplicatedNames[0] = inputPropsrows[0]["propname"].ToString();
                        duplicatedNames[1] = inputPropsrows[1]["propname"].ToString();
                        // The input-property pass stops at its first duplicate, while the
                        // parameter and return passes go on to later rows.
                        break;
                    }
                }
            }
            #endregion
            #region Return property mappings
            for (int i = 0; i < _set.Tables["returnProps"].Rows.Count; ++i)
            {
                DataRow row = _set.Tables["returnProps"].Rows[i];
                // Return rows are resolved through the method's return properties by system name,
                // and the result is handed to AutoMapSingle unchanged.
                ServiceObjectProperty svcProp = _svcMethod.ReturnProperties[row["propsystemname"].ToString()];
                DataRow[] returnPropsrows = _set.Tables["returnProps"].Select("propname = '" + row["propname"].ToString().Replace("'", "''") + "'");
                if (returnPropsrows.Length == 1)
                {
                    if (AutoMapSingle(row, svcProp, overrideMappings))
                        hasAutoMapped = true;
                }
                else
                {
                    showDupNameMsg = true;
                    duplicatedNames[0] = returnPropsrows[0]["propname"].ToString();
                    duplicatedNames[1] = returnPropsrows[1]["propname"].ToString();
                }
            }
            #endregion
            if (hasAutoMapped)
            {
                ClearAllImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
                ClearAllButton.IsEnabled = true;
            }
            if (showDupNameMsg)
            {
                F.ModalWindowButtonTypes[] buttons = new F.ModalWindowButtonTypes[1];
                buttons[0] = F.ModalWindowButtonTypes.Ok;
                IntPtr hwnd;
                if (_window != null && _window.WindowHandle != IntPtr.Zero)
                    hwnd = _window.WindowHandle;
                else
                    hwnd = base.Wizard.Host.WindowHandle;
                // The message lists at most two duplicated names, from the last clash recorded.
                ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Information, Resource.InformationHead, String.Format(Resource.DuplicateDispNames, duplicatedNames),buttons);
            }
        }
        /// <summary>
        /// Enables Assign whenever any list has a selection and makes the sender the active list.
        /// Clear is enabled only when the selected row has a bound system name, and a row without
        /// one leaves Clear as it was.
        /// </summary>
        private void List_SelectionChanged(object sender, EventArgs e)
        {
            if (ParameterList.SelectedIndex > -1 || InputPropertyList.SelectedIndex > -1 || ReturnPropertyList.SelectedIndex > -1)
            {
                AssignImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.Add, ImageFormat.Gif);
                AssignButton.IsEnabled = true;
                _lastListViewClicked = sender as ListView;
                DataRowView view = (DataRowView)_lastListViewClicked.SelectedItem;
                if (view != null)
                {
                    if (!String.IsNullOrEmpty(view.Row["propboundtosystemname"].ToString()))
                    {
                        if (!String.IsNullOrEmpty(view.Row["propboundtosystemname"].ToString()))
                        {
                            ClearImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.Remove, ImageFormat.Gif);
                            ClearButton.IsEnabled = true;
                        }
                        else
                        {
                            ClearImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
                            ClearButton.IsEnabled = false;
                        }
                    }
                }
            }
            else
            {
                AssignImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.AddDim, ImageFormat.Gif);
                AssignButton.IsEnabled = false;
                ClearImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
                ClearButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Makes the clicked list the active one when the click landed on a row's text or border,
        /// but not on a border painted with a LinearGradientBrush.
        /// </summary>
        private void List_Click(object sender, System.Windows.Input.MouseEventArgs e)
        {

            if (((ListView)sender).SelectedIndex > -1)
                if (e.OriginalSource is System.Windows.Controls.Border || e.OriginalSource is System.Windows.Controls.TextBlock)
                    if (e.OriginalSource is System.Windows.Controls.Border == false || !(((System.Windows.Controls.Border)e.OriginalSource).Background is LinearGradientBrush))
                    {
                        _lastListViewClicked = sender as ListView;
                    }
        }

        /// <summary>
        /// Works like Auto Map but creates missing targets through CreateSingle. overrideMappings
        /// starts true and becomes false only when bindings exist and the user answers No. Rows
        /// marked deleted are skipped. Clashing names skip creation and produce one message at the
        /// end.
        /// </summary>
        private void CreateAll_Properties(object sender, EventArgs e)
        {
            #region Discovering if we already have mappings

            bool overrideMappings = true;
            if (HasCurrentMappings())
            {
                F.ModalWindowButtonTypes[] buttons = new F.ModalWindowButtonTypes[2];
                buttons[0] = F.ModalWindowButtonTypes.Yes;
                buttons[1] = F.ModalWindowButtonTypes.No;
                IntPtr hwnd;
                if (_window != null && _window.WindowHandle != IntPtr.Zero)
                    hwnd = _window.WindowHandle;
                else
                    hwnd = base.Wizard.Host.WindowHandle;
                if (ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Warning, Resource.WarningHead, Resource.AllreadyMappedMessage, buttons) == F.ModalWindowButtonTypes.Yes)
                {
                    overrideMappings = true;
                }
                else
                {
                    overrideMappings = false;
                }
            }

            bool showDupNameMsg = false;
            string[] duplicatedNames = new string[2];

            #endregion
            #region Parameter mappings
            for (int i = 0; i < _set.Tables["inputParams"].Rows.Count; ++i)
            {
                DataRow row = _set.Tables["inputParams"].Rows[i];
                if (row["isdeleted"].ToString().ToLower() != "true")
                {
                    ServiceObjectMethodParameter svcParam = _svcMethod.Parameters[row["propsystemname"].ToString()];
                    // A parameter is skipped as a clash when exactly one input property has the
                    // same display name, or when two parameters share it.
                    DataRow[] inputPropsrows = _set.Tables["inputProps"].Select("propname = '" + Common.MakeQueryCompatible(row["propname"].ToString()) + "'");
                    bool showResult = false;
                    if (inputPropsrows.Length == 1)
                    {
                        showResult = true;
                    }
                    else
                    {
                        inputPropsrows = _set.Tables["inputParams"].Select("propname = '" + Common.MakeQueryCompatible(row["propname"].ToString()) + "'");
                        if (inputPropsrows.Length == 2)
                        {
                            showResult = true;
                        }
                    }
                    if (!showResult)
                        CreateSingle(row, svcParam, overrideMappings);
                    else
                    {
                        showDupNameMsg = true;
                        duplicatedNames[0] = inputPropsrows[0]["propname"].ToString();
                        duplicatedNames[1] = inputPropsrows[0]["propname"].ToString();
                    }
                }
            }
            #endregion
            #region Property mappings
            for (int i = 0; i < _set.Tables["inputProps"].Rows.Count; ++i)
            {
                DataRow row = _set.Tables["inputProps"].Rows[i];
                if (row["isdeleted"].ToString().ToLower() != "true")
                {
                    ServiceObjectProperty svcProp = _svcMethod.InputProperties[row["propsystemname"].ToString()];
                    DataRow[] inputPropsrows = _set.Tables["inputProps"].Select("propname = '" + Common.MakeQueryCompatible(row["propname"].ToString()) + "'");
                    bool showResult = false;
                    // An input property is skipped when another input property shares its display
                    // name, or when a parameter has its display name or its system name. Create
                    // All therefore never makes both a property and a parameter for one name.
                    if (inputPropsrows.Length > 1)
                    {
                        showResult = true;
                    }
                    else
                    {
                        inputPropsrows = _set.Tables["inputParams"].Select("propname = '" + Common.MakeQueryCompatible(row["propname"].ToString()) + "'");
                        if (inputPropsrows.Length == 1)
                        {
                            showResult = true;
                        }
                        else
                        {
                            inputPropsrows = _set.Tables["inputParams"].Select("propsystemname = '" + row["propsystemname"].ToString() + "'");
                            if (inputPropsrows.Length == 1)
                            {
                                showResult = true;
                            }
                        }
                    }
                    if (!showResult)
                        CreateSingle(row, svcProp, overrideMappings);
                    else
                    {
                        showDupNameMsg = true;
                        duplicatedNames[0] = inputPropsrows[0]["propname"].ToString();
                        duplicatedNames[1] = inputPropsrows[0]["propname"].ToString();
                    }
                }
            }
            #endregion
            #region Return property mappings
            for (int i = 0; i < _set.Tables["returnProps"].Rows.Count; ++i)
            {
                DataRow row = _set.Tables["returnProps"].Rows[i];
                if (row["isdeleted"].ToString().ToLower() != "true")
                {
                    ServiceObjectProperty svcProp = _svcMethod.ReturnProperties[row["propsystemname"].ToString()];
                    // A return property that is also an input is not created again. It copies the
                    // binding its input row just received.
                    bool isInputProp = _svcMethod.InputProperties.Contains(row["propsystemname"].ToString());
                    DataRow[] returnPropsrows = _set.Tables["returnProps"].Select("propname = '" + Common.MakeQueryCompatible(row["propname"].ToString()) + "'");
                    bool showResult = false;
                    if (returnPropsrows.Length > 1)
                    {
                        showResult = true;
                    }
                    else
                    {
                        returnPropsrows = _set.Tables["inputParams"].Select("propname = '" + Common.MakeQueryCompatible(row["propname"].ToString()) + "'");
                        if (returnPropsrows.Length == 1)
                        {
                            showResult = true;
                        }
                        else
                        {
                            returnPropsrows = _set.Tables["inputParams"].Select("propsystemname = '" + row["propsystemname"].ToString() + "'");
                            if (returnPropsrows.Length == 1)
                            {
                                showResult = true;
                            }
                        }
                    }
                    if (!showResult)
                    {
                        if (!isInputProp)
                        {
                            CreateSingle(row, svcProp, overrideMappings);
                        }
                        else
                        {
                            DataRow[] inputProp = _set.Tables["inputProps"].Select("propsystemname = '" + row["propsystemname"].ToString() + "'");
                            if (inputProp.Length == 1)
                            {
                                row["propboundtotype"] = inputProp[0]["propboundtotype"].ToString();
                                row["propboundtosystemname"] = inputProp[0]["propboundtosystemname"].ToString();
                                row["propboundtoname"] = inputProp[0]["propboundtoname"].ToString();
                                row["boundtosodef"] = inputProp[0]["boundtosodef"].ToString();
                                row["propboundtotypedisplay"] = inputProp[0]["propboundtotypedisplay"].ToString();
                            }
                        }
                    }
                    else
                    {
                        showDupNameMsg = true;
                        duplicatedNames[0] = returnPropsrows[0]["propname"].ToString();
                        duplicatedNames[1] = returnPropsrows[0]["propname"].ToString();
                    }
                }
                // Runs inside the loop, so Clear All is enabled only when returnProps has at least
                // one row.
                ClearAllImage.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
                ClearAllButton.IsEnabled = true;
            }
            #endregion
            if (showDupNameMsg)
            {
                F.ModalWindowButtonTypes[] buttons = new F.ModalWindowButtonTypes[1];
                buttons[0] = F.ModalWindowButtonTypes.Ok;
                IntPtr hwnd;
                if (_window != null && _window.WindowHandle != IntPtr.Zero)
                    hwnd = _window.WindowHandle;
                else
                    hwnd = base.Wizard.Host.WindowHandle;
                ModalWindow.ShowMessage(hwnd, F.ModalWindowIconTypes.Information, Resource.InformationHead, String.Format(Resource.DuplicateDispNames, duplicatedNames), buttons);
            }
        }

        /// <summary>
        /// Double-clicking a row's text, border or panel opens Assign for that list, but only while
        /// the page is editable.
        /// </summary>
        private void List_DoubleClick(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this._editable)
            {
                if (((ListView)sender).SelectedIndex > -1)
                    if (e.OriginalSource is System.Windows.Controls.Border || e.OriginalSource is System.Windows.Controls.TextBlock || e.OriginalSource is System.Windows.Controls.StackPanel)
                        if (e.OriginalSource is System.Windows.Controls.Border == false || !(((System.Windows.Controls.Border)e.OriginalSource).Background is LinearGradientBrush))
                        {
                            _lastListViewClicked = sender as ListView;
                            Assign_Property(sender, e);
                        }

            }
        }
    }
}
