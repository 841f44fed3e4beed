/*
 * Turns an XML app definition into a generated app on the server, with IApp as the model that
 * every step reads and changes. The steps run in a fixed order. Parse the schema, cache
 * environment fields, then record installed framework views, forms and SmartObjects in the
 * AppFramework component. Next load global style settings, generate and publish SmartObjects,
 * build forms and views, check them in, create workflows and inject app settings. The static
 * ConnectionSettings supplies every server connection. Results go back as a seven-slot string
 * array: status, source, stack trace, landing form, registration form, category id and registered
 * app id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Categories.Client;
using SourceCode.Designer.Client;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.Forms.Authoring;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation
{
    internal class AppCreator : IDisposable
    {
        #region Global Variables

        /// <summary>
        /// The intermediate model built by SchemaParser; it must be assigned before any framework,
        /// setting or form step runs, since all of them read or add to it.
        /// </summary>
        internal IntermediateApp IApp { get; set; }
        internal DebugOutput DebugOutput = new DebugOutput();
        /// <summary>
        /// Stays -1 until CheckUserCategoryExists copies the category manager's system id into it.
        /// </summary>
        protected int _categorySystemId = -1;
        /// <summary>
        /// Filled by StoreEnvironmentFields; GetEnvironmentField loops over it, so calling that
        /// first throws a NullReferenceException on the null collection.
        /// </summary>
        internal EnvironmentSettings.Client.EnvironmentFieldCollection EnvironmentFields;
        #endregion

        #region Cleanup
        public void Dispose()
        {
            // ConnectionSettings is static and shared, so it is only disposed when the overseer
            // reports at most one thread, leaving it open for other concurrent generations.
            if (AppOverseer.ThreadCount <= 1)
                ConnectionSettings.Dispose();

            // After this the instance cannot log or look up environment fields again, so each
            // AppCreator serves a single generation.
            DebugOutput = null;
            EnvironmentFields = null;
        }
        #endregion
        #region Environment Fields
        internal void StoreEnvironmentFields()
        {
            // Connects with the host server's connection string, initializes and refreshes so
            // CurrentEnvironment reflects the server, copies out the field collection and
            // disconnects; the copied collection is what later lookups use.
            EnvironmentSettings.Client.EnvironmentSettingsManager environmentSettingsManager = new EnvironmentSettings.Client.EnvironmentSettingsManager(true);
            environmentSettingsManager.ConnectionString = ConnectionSettings.HostServerConnection.ConnectionString;
            environmentSettingsManager.ConnectToServer(environmentSettingsManager.ConnectionString);
            environmentSettingsManager.InitializeSettingsManager(true);
            environmentSettingsManager.Refresh();

            EnvironmentFields = environmentSettingsManager.CurrentEnvironment.EnvironmentFields;
            environmentSettingsManager.Disconnect();
        }

        internal EnvironmentSettings.Client.EnvironmentField GetEnvironmentField(Guid fieldTypeId)
        {            
            // Get Default instance
            foreach (EnvironmentSettings.Client.EnvironmentField field in EnvironmentFields)
            {
                // The first pass returns the default field of the requested type; Guid.Parse
                // throws a FormatException if any field's FieldTypeId is not a GUID string.
                if (Guid.Parse(field.FieldTypeId) == fieldTypeId && field.IsDefaultField)
                {
                    return field;
                }
            }

            // Get any other instance
            foreach (EnvironmentSettings.Client.EnvironmentField field in EnvironmentFields)
            {
                // Fallback when no default exists: the first field of that type in collection
                // order. When nothing matches, the method returns null.
                if (Guid.Parse(field.FieldTypeId) == fieldTypeId)
                {
                    return field;
                }
            }
            return null;
        }
        #endregion

        #region App Creation

        /// <summary>
        /// Development path: same pipeline as CreateApp, but from a raw XML string, with a dated
        /// category and system name and an optional loadSystemName that reuses existing
        /// SmartObjects. Returns the same seven-slot array, or a fixed test result for TEST apps.
        /// </summary>
        internal string[] DevCreateApp(string xml, string loadSystemName)
        {
            Stopwatch sw = DebugOutput.NewStopwatch();

            SchemaParser parser = new SchemaParser(this);
            IApp = parser.ParseXmlSchema(SchemaParser.DeserializeString(xml));

            StoreEnvironmentFields();

            //Store the Framework Objects that will be needed throughout.
            StoreFrameworkArtifacts();

            LoadGlobalAppSettings();

            //Generate AppSettingValues
            IApp.CreateAppSettingValues();

            string currentCategory = IApp.Category;
            // The parsed system name is kept so the workflow's system name can later be rewritten
            // by substituting it with the generated one.
            string originalSN = IApp.SystemName;

            #region Generate dynamic Category, System Name, and Display Name

            string today = DateTime.Now.ToString("MMdd");
            int nextAppInd = 0;
            string subAppFolder;
            // The next free number is one more than the highest child category under today's MMdd
            // category. For example, with children "01" and "07" under "0315" the result is 8,
            // giving category "0315\08" and system name "0315_08". Every child name must parse as
            // an integer or Int32.Parse throws.
            if (ConnectionSettings.CategoryManager.Categories.Any(cat => cat.Name == today))
            {
                foreach (Category testApp in ConnectionSettings.CategoryManager.Categories[today].GetChildCategories())
                {
                    int testAppInd = Int32.Parse(testApp.Name);
                    nextAppInd = testAppInd > nextAppInd ? testAppInd : nextAppInd;
                }
            }
            nextAppInd++;

            // Pads single digits to two characters (1 becomes "01"); from 10 on the number is used
            // as is.
            subAppFolder = nextAppInd < 10 ? "0" + nextAppInd.ToString() : nextAppInd.ToString();

            IApp.Category = today + @"\" + subAppFolder;
            IApp.SystemName = today + "_" + subAppFolder;
            IApp.DisplayName = IApp.SystemName;

            #endregion

            // The generated names are saved so they can be restored after an existing app's
            // SmartObjects have been loaded under its own names.
            string savedLocation = IApp.Category;
            string savedSN = IApp.SystemName;

            #region Generate static Categor, System Name, and Display Name

            if (!string.IsNullOrEmpty(loadSystemName))
            {
                // Inverse of the generated naming: "0315_08" becomes category "0315\08". Every
                // underscore is replaced, not just the first.
                IApp.Category = loadSystemName.Replace('_', '\\');
                IApp.SystemName = loadSystemName;
                IApp.DisplayName = IApp.SystemName;
            }

            #endregion

            if (IApp.Workflow != null)
            {
                // The workflow takes the new system name, its process name and a designer category
                // under a Workflows subfolder of the app category. The order matters because the
                // process name uses the rewritten system name.
                IApp.Workflow.SystemName = IApp.Workflow.SystemName.Replace(originalSN, IApp.SystemName);
                IApp.Workflow.SetProcessName(IApp.DisplayName, IApp.Workflow.SystemName);
                IApp.Workflow.DesignerCategory = IApp.Category + @"\Workflows\" + IApp.DisplayName;
            }

            // TEST apps only build and check in forms and views, then return a fixed array with
            // category id -1 and an empty GUID. They skip SmartObjects, workflows and setting
            // injection.
            if (IApp.AppType == AppType.TEST)
            {
                IApp.CreateFormsAndViews(this);

                CheckInArtefacts();

                return new[] { "Test done.", "", "", "", "", "-1", Guid.Empty.ToString() };
            }

            IApp.CreateSmartObjects(this);

            // A fresh app publishes its SmartObjects. A loaded app binds to the existing ones
            // instead and then switches back to the generated names, so forms and views land in
            // the new dated category.
            if (string.IsNullOrEmpty(loadSystemName))
            {
                IApp.PublishSmartObjects(this);
            }
            else
            {
                DevelopmentAid.UseExistingSmartObjects(IApp);


                IApp.Category = savedLocation;
                IApp.SystemName = savedSN;
                IApp.DisplayName = IApp.SystemName;
            }

            CreateFormsAndViews(IApp);

            if (string.IsNullOrEmpty(loadSystemName)) //Don't want to setup the workflow if you are loading an app for customization.
                CreateWorkflows(IApp.AppType);

            // Runs after forms and workflows exist.
            AppSettingInjector.Inject(this);

            DebugOutput.WriteStopwatch("Total Generation Time", "AppCreator", sw);
            DebugOutput.WriteStopwatchLog();

            return GetReturnValues();
        }

        /// <summary>
        /// Runs CreateApp and turns any exception into the same seven-slot layout. The exception's
        /// message, source and stack trace fill slots 0 to 2, and the category id is -1 when
        /// parsing failed before IApp or its category was set. The finally block disposes this
        /// instance whether generation succeeded or not.
        /// </summary>
        internal string[] AppCreationWrapper(XmlAppObject oApp)
        {
            try
            {
                return CreateApp(oApp);
            }
            catch (Exception ex)
            {
                DebugOutput.SerializeException(ex.Message, ex.Source, ex.StackTrace);

                return new[]
                           {
                               ex.Message, ex.Source, ex.StackTrace, "", "",
                               string.IsNullOrEmpty(IApp?.Category)
                                   ? "-1"
                                   : ConnectionSettings.CategoryServer.GetCategoryIdFromDisplayName(
                                       ConnectionSettings.CategoryManager.SystemId, IApp.Category, "\\", false)
                                       .ToString(),
                               Guid.Empty.ToString()
                           };
            }
            finally
            {
                Dispose();
            }
        }

        internal string[] CreateApp(XmlAppObject oApp)
        {
            // A null definition returns a three-message array without touching the server.
            if (oApp == null)
                return new[] { "Invalid App Definition", @"Unable to parse App Definition.", @"Please verify proper XML syntax and App structure." };

            Stopwatch sw = DebugOutput.NewStopwatch();

            SchemaParser parser = new SchemaParser(this);
            IApp = parser.ParseXmlSchema(oApp);

            StoreEnvironmentFields();

            //Store the Framework Objects that will be needed throughout.
            StoreFrameworkArtifacts();

            LoadGlobalAppSettings();

            //Generate AppSettingValues
            IApp.CreateAppSettingValues();


            //Generate SmartObjects
            IApp.CreateSmartObjects(this);

            //Create SmartObjects
            IApp.PublishSmartObjects(this);
            // Logged after publishing so the server-assigned identities appear in the debug
            // output.
            DebugOutput.WritePublishedSmartObjects(IApp);

            //Can't Create Forms and Views until SmartObjects have been published to save the Property IDs
            CreateFormsAndViews(IApp);

            //Push the App Workflow
            CreateWorkflows(IApp.AppType);

            AppSettingInjector.Inject(this);

            DebugOutput.WriteStopwatch("Total Generation Time", "AppCreator", sw);
            DebugOutput.WriteStopwatchLog();

            return GetReturnValues();
        }

        /// <summary>
        /// Builds the success array. Slot 0 is the status; slots 1 and 2 stay empty for error
        /// details. Slots 3 and 4 hold the landing and registration form system names, slot 5 the
        /// category id resolved from IApp.Category, and slot 6 the registered app id. Survey apps
        /// pick the landing form named "Landing"; other types take the first landing form. Indexing
        /// [0] needs at least one form of each type, which DevMapMissingForms supplies as
        /// placeholders.
        /// </summary>
        private string[] GetReturnValues()
        {
            string landingFormSN = (IApp.AppType == AppType.Survey)
                ? IApp.GetForm(FormType.Landing, "Landing").SystemName
                : IApp.GetFormsByType(FormType.Landing)[0].SystemName;

            return new[]
                       {
                           "Generation complete.", "", "", landingFormSN,
                           IApp.GetFormsByType(FormType.Registration)[0].SystemName,
                           ConnectionSettings.CategoryServer.GetCategoryIdFromDisplayName(
                               ConnectionSettings.CategoryManager.SystemId, IApp.Category, "\\", false).ToString(),
                           IApp.RegisteredAppId.ToString()
                       };

        }

        #endregion

        #region User Category Methods

        /// <summary>
        /// Resolves the category by display name with a backslash separator; the category server
        /// reports -1 for a name it cannot find. Also records the category system id in
        /// _categorySystemId as a side effect.
        /// </summary>
        private bool CheckUserCategoryExists(string userCategory)
        {
            //Assuming Everything has been set in the ConnectionSettings
            _categorySystemId = ConnectionSettings.CategoryManager.SystemId;

            int _categoryId = ConnectionSettings.CategoryServer.GetCategoryIdFromDisplayName(_categorySystemId, userCategory, @"\", false);

            //If the category exists, return true.
            if (_categoryId == -1)
                return false;
            return true;
        }

        /// <summary>
        /// Reads the category's GUID through a category SmartObject, then makes two permission
        /// calls on it. The first grants the given user view and execute rights. The second, for
        /// the Everyone role, denies view and sets the other rights to inherited allow.
        /// </summary>
        private static void SetUserCategoryPermissions(int categorySystemId, string userCategory, string userFqn)
        {
            //User Fields
            int CategoryId = ConnectionSettings.CategoryServer.GetCategoryIdFromDisplayName(categorySystemId, userCategory, @"\", false);
            SmartObject soCategory = ConnectionSettings.SmartObjectClientServer.GetSmartObject(Guid.Parse("8554945a-57cf-4ed5-b4a6-2fe0673c4b1b"));

            soCategory.MethodToExecute = "GetCategoryById";
            soCategory.GetMethod("GetCategoryById").Parameters["CategoryId_1"].Value = CategoryId.ToString();
            ConnectionSettings.SmartObjectClientServer.ExecuteScalar(soCategory);
            string CategoryGuid = soCategory.Properties["CategoryGuid"].Value;

            SmartObject soPermission = ConnectionSettings.SmartObjectClientServer.GetSmartObject(Guid.Parse("01af097d-2fba-4fba-8114-7e3124dc443f"));

            soPermission.MethodToExecute = "SetUserPermissions";
            soPermission.Properties["ObjectId"].Value = CategoryGuid;
            soPermission.Properties["IdentityType"].Value = "User";
            soPermission.Properties["Username"].Value = userFqn;
            soPermission.Properties["ViewRights"].Value = "Allow";
            soPermission.Properties["ExecuteRights"].Value = "Allow";
            ConnectionSettings.SmartObjectClientServer.ExecuteScalar(soPermission);

            // Clears the first call's values so only the properties set below are sent with the
            // role call.
            soPermission.ClearPropertyValues();
            soPermission.MethodToExecute = "SetUserPermissions";
            soPermission.Properties["ObjectId"].Value = CategoryGuid;
            soPermission.Properties["IdentityType"].Value = "Role";
            soPermission.Properties["Username"].Value = "Everyone";
            soPermission.Properties["ViewRights"].Value = "Deny";
            soPermission.Properties["CreateRights"].Value = "Inherited Allow";
            soPermission.Properties["ModifyRights"].Value = "Inherited Allow";
            soPermission.Properties["ExecuteRights"].Value = "Inherited Allow";
            soPermission.Properties["DeleteRights"].Value = "Inherited Allow";
            ConnectionSettings.SmartObjectClientServer.ExecuteScalar(soPermission);
        }
        #endregion

        #region Store Framework Artifacts

        /// <summary>
        /// Each call looks up an installed framework artifact by system name and appends an
        /// intermediate record to the AppFramework component, where later steps find it by
        /// FrameworkType. This must run after parsing and before LoadGlobalAppSettings, which reads
        /// the AppWizardAppSetting entry added here.
        /// </summary>
        internal void StoreFrameworkArtifacts()
        {
            Stopwatch sw = DebugOutput.NewStopwatch();

            //Framework Views
            StoreFrameworkArtifact(FrameworkType.WorkflowReport, ViewType.Framework, "com.K2.App.Framework.Core.ItemView.ProcessOverviewReport");
            StoreFrameworkArtifact(FrameworkType.ActionBarSubmit, ViewType.Framework, "com.K2.App.Framework.Core.ItemView.ActionBarSubmit");
            // The view overload returns its record, so the review action bar's area title can be
            // set straight from the resource messages.
            StoreFrameworkArtifact(FrameworkType.ActionBarReview, ViewType.Framework, "com.K2.App.Framework.Core.ItemView.ActionBarReview").AreaItemControlTitle =
                Base.Resources.Messages.AreaItem_ActionBarReview_Title;
            StoreFrameworkArtifact(FrameworkType.FormHeaderThin, ViewType.Framework, "com.K2.App.Framework.Core.ItemView.FormHeaderThin");
            StoreFrameworkArtifact(FrameworkType.FormFooter, ViewType.Framework, "com.K2.App.Framework.Core.ItemView.FormFooter");
            StoreFrameworkArtifact(FrameworkType.FormHeaderFull, ViewType.Framework, "com.K2.App.Framework.Core.ItemView.FormHeaderFull");
            StoreFrameworkArtifact(FrameworkType.DeploymentMessage, ViewType.Framework, "com.K2.App.Framework.Core.ItemView.DeploymentMessage");
            StoreFrameworkArtifact(FrameworkType.FormInfo, ViewType.Framework, "com.K2.App.Framework.Core.ItemView.FormInfo");
            StoreFrameworkArtifact(FrameworkType.LaunchNotification, ViewType.Framework, "com.K2.App.Framework.Extension.GeneralNotification.ItemView.LaunchNotification");
            StoreFrameworkArtifact(FrameworkType.AppsFavorite, ViewType.Framework, "com.K2.App.Framework.Core.ItemView.AppsFavorite");

            //Framework Submit Forms
            StoreFrameworkArtifact(FrameworkType.NotificationMessageDetail, FormType.Framework, "com.K2.App.Framework.Extension.GeneralNotification.Form.SubmitMessageDetail");
            StoreFrameworkArtifact(FrameworkType.CSVExport, FormType.Framework, "com.K2.System.AppWizard.Form.SubmitExportAppData");
            StoreFrameworkArtifact(FrameworkType.PostSubmit, FormType.Framework, "com.K2.App.Framework.Core.Form.ReadonlyReviewSubmitted");

            //Framework SmartObjects
            StoreFrameworkSmartObject(FrameworkType.AppSettingGroup, "com_K2_App_Framework_Core_SmartObject_AppSettingGroup");
            StoreFrameworkSmartObject(FrameworkType.RegisteredApplication, "com_K2_App_Framework_Core_SmartObject_RegisteredApp");
            StoreFrameworkSmartObject(FrameworkType.RegisteredApplicationForm, "com_K2_App_Framework_Core_SmartObject_RegisteredAppForm");

            IntermediateSmartObject iWorkspaceLink = StoreFrameworkSmartObject(FrameworkType.WorkspaceNavigationLink, "com_K2_System_Management_Workspace_SmartObject_NavigationLink_Data");
            // These workspace SmartObjects use their own method names, so the CRUDL map is
            // overridden with List, Load and Save for the operations the generator calls.
            iWorkspaceLink.Methods[CRUDL.List] = "List";
            iWorkspaceLink.Methods[CRUDL.Read] = "Load";
            iWorkspaceLink.Methods[CRUDL.Update] = "Save";

            IntermediateSmartObject iWorkspaceScheme = StoreFrameworkSmartObject(FrameworkType.WorkspaceNavigationScheme, "com_K2_System_Management_Workspace_SmartObject_NavigationSchemeData");
            iWorkspaceScheme.Methods[CRUDL.List] = "List";

            IntermediateSmartObject iWorkspaceStyle = StoreFrameworkSmartObject(FrameworkType.WorkspaceNavigationLinkStyle, "com_K2_System_Management_Workspace_SmartObject_NavigationLinkStyle_Data");
            iWorkspaceStyle.Methods[CRUDL.List] = "List";

            IntermediateSmartObject iWorkspaceTarget = StoreFrameworkSmartObject(FrameworkType.WorkspaceNavigationTargetType, "com_K2_System_Management_Workspace_SmartObject_NavigationTargetType_Data");
            iWorkspaceTarget.Methods[CRUDL.List] = "List";

            StoreFrameworkSmartObject(FrameworkType.AppWizardAppSetting, "com_K2_AppGenerationWizard_SmartObject_AppSetting");

            DebugOutput.WriteStopwatch("Store Framework Artifacts", "AppCreator", sw);
        }

        /// <summary>
        /// Loads the view definition, logs its XML and copies its display name and GUID. Control,
        /// field and parameter details are recorded into the record through ViewBase. The record
        /// joins the AppFramework component only after the load succeeds.
        /// </summary>
        internal IntermediateView StoreFrameworkArtifact(FrameworkType objectName, ViewType type, string systemName)
        {
            IntermediateView iView;
            try
            {
                using (View view = new View(ConnectionSettings.FormsManager.GetViewDefinition(systemName)))
                {
                    DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, view.ToXml(), DebugOutput.GetCurrentMethod(), view.Name, DebugOutput.GetLineNumber(), false);
                    iView = new IntermediateView
                                {
                                    ViewType = type,
                                    SystemName = systemName,
                                    FriendlyName = view.DisplayName,
                                    ObjectName = objectName.ToString(),
                                    FrameworkType = objectName,
                                    Guid = view.Guid
                                };
                    ViewBase.StoreControlsFieldsParameters(view, iView, new List<string>());
                }
            }
            catch (NullReferenceException nex)
            {
                // A missing view shows up as a NullReferenceException inside the block. It is
                // rethrown with the system name so the failure points at the absent framework
                // artifact.
                throw new Exception("Framework view '" + systemName + "' not found.  Please verify that the Framework is installed and up to date. "+nex.Message);
            }
            IApp.GetAppComponent(AppComponentType.AppFramework).IntermediateViews.Add(iView);
            return iView;
        }

        /// <summary>
        /// Form overload: records the form's display name and GUID and maps each form parameter
        /// name to its GUID for later parameter bindings. Unlike the view overload it returns
        /// nothing.
        /// </summary>
        internal void StoreFrameworkArtifact(FrameworkType objectName, FormType type, string systemName)
        {
            FormInfo fi;
            IntermediateForm iForm;
            try
            {
                fi = ConnectionSettings.FormsManager.GetForm(systemName);
                iForm = new IntermediateForm
                            {
                                FormType = type,
                                SystemName = systemName,
                                FriendlyName = fi.DisplayName,
                                ObjectName = objectName.ToString(),
                                FrameworkType = objectName,
                                Guid = fi.Guid
                            };
            }
            catch (NullReferenceException nex)
            {
                throw new Exception("Framework view '" + systemName + "' not found.  Please verify that the Framework is installed and up to date. " + nex.Message);
            }
            // Runs outside the try block, so an exception here is not converted into the not-found
            // message.
            foreach (FormParameter fp in fi.Parameters)
            {
                iForm.ParameterDefinitionIds.Add(fp.Name, fp.Guid);
            }
            IApp.GetAppComponent(AppComponentType.AppFramework).IntermediateForms.Add(iForm);
        }

        /// <summary>
        /// Records a framework SmartObject's GUID and uses its first Autonumber property as the ID
        /// column, or an empty string when it has none. Lookup failures are not caught here and
        /// reach the caller unchanged.
        /// </summary>
        internal IntermediateSmartObject StoreFrameworkSmartObject(FrameworkType objectName, string systemName)
        {
            IntermediateSmartObject iSmartObject = new IntermediateSmartObject { ObjectName = objectName.ToString(), FrameworkType = objectName, SystemName = systemName };
                {
                    SmartObject smo = ConnectionSettings.SmartObjectClientServer.GetSmartObject(systemName);
                    SmartProperty smartProperty = smo.Properties.Cast<SmartProperty>().FirstOrDefault(p => p.Type == PropertyType.Autonumber);
                    iSmartObject.IDColumn = (smartProperty != null) ? smartProperty.Name : "";
                    iSmartObject.Guid = smo.Guid;
                }
            IApp.GetAppComponent(AppComponentType.AppFramework).IntermediateSmartObjects.Add(iSmartObject);
            return iSmartObject;
        }

        /// <summary>
        /// Lists the FormsImage SmartObject filtered by name and returns the first match's ID. When
        /// no image matches it returns an empty string.
        /// </summary>
        internal string GetImageId(string name)
        {
            Stopwatch sw = DebugOutput.NewStopwatch();
            SmartObject soImage = ConnectionSettings.SmartObjectClientServer.GetSmartObject("FormsImage");
            soImage.MethodToExecute = "GetList";
            soImage.Properties["Name"].Value = name;
            SmartObject smartObject = ConnectionSettings.SmartObjectClientServer.ExecuteList(soImage).SmartObjectsList.Cast<SmartObject>().FirstOrDefault();

            DebugOutput.WriteStopwatch("Fetch Registered Image", name, sw);

            if (smartObject == null) return string.Empty;
            return smartObject.Properties["ID"].Value;
        }

        #endregion

        #region App Type Constructors

        /// <summary>
        /// Maps the app type to its model subclass; List apps use the collaboration model, and any
        /// unlisted type gets the base IntermediateApp.
        /// </summary>
        internal IntermediateApp CreateIntermediateApp(AppType appType)
        {
            switch (appType)
            {
                case AppType.DataApproval:
                    return new Generation.DataApproval.DataApprovalApp();
                case AppType.Survey:
                    return new Generation.Survey.SurveyApp();
                case AppType.List:
                    return new Generation.Collaboration.CollaborationApp();
                case AppType.TEST:
                    return new Generation.TestApp.TestApp();
                default:
                    return new IntermediateApp();
            }
        }
        #endregion

        #region Form And View Methods

        /// <summary>
        /// Check-in runs only when DevMapMissingForms returns true, which is when both landing and
        /// registration forms already existed. If either was missing, a placeholder is added and
        /// nothing is checked in.
        /// </summary>
        private void CreateFormsAndViews(IntermediateApp iApp)
        {
            iApp.CreateFormsAndViews(this);

            if (DevMapMissingForms())
                CheckInArtefacts();
        }

        #endregion

        #region Workflow Methods

        /// <summary>
        /// Builds the workflow creator input and generates the workflow. The main SmartObject is
        /// the "Header" object for surveys, otherwise the first AppPrimary SmartObject, and the
        /// settings SmartObject is the first in the AppSetting component. Form references are
        /// resolved to app setting GUIDs by matching setting titles to form friendly names. These
        /// lookups dereference their results, so each referenced object, form and setting must
        /// exist.
        /// </summary>
        private void CreateWorkflow()
        {
            Stopwatch sw = DebugOutput.NewStopwatch();
            IntermediateSmartObject enhancedDataObject = (IApp.AppType == AppType.Survey)
                                                             ? IApp.GetSmartObjectByObjectName("Header")
                                                             : IApp.GetAppComponent(AppComponentType.AppPrimary).IntermediateSmartObjects.FirstOrDefault();
            IntermediateSmartObject appSetting = IApp.GetAppComponent(AppComponentType.AppSetting).IntermediateSmartObjects.FirstOrDefault();


            IApp.Workflow.Settings = new WorkflowCreatorInput
                                         {
                                             ProjectName = IApp.NameSpace,
                                             ProcessName = IApp.Workflow.SystemName,
                                             DestinationSmartObjectGUID = Guid.Empty,
                                             DestinationSmartObjectSystemName = string.Empty,
                                             MainSmartObjectGUID = enhancedDataObject.Guid,
                                             MainSmartObjectSystemName = enhancedDataObject.SystemName,
                                             MainSmartObjectDisplayName = enhancedDataObject.FriendlyName,
                                             OverviewFormID = IApp.AppSettings.FirstOrDefault(a => a.Title == "App Overview Form").Guid,
                                             SettingsSmartObjectGUID = appSetting.Guid,
                                             SettingsSmartObjectSystemName = appSetting.SystemName,
                                             MainSmartObjectIDPropertySystemName = enhancedDataObject.IDColumn,
                                             AppName = Constants.RegexNonAlphaNumericSpace.Replace(IApp.DisplayName, "").Trim(),
                                             AppSystemName = IApp.SystemName,
                                             MainFieldDisplayName = enhancedDataObject.PrimaryColumn,
                                             MainFieldSystemName = enhancedDataObject.PrimaryColumn,
                                             AppType = IApp.AppType.ToString(),
                                             ProcessTemplate = IApp.Workflow.WorkflowType.ToString(),
                                             CategoryID = ConnectionSettings.CategoryServer.GetCategoryIdFromDisplayName(
                                                 ConnectionSettings.CategoryManager.SystemId,
                                                 IApp.Workflow.DesignerCategory, @"\", true),
                                                                                          OwnerFQN = IApp.AppOwnerFQN,
                                             ApprovalConfig = GetWorkflowDetails()
                                         };

            // With steps, the destination is the SmartObject named after the first step, and the
            // review form is the setting titled like that step's review approval form. Without
            // steps, the first review approval form is used and the destination stays empty.
            if (IApp.Workflow.Steps.Count > 0)
            {
                string firstStepSystemName = IApp.Workflow.Steps.FirstOrDefault().SystemName;
                IntermediateSmartObject firstApprovalObject = IApp.GetSmartObjectByObjectName(firstStepSystemName);

                IApp.Workflow.Settings.DestinationSmartObjectGUID = firstApprovalObject.Guid;
                IApp.Workflow.Settings.DestinationSmartObjectSystemName = firstApprovalObject.SystemName;
                IApp.Workflow.Settings.ReviewFormGUID =
                    (IApp.AppSettings.FirstOrDefault(
                        a =>
                        a.Title ==
                        IApp.GetFormsByType(FormType.ReviewApproval).FirstOrDefault(f => f.ObjectName == firstStepSystemName).
                            FriendlyName)).Guid;
            }
            else
                IApp.Workflow.Settings.ReviewFormGUID =
                    (IApp.AppSettings.FirstOrDefault(
                        a =>
                        a.Title == IApp.GetFormsByType(FormType.ReviewApproval).FirstOrDefault().FriendlyName)).Guid;

            // The settings are serialized to JSON for the debug log before generation, so they can
            // be inspected even when generation fails.
            DebugOutput.WriteStringToDebugLog(ArtifactType.ProcessXML, new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(IApp.Workflow.Settings), "CreateWorkflow", "IApp.Workflow.Settings", 494, true);

            WorkflowCreator creator = new WorkflowCreator();
            DeploymentResult result = creator.GenerateWorkflow(IApp.Workflow.Settings);

            // Only the first reported exception is kept as the inner exception; a failure with no
            // exceptions gets a plain message.
            if (!result.Success)
            {
                if (result.Exceptions.Count > 0)
                    throw new Exception("Error generating Workflow", result.Exceptions[0]);
                throw new Exception("Error generating Workflow");
            }

            DebugOutput.WriteStopwatch("Workflow Generation", "AppCreator", sw);
        }

        /// <summary>
        /// DataApproval and Survey apps always get a workflow, and List apps only when the
        /// definition includes one. TEST and any other type get none.
        /// </summary>
        private void CreateWorkflows(AppType appType)
        {
            switch (appType)
            {
                case AppType.DataApproval:
                case AppType.Survey:
                    CreateWorkflow();
                    break;
                case AppType.List:
                    if (IApp.Workflow != null)
                    {
                        CreateWorkflow();
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the approval configuration with keys numbered from 1. With steps named "Manager"
        /// and "Finance", it yields ApproversSmO1, ApprovalFormGUID1 and ApprovalType1, then the
        /// same three keys ending in 2. Without steps, it adds one ApprovalFormGUIDn per review
        /// approval form. ReworkFormGUID and DeleteFormGUID are added only when their form or
        /// setting exists.
        /// </summary>
        private Dictionary<string, string> GetWorkflowDetails()
        {
            Dictionary<string, string> details = new Dictionary<string, string>();

            if (IApp.Workflow != null)
            {
                List<IntermediateForm> approvalForms = IApp.GetFormsByType(FormType.ReviewApproval);

                if (IApp.Workflow.Steps.Count > 0)
                    for (int i = 0; i < IApp.Workflow.Steps.Count; i++)
                    {
                        string stepName = IApp.Workflow.Steps[i].SystemName;
                        details.Add("ApproversSmO" + (i + 1), IApp.GetSmartObjectByObjectName(stepName).Guid.ToString());
                        details.Add("ApprovalFormGUID" + (i + 1), IApp.AppSettings.FirstOrDefault(
                            a => a.Title == approvalForms.FirstOrDefault(f => f.ObjectName == stepName).FriendlyName).Guid.ToString());
                        details.Add("ApprovalType" + (i + 1), IApp.Workflow.Steps[i].Type.ToString());
                    }
                else
                    for (int i = 0; i < approvalForms.Count; i++)
                    {
                        IntermediateAppSetting theSetting =
                            IApp.AppSettings.FirstOrDefault(a => a.Title == approvalForms[i].FriendlyName);
                        details.Add("ApprovalFormGUID" + (i + 1), theSetting.Guid.ToString());
                    }
            }

            IntermediateForm reworkForm = IApp.GetFormsByType(FormType.ReviewQuery).FirstOrDefault();
            if (reworkForm != null)
                details.Add("ReworkFormGUID",
                            IApp.AppSettings.FirstOrDefault(a => a.Title == reworkForm.FriendlyName).Guid.ToString());

            IntermediateAppSetting deleteForm = IApp.AppSettings.FirstOrDefault(a => a.Title == "Delete Form");
            if (deleteForm != null)
                details.Add("DeleteFormGUID", deleteForm.Guid.ToString());

            return details;
        }

        #endregion
    

    #region Check In Artifacts

    /// <summary>
    /// Adds a placeholder landing form to the survey-owner component and a placeholder registration
    /// form to the administrator component when those are absent. The placeholders let
    /// GetReturnValues index the form lists. Returns true only when neither form was missing.
    /// </summary>
    private bool DevMapMissingForms()
        {
            bool anyMissingForms = true;
            if (IApp.GetFormsByType(FormType.Landing).Count == 0) //Updated 1201.16 to push the landing form into the backup app if not available.
            {
                IApp.GetAppComponent(AppComponentType.AppSurveyOwner).IntermediateForms.Add(new IntermediateForm
                                                                                                  {
                                                                                                      FormType = FormType.Landing,
                                                                                                      SystemName = "Not yet created.", //This triggers a -1 returned to the Generator aspx which will have to be caught.
                                                                                                  });
                anyMissingForms = false;
            }
            if (IApp.GetFormsByType(FormType.Registration).Count == 0) //Updated 1201.16 to push the registration form into the backup app if not available.
            {
                IApp.GetAppComponent(AppComponentType.AppAdministrator).IntermediateForms.Add(new IntermediateForm
                {
                    FormType = FormType.Registration,
                    SystemName = "Not yet created.", //This triggers a -1 returned to the Generator aspx which will have to be caught.
                });
                anyMissingForms = false;
            }
            return anyMissingForms;
        }

        /// <summary>
        /// Gathers every generated view and form into one batch of contexts and checks them in with
        /// a single call.
        /// </summary>
        private void CheckInArtefacts()
        {
            Stopwatch sw = DebugOutput.NewStopwatch();

            List<Context> checkInContexts = new List<Context>();

            foreach (IntermediateAppComponent iAppComponent in IApp.AppComponents)
            {
                foreach (IntermediateView iView in iAppComponent.IntermediateViews)
                {
                    // Framework views are skipped except the status bar, form behaviour,
                    // navigation bar and deployment configuration types; all views from the other
                    // components are included.
                    if (iAppComponent.AppComponentType != AppComponentType.AppFramework || iView.FrameworkType == FrameworkType.StatusBar || iView.FrameworkType == FrameworkType.FormBehaviour || iView.FrameworkType == FrameworkType.NavigationBar || iView.FrameworkType == FrameworkType.DeployConfig)
                    {
                        Guid iViewGUID = iView.Guid;
                        bool fIncludeInArray = true;
                        // Linear scan to de-duplicate by GUID, since the same artifact can appear
                        // in several components.
                        foreach (Context ctx in checkInContexts)
                        {
                            if (ctx.Guid == iViewGUID)
                            {
                                fIncludeInArray = false;
                                break;
                            }
                        }
                        if (fIncludeInArray)
                            checkInContexts.Add(new Context(ContextType.View, iViewGUID, iView.SystemName));
                    }
                }
                foreach (IntermediateForm iForm in iAppComponent.IntermediateForms)
                {
                    // Every form from the framework component is excluded; only generated forms
                    // are checked in.
                    if (iAppComponent.AppComponentType != AppComponentType.AppFramework)
                    {
                        Guid iFormGUID = iForm.Guid;
                        bool fIncludeInArray = true;
                        foreach (Context ctx in checkInContexts)
                        {
                            if (ctx.Guid == iFormGUID)
                            {
                                fIncludeInArray = false;
                                break;
                            }
                        }
                        if (fIncludeInArray)
                            checkInContexts.Add(new Context(ContextType.Form, iFormGUID, iForm.SystemName));
                    }
                }
            }

            // The server call is skipped when nothing was collected. A NotCheckedInException is
            // rethrown with a message about a checked-out dependency.
            if (checkInContexts.Count > 0)
            {
                try
                {
                    ConnectionSettings.FormsManager.CheckInContexts(checkInContexts);
                }
                catch (NotCheckedInException)
                {
                    throw new Exception("A dependent form or view is checked out.  Please verify that all App Framework forms and views are checked in.");
                }
            }

            DebugOutput.WriteStopwatch("Check In Contexts", "AppCreator", sw);
        }
        #endregion

        #region App Setting Methods

        /// <summary>
        /// Reads the global style and workspace settings through the AppWizardAppSetting framework
        /// SmartObject, so StoreFrameworkArtifacts must have run first. The Read method name is set
        /// once and reused for each setting lookup. The workspace scheme and header ids must be
        /// GUID strings, or the Guid constructor throws a FormatException.
        /// </summary>
        internal void LoadGlobalAppSettings()
        {
            IntermediateSmartObject iAppSetting = (IntermediateSmartObject)IApp.GetFrameworkObject(FrameworkType.AppWizardAppSetting);
            using (SmartObject soAppSetting = ConnectionSettings.SmartObjectClientServer.GetSmartObject(iAppSetting.SystemName))
            {
                soAppSetting.MethodToExecute = iAppSetting.Methods[CRUDL.Read];
                IApp.AppStyle.FormTheme = LoadGlobalAppSetting(soAppSetting, new Guid("135BE239-78F3-47AA-81D2-760A0A077799"));
                IApp.AppStyle.FormColor = LoadGlobalAppSetting(soAppSetting, new Guid("c749c5f8-4cf7-4d8e-8143-f7ffe1da4c2b"));
                IApp.AppStyle.PageColor = LoadGlobalAppSetting(soAppSetting, new Guid("1df26ba1-64a1-46d0-a924-5c33481649c1"));
                IApp.AppStyle.ReadOnlyTextAreaBorderColor = LoadGlobalAppSetting(soAppSetting, new Guid("5dc3e53c-6945-40e4-ae3f-2ed5bf7c0539"));
                IApp.AppStyle.ReadOnlyTextAreaBackgroundColor = LoadGlobalAppSetting(soAppSetting, new Guid("851cfbfb-46f4-4f79-9e0d-a1c41430da6c"));
                IApp.WorkspaceSchemeId = new Guid(LoadGlobalAppSetting(soAppSetting, new Guid("d482b320-a018-4dd2-a719-fa01fc1633b4")));
                IApp.WorkspaceHeaderId = new Guid(LoadGlobalAppSetting(soAppSetting, new Guid("531c7af8-03c1-4fe8-997a-bc7d4d7b7346")));
                IApp.WorkspaceHeaderName = LoadGlobalAppSetting(soAppSetting, new Guid("a4798d11-c840-4865-b790-6f992370b7a4"));
            }
        }

        /// <summary>
        /// Executes the read for one setting id and returns its Value. A null or empty value throws
        /// a NullReferenceException naming the id, which stops generation. Property values are
        /// cleared afterwards so the next lookup on the same SmartObject starts without this one's
        /// values.
        /// </summary>
        private static string LoadGlobalAppSetting(SmartObject smoAppSetting, Guid appSettingId)
        {
            smoAppSetting.Properties["AppSettingID"].Value = appSettingId.ToString();
            ConnectionSettings.SmartObjectClientServer.ExecuteScalar(smoAppSetting);
            string theValue = smoAppSetting.Properties["Value"].Value;
            if (String.IsNullOrEmpty(theValue)) throw new NullReferenceException(String.Format(Resources.errorNullAppSetting, appSettingId.ToString()));
            smoAppSetting.ClearPropertyValues();
            return theValue;
        }
        #endregion

    }
}
