namespace SourceCode.Forms.SP15.Artifacts {
    /// <summary>
    ///   Een sterk getypeerde resourceklasse voor het opzoeken van gelokaliseerde tekenreeksen enz.
    /// </summary>
    // Deze klasse is automatisch gegenereerd door de klasse StronglyTypedResourceBuilder
    // door gebruik te maken van een hulpprogramma als ResGen of Visual Studio.
    // Als u een lid wilt toevoegen of verwijderen, bewerkt u het .ResX-bestand en vervolgens
    // voert u ResGen opnieuw uit met de optie /str, of u bouwt uw VS-project opnieuw.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourneert de in de cache opgeslagen ResourceManager die door deze klasse wordt gebruikt.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Forms.SP15.Artifacts.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overschrijft de CurrentUICulture-huidige-thread-eigenschap voor alle
        ///   resourceopzoekingen die deze sterk getypeerde resourceklasse toepassen.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Versions And Running Instances.
        /// </summary>
        public static string AllVersionsAndRunningInstances {
            get {
                return ResourceManager.GetString("AllVersionsAndRunningInstances", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The designer (AppDesigner.aspx) is displayed in an iFrame. This provides a search interface on all artifacts within this environment..
        /// </summary>
        public static string AppDescription {
            get {
                return ResourceManager.GetString("AppDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Learn more.
        /// </summary>
        public static string AppTemplateActionLink {
            get {
                return ResourceManager.GetString("AppTemplateActionLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start your development project by choosing an App Template..
        /// </summary>
        public static string AppTemplateDescriptionText {
            get {
                return ResourceManager.GetString("AppTemplateDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ok.
        /// </summary>
        public static string CannotDeleteCloseButtonText {
            get {
                return ResourceManager.GetString("CannotDeleteCloseButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The item(s) cannot be deleted, because they are used by the following applications:.
        /// </summary>
        public static string CannotDeleteText {
            get {
                return ResourceManager.GetString("CannotDeleteText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure Application.
        /// </summary>
        public static string ConfigureApplication {
            get {
                return ResourceManager.GetString("ConfigureApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create Package.
        /// </summary>
        public static string CreatePackage {
            get {
                return ResourceManager.GetString("CreatePackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete all.
        /// </summary>
        public static string DeleteAll {
            get {
                return ResourceManager.GetString("DeleteAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete all test data for the selected items?.
        /// </summary>
        public static string DeleteAllConfirmation {
            get {
                return ResourceManager.GetString("DeleteAllConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete All Items.
        /// </summary>
        public static string DeleteAllItems {
            get {
                return ResourceManager.GetString("DeleteAllItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All the selected workflows will be removed from design and runtime environment. Are you sure you want to continue ?.
        /// </summary>
        public static string DeleteWorkflowConfirmation {
            get {
                return ResourceManager.GetString("DeleteWorkflowConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deploy Package.
        /// </summary>
        public static string DeployPackage {
            get {
                return ResourceManager.GetString("DeployPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Some of the selected artifacts are checked out. Ensure that all the artifacts are checked-in before proceeding. .
        /// </summary>
        public static string EnsureArtifactsAreCheckedIn {
            get {
                return ResourceManager.GetString("EnsureArtifactsAreCheckedIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error executing the SmartObject.
        /// </summary>
        public static string error_ExecuteSO {
            get {
                return ResourceManager.GetString("error_ExecuteSO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SmartForms Category ID could not be parsed..
        /// </summary>
        public static string ErrorCategoryIdCast {
            get {
                return ResourceManager.GetString("ErrorCategoryIdCast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SmartForms Category ID is not set..
        /// </summary>
        public static string ErrorCategoryIdNotSet {
            get {
                return ResourceManager.GetString("ErrorCategoryIdNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to retrieve Title of selected Category.
        /// </summary>
        public static string ErrorGetCategoryData {
            get {
                return ResourceManager.GetString("ErrorGetCategoryData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The item is in use and cannot be deleted..
        /// </summary>
        public static string ErrorInUse {
            get {
                return ResourceManager.GetString("ErrorInUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Form &apos;{0}&apos; is a Startup Form in the View &apos;{1}&apos;.
        /// </summary>
        public static string ErrorInUseForm {
            get {
                return ResourceManager.GetString("ErrorInUseForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Form &apos;{0}&apos; is a Start up Form in the View &apos;{1}&apos;.
        /// </summary>
        public static string ErrorInUseFormAsApplicationForm {
            get {
                return ResourceManager.GetString("ErrorInUseFormAsApplicationForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Form &apos;{0}&apos; is a Sub-Form of the Form &apos;{1}&apos;.
        /// </summary>
        public static string ErrorInUseFormAsSubForm {
            get {
                return ResourceManager.GetString("ErrorInUseFormAsSubForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View &apos;{0}&apos; is used by &apos;{1}&apos;.
        /// </summary>
        public static string ErrorInUseView {
            get {
                return ResourceManager.GetString("ErrorInUseView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View &apos;{0}&apos; is a Form-View of the Form &apos;{1}&apos;.
        /// </summary>
        public static string ErrorInUseViewAsFormView {
            get {
                return ResourceManager.GetString("ErrorInUseViewAsFormView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View &apos;{0}&apos; is a Sub-View of the View &apos;{1}&apos;.
        /// </summary>
        public static string ErrorInUseViewAsSubView {
            get {
                return ResourceManager.GetString("ErrorInUseViewAsSubView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error retrieving settings..
        /// </summary>
        public static string ErrorRetrievingSettings {
            get {
                return ResourceManager.GetString("ErrorRetrievingSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartObject not found in CALRELIO environment..
        /// </summary>
        public static string ErrorSmartObjectNotFound {
            get {
                return ResourceManager.GetString("ErrorSmartObjectNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Oops! Something went wrong. Use Correlation ID: {0} to diagnose the issue..
        /// </summary>
        public static string ErrorTextWithCorrelationID {
            get {
                return ResourceManager.GetString("ErrorTextWithCorrelationID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are not authorized to delete one of the item(s)..
        /// </summary>
        public static string ErrorUnauthorizedDelete {
            get {
                return ResourceManager.GetString("ErrorUnauthorizedDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Form Settings.
        /// </summary>
        public static string FormSettings {
            get {
                return ResourceManager.GetString("FormSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate.
        /// </summary>
        public static string Generate {
            get {
                return ResourceManager.GetString("Generate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generating..
        /// </summary>
        public static string Generating {
            get {
                return ResourceManager.GetString("Generating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Oops! Something went wrong. Use Correlation ID: {0} to diagnose the issue..
        /// </summary>
        public static string GenericMessageWithCorrelationID {
            get {
                return ResourceManager.GetString("GenericMessageWithCorrelationID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Historical Log Data.
        /// </summary>
        public static string HistoricalLogData {
            get {
                return ResourceManager.GetString("HistoricalLogData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CALRELIO Application.
        /// </summary>
        public static string K2Application {
            get {
                return ResourceManager.GetString("K2Application", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Library.
        /// </summary>
        public static string Library {
            get {
                return ResourceManager.GetString("Library", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to List.
        /// </summary>
        public static string List {
            get {
                return ResourceManager.GetString("List", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Regenerate Selected CALRELIO Items (Default Names).
        /// </summary>
        public static string RegenAndRenameSMOAndViewForms {
            get {
                return ResourceManager.GetString("RegenAndRenameSMOAndViewForms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Regenerate Selected CALRELIO Items.
        /// </summary>
        public static string Regenerate {
            get {
                return ResourceManager.GetString("Regenerate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The changes to the view will be removed. Do you want to continue ?.
        /// </summary>
        public static string RegenerateArtifactsConfirmation {
            get {
                return ResourceManager.GetString("RegenerateArtifactsConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Regenerate CALRELIO Items(Default Names).
        /// </summary>
        public static string RegenerateArtifactsHeader {
            get {
                return ResourceManager.GetString("RegenerateArtifactsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The changes to the view will be removed. Saving the view will result in creating two new Forms with default names. Do you want to continue ?.
        /// </summary>
        public static string RegenerateArtifactsModifyConfirmation {
            get {
                return ResourceManager.GetString("RegenerateArtifactsModifyConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This will regenerate the selected Form(s). Your customizations may be overwritten. Do you want to continue?.
        /// </summary>
        public static string RegenerateFormsConfirmation {
            get {
                return ResourceManager.GetString("RegenerateFormsConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This will regenerate the selected Forms or Reports. Your customizations may be overwritten. Do you want to continue?.
        /// </summary>
        public static string RegenerateFormsOrReportsConfirmation {
            get {
                return ResourceManager.GetString("RegenerateFormsOrReportsConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Regenerating....
        /// </summary>
        public static string Regenerating {
            get {
                return ResourceManager.GetString("Regenerating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user-defined names of the generated items will be removed if a corresponding SmartObject or View is found. Do you wish to continue?.
        /// </summary>
        public static string RenameArtifactsConfirmation {
            get {
                return ResourceManager.GetString("RenameArtifactsConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set Default Name for CALRELIO Items.
        /// </summary>
        public static string RenameArtifactsHeader {
            get {
                return ResourceManager.GetString("RenameArtifactsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rename SmartObject and CALRELIO Items.
        /// </summary>
        public static string RenameSmartObject {
            get {
                return ResourceManager.GetString("RenameSmartObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reports.
        /// </summary>
        public static string Reports {
            get {
                return ResourceManager.GetString("Reports", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings.
        /// </summary>
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forms &apos;{0}&apos; are out of sync, &apos;Regenerate&apos; will recreate them with default name.
        /// </summary>
        public static string SmartObjectOutOfSync {
            get {
                return ResourceManager.GetString("SmartObjectOutOfSync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forms &apos;{0}&apos; are out of sync, &apos;Regenerate&apos; will recreate them with default name while &apos;Rename&apos; will recreate them with original name. If &apos;Default Name&apos; is already in use &apos;Rename&apos; option will not be available..
        /// </summary>
        public static string SmartObjectOutOfSyncAndRename {
            get {
                return ResourceManager.GetString("SmartObjectOutOfSyncAndRename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartObject title changed from &apos;{0}&apos; to &apos;{1}&apos;.
        /// </summary>
        public static string TitleChanged {
            get {
                return ResourceManager.GetString("TitleChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Used By {0} applications.
        /// </summary>
        public static string UsedBy {
            get {
                return ResourceManager.GetString("UsedBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Validating....
        /// </summary>
        public static string Validating {
            get {
                return ResourceManager.GetString("Validating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Workflow Options.
        /// </summary>
        public static string WorkflowOptions {
            get {
                return ResourceManager.GetString("WorkflowOptions", resourceCulture);
            }
        }
    }
}
