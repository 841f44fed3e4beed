namespace SourceCode.WebDesigner.Config.CtxPlugin {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.WebDesigner.Config.CtxPlugin.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AuthError {
            get {
                return ResourceManager.GetString("AuthError", resourceCulture);
            }
        }
        
        internal static string Category {
            get {
                return ResourceManager.GetString("Category", resourceCulture);
            }
        }
        
        internal static string ClickToOpen {
            get {
                return ResourceManager.GetString("ClickToOpen", resourceCulture);
            }
        }
        
        internal static string ClientContext {
            get {
                return ResourceManager.GetString("ClientContext", resourceCulture);
            }
        }
        
        internal static string ConfiguredActions {
            get {
                return ResourceManager.GetString("ConfiguredActions", resourceCulture);
            }
        }
        
        internal static string Controls {
            get {
                return ResourceManager.GetString("Controls", resourceCulture);
            }
        }
        
        internal static string DateTime {
            get {
                return ResourceManager.GetString("DateTime", resourceCulture);
            }
        }
        
        internal static string DisplaySmartObjects {
            get {
                return ResourceManager.GetString("DisplaySmartObjects", resourceCulture);
            }
        }
        
        internal static string DisplaySmartObjectsMethods {
            get {
                return ResourceManager.GetString("DisplaySmartObjectsMethods", resourceCulture);
            }
        }
        
        internal static string DisplaySmartObjectsProperties {
            get {
                return ResourceManager.GetString("DisplaySmartObjectsProperties", resourceCulture);
            }
        }
        
        internal static string DocumentName {
            get {
                return ResourceManager.GetString("DocumentName", resourceCulture);
            }
        }
        
        internal static string DocumentUrl {
            get {
                return ResourceManager.GetString("DocumentUrl", resourceCulture);
            }
        }
        
        internal static string DocumentUrlHyperlink {
            get {
                return ResourceManager.GetString("DocumentUrlHyperlink", resourceCulture);
            }
        }
        
        internal static string DragMessage {
            get {
                return ResourceManager.GetString("DragMessage", resourceCulture);
            }
        }
        
        internal static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        internal static string EnvironmentFields {
            get {
                return ResourceManager.GetString("EnvironmentFields", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string Expression {
            get {
                return ResourceManager.GetString("Expression", resourceCulture);
            }
        }
        
        internal static string ExpressionBuilder {
            get {
                return ResourceManager.GetString("ExpressionBuilder", resourceCulture);
            }
        }
        
        internal static string ExpressionType {
            get {
                return ResourceManager.GetString("ExpressionType", resourceCulture);
            }
        }
        
        internal static string Favorite {
            get {
                return ResourceManager.GetString("Favorite", resourceCulture);
            }
        }
        
        internal static string FieldContent {
            get {
                return ResourceManager.GetString("FieldContent", resourceCulture);
            }
        }
        
        internal static string FieldFileName {
            get {
                return ResourceManager.GetString("FieldFileName", resourceCulture);
            }
        }
        
        internal static string FieldType {
            get {
                return ResourceManager.GetString("FieldType", resourceCulture);
            }
        }
        
        internal static string FormControls {
            get {
                return ResourceManager.GetString("FormControls", resourceCulture);
            }
        }
        
        internal static string FormFields {
            get {
                return ResourceManager.GetString("FormFields", resourceCulture);
            }
        }
        
        internal static string FormNotExist {
            get {
                return ResourceManager.GetString("FormNotExist", resourceCulture);
            }
        }
        
        internal static string FormNotValid {
            get {
                return ResourceManager.GetString("FormNotValid", resourceCulture);
            }
        }
        
        internal static string FormNotValid1 {
            get {
                return ResourceManager.GetString("FormNotValid1", resourceCulture);
            }
        }
        
        internal static string FormParam {
            get {
                return ResourceManager.GetString("FormParam", resourceCulture);
            }
        }
        
        internal static string FormType {
            get {
                return ResourceManager.GetString("FormType", resourceCulture);
            }
        }
        
        internal static string FormulaFunction {
            get {
                return ResourceManager.GetString("FormulaFunction", resourceCulture);
            }
        }
        
        internal static string FullName {
            get {
                return ResourceManager.GetString("FullName", resourceCulture);
            }
        }
        
        internal static string InfoPathField {
            get {
                return ResourceManager.GetString("InfoPathField", resourceCulture);
            }
        }
        
        internal static string InlineFunction {
            get {
                return ResourceManager.GetString("InlineFunction", resourceCulture);
            }
        }
        
        internal static string InstructionField {
            get {
                return ResourceManager.GetString("InstructionField", resourceCulture);
            }
        }
        
        internal static string K2Node {
            get {
                return ResourceManager.GetString("K2Node", resourceCulture);
            }
        }
        
        internal static string K2Server {
            get {
                return ResourceManager.GetString("K2Server", resourceCulture);
            }
        }
        
        internal static string ListControls {
            get {
                return ResourceManager.GetString("ListControls", resourceCulture);
            }
        }
        
        internal static string MultiStep {
            get {
                return ResourceManager.GetString("MultiStep", resourceCulture);
            }
        }
        
        internal static string MultiStepDescription {
            get {
                return ResourceManager.GetString("MultiStepDescription", resourceCulture);
            }
        }
        
        internal static string MultiStepDisplayName {
            get {
                return ResourceManager.GetString("MultiStepDisplayName", resourceCulture);
            }
        }
        
        internal static string MultiStepId {
            get {
                return ResourceManager.GetString("MultiStepId", resourceCulture);
            }
        }
        
        internal static string MultiStepName {
            get {
                return ResourceManager.GetString("MultiStepName", resourceCulture);
            }
        }
        
        internal static string NoFormError {
            get {
                return ResourceManager.GetString("NoFormError", resourceCulture);
            }
        }
        
        internal static string NoFunctions {
            get {
                return ResourceManager.GetString("NoFunctions", resourceCulture);
            }
        }
        
        internal static string NoMethod {
            get {
                return ResourceManager.GetString("NoMethod", resourceCulture);
            }
        }
        
        internal static string NoPageError {
            get {
                return ResourceManager.GetString("NoPageError", resourceCulture);
            }
        }
        
        internal static string NoProperty {
            get {
                return ResourceManager.GetString("NoProperty", resourceCulture);
            }
        }
        
        internal static string Originator {
            get {
                return ResourceManager.GetString("Originator", resourceCulture);
            }
        }
        
        internal static string OriginatorEmail {
            get {
                return ResourceManager.GetString("OriginatorEmail", resourceCulture);
            }
        }
        
        internal static string OriginatorFullName {
            get {
                return ResourceManager.GetString("OriginatorFullName", resourceCulture);
            }
        }
        
        internal static string OriginatorManagedUsers {
            get {
                return ResourceManager.GetString("OriginatorManagedUsers", resourceCulture);
            }
        }
        
        internal static string OriginatorManager {
            get {
                return ResourceManager.GetString("OriginatorManager", resourceCulture);
            }
        }
        
        internal static string OriginatorManagerEmail {
            get {
                return ResourceManager.GetString("OriginatorManagerEmail", resourceCulture);
            }
        }
        
        internal static string OriginatorManagerFullName {
            get {
                return ResourceManager.GetString("OriginatorManagerFullName", resourceCulture);
            }
        }
        
        internal static string OriginatorManagerManagedUsers {
            get {
                return ResourceManager.GetString("OriginatorManagerManagedUsers", resourceCulture);
            }
        }
        
        internal static string OriginatorManagerName {
            get {
                return ResourceManager.GetString("OriginatorManagerName", resourceCulture);
            }
        }
        
        internal static string OriginatorManagerUserName {
            get {
                return ResourceManager.GetString("OriginatorManagerUserName", resourceCulture);
            }
        }
        
        internal static string OriginatorName {
            get {
                return ResourceManager.GetString("OriginatorName", resourceCulture);
            }
        }
        
        internal static string OriginatorParentName {
            get {
                return ResourceManager.GetString("OriginatorParentName", resourceCulture);
            }
        }
        
        internal static string OriginatorUserName {
            get {
                return ResourceManager.GetString("OriginatorUserName", resourceCulture);
            }
        }
        
        internal static string ParticipantName {
            get {
                return ResourceManager.GetString("ParticipantName", resourceCulture);
            }
        }
        
        internal static string ProcessAttachments {
            get {
                return ResourceManager.GetString("ProcessAttachments", resourceCulture);
            }
        }
        
        internal static string ProcessComments {
            get {
                return ResourceManager.GetString("ProcessComments", resourceCulture);
            }
        }
        
        internal static string ProcessDescription {
            get {
                return ResourceManager.GetString("ProcessDescription", resourceCulture);
            }
        }
        
        internal static string ProcessExpectedDuration {
            get {
                return ResourceManager.GetString("ProcessExpectedDuration", resourceCulture);
            }
        }
        
        internal static string ProcessFolio {
            get {
                return ResourceManager.GetString("ProcessFolio", resourceCulture);
            }
        }
        
        internal static string ProcessID {
            get {
                return ResourceManager.GetString("ProcessID", resourceCulture);
            }
        }
        
        internal static string ProcessName {
            get {
                return ResourceManager.GetString("ProcessName", resourceCulture);
            }
        }
        
        internal static string ProcessOriginatorManager {
            get {
                return ResourceManager.GetString("ProcessOriginatorManager", resourceCulture);
            }
        }
        
        internal static string ProcessOriginatorManagerEmail {
            get {
                return ResourceManager.GetString("ProcessOriginatorManagerEmail", resourceCulture);
            }
        }
        
        internal static string ProcessPriority {
            get {
                return ResourceManager.GetString("ProcessPriority", resourceCulture);
            }
        }
        
        internal static string ProcessStartDate {
            get {
                return ResourceManager.GetString("ProcessStartDate", resourceCulture);
            }
        }
        
        internal static string ProcessViewFlow {
            get {
                return ResourceManager.GetString("ProcessViewFlow", resourceCulture);
            }
        }
        
        internal static string Property_Content {
            get {
                return ResourceManager.GetString("Property_Content", resourceCulture);
            }
        }
        
        internal static string Property_Email {
            get {
                return ResourceManager.GetString("Property_Email", resourceCulture);
            }
        }
        
        internal static string Property_Name {
            get {
                return ResourceManager.GetString("Property_Name", resourceCulture);
            }
        }
        
        internal static string Property_Value {
            get {
                return ResourceManager.GetString("Property_Value", resourceCulture);
            }
        }
        
        internal static string Property_XML {
            get {
                return ResourceManager.GetString("Property_XML", resourceCulture);
            }
        }
        
        internal static string SavedCategory {
            get {
                return ResourceManager.GetString("SavedCategory", resourceCulture);
            }
        }
        
        internal static string SavedCategoryDescription {
            get {
                return ResourceManager.GetString("SavedCategoryDescription", resourceCulture);
            }
        }
        
        internal static string SavedFunctions {
            get {
                return ResourceManager.GetString("SavedFunctions", resourceCulture);
            }
        }
        
        internal static string SFForms {
            get {
                return ResourceManager.GetString("SFForms", resourceCulture);
            }
        }
        
        internal static string SFPages {
            get {
                return ResourceManager.GetString("SFPages", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemControls {
            get {
                return ResourceManager.GetString("SmartFormContextItemControls", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemCurrentDate {
            get {
                return ResourceManager.GetString("SmartFormContextItemCurrentDate", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemCurrentDateAndTime {
            get {
                return ResourceManager.GetString("SmartFormContextItemCurrentDateAndTime", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemCurrentTime {
            get {
                return ResourceManager.GetString("SmartFormContextItemCurrentTime", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemCurrentUser {
            get {
                return ResourceManager.GetString("SmartFormContextItemCurrentUser", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemDescription {
            get {
                return ResourceManager.GetString("SmartFormContextItemDescription", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemDisplayName {
            get {
                return ResourceManager.GetString("SmartFormContextItemDisplayName", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemEmail {
            get {
                return ResourceManager.GetString("SmartFormContextItemEmail", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemForm {
            get {
                return ResourceManager.GetString("SmartFormContextItemForm", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemFQN {
            get {
                return ResourceManager.GetString("SmartFormContextItemFQN", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemManager {
            get {
                return ResourceManager.GetString("SmartFormContextItemManager", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemName {
            get {
                return ResourceManager.GetString("SmartFormContextItemName", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemParameters {
            get {
                return ResourceManager.GetString("SmartFormContextItemParameters", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemSystemValues {
            get {
                return ResourceManager.GetString("SmartFormContextItemSystemValues", resourceCulture);
            }
        }
        
        internal static string SmartFormContextItemViews {
            get {
                return ResourceManager.GetString("SmartFormContextItemViews", resourceCulture);
            }
        }
        
        internal static string SmartForms {
            get {
                return ResourceManager.GetString("SmartForms", resourceCulture);
            }
        }
        
        internal static string SmartObject {
            get {
                return ResourceManager.GetString("SmartObject", resourceCulture);
            }
        }
        
        internal static string SmartObjectMethodsNotPopulated {
            get {
                return ResourceManager.GetString("SmartObjectMethodsNotPopulated", resourceCulture);
            }
        }
        
        internal static string SmartObjects {
            get {
                return ResourceManager.GetString("SmartObjects", resourceCulture);
            }
        }
        
        internal static string Step {
            get {
                return ResourceManager.GetString("Step", resourceCulture);
            }
        }
        
        internal static string StepDescription {
            get {
                return ResourceManager.GetString("StepDescription", resourceCulture);
            }
        }
        
        internal static string StepEndDate {
            get {
                return ResourceManager.GetString("StepEndDate", resourceCulture);
            }
        }
        
        internal static string StepId {
            get {
                return ResourceManager.GetString("StepId", resourceCulture);
            }
        }
        
        internal static string StepName {
            get {
                return ResourceManager.GetString("StepName", resourceCulture);
            }
        }
        
        internal static string StepSerialNumber {
            get {
                return ResourceManager.GetString("StepSerialNumber", resourceCulture);
            }
        }
        
        internal static string StepStartDate {
            get {
                return ResourceManager.GetString("StepStartDate", resourceCulture);
            }
        }
        
        internal static string String {
            get {
                return ResourceManager.GetString("String", resourceCulture);
            }
        }
        
        internal static string Task {
            get {
                return ResourceManager.GetString("Task", resourceCulture);
            }
        }
        
        internal static string TaskFinishDate {
            get {
                return ResourceManager.GetString("TaskFinishDate", resourceCulture);
            }
        }
        
        internal static string TaskId {
            get {
                return ResourceManager.GetString("TaskId", resourceCulture);
            }
        }
        
        internal static string TaskName {
            get {
                return ResourceManager.GetString("TaskName", resourceCulture);
            }
        }
        
        internal static string TaskPriority {
            get {
                return ResourceManager.GetString("TaskPriority", resourceCulture);
            }
        }
        
        internal static string TaskSerialNumber {
            get {
                return ResourceManager.GetString("TaskSerialNumber", resourceCulture);
            }
        }
        
        internal static string TaskStartDate {
            get {
                return ResourceManager.GetString("TaskStartDate", resourceCulture);
            }
        }
        
        internal static string TaskStatus {
            get {
                return ResourceManager.GetString("TaskStatus", resourceCulture);
            }
        }
        
        internal static string TaskUser {
            get {
                return ResourceManager.GetString("TaskUser", resourceCulture);
            }
        }
        
        internal static string TaskUserActionResult {
            get {
                return ResourceManager.GetString("TaskUserActionResult", resourceCulture);
            }
        }
        
        internal static string TaskUserDisplayName {
            get {
                return ResourceManager.GetString("TaskUserDisplayName", resourceCulture);
            }
        }
        
        internal static string TaskUserEmail {
            get {
                return ResourceManager.GetString("TaskUserEmail", resourceCulture);
            }
        }
        
        internal static string TaskUserFullName {
            get {
                return ResourceManager.GetString("TaskUserFullName", resourceCulture);
            }
        }
        
        internal static string TaskUserManagedUsers {
            get {
                return ResourceManager.GetString("TaskUserManagedUsers", resourceCulture);
            }
        }
        
        internal static string TaskUserName {
            get {
                return ResourceManager.GetString("TaskUserName", resourceCulture);
            }
        }
        
        internal static string TaskUserUserName {
            get {
                return ResourceManager.GetString("TaskUserUserName", resourceCulture);
            }
        }
        
        internal static string TypeBinary {
            get {
                return ResourceManager.GetString("TypeBinary", resourceCulture);
            }
        }
        
        internal static string TypeBoolean {
            get {
                return ResourceManager.GetString("TypeBoolean", resourceCulture);
            }
        }
        
        internal static string TypeByte {
            get {
                return ResourceManager.GetString("TypeByte", resourceCulture);
            }
        }
        
        internal static string TypeByteArray {
            get {
                return ResourceManager.GetString("TypeByteArray", resourceCulture);
            }
        }
        
        internal static string TypeChar {
            get {
                return ResourceManager.GetString("TypeChar", resourceCulture);
            }
        }
        
        internal static string TypeDateTime {
            get {
                return ResourceManager.GetString("TypeDateTime", resourceCulture);
            }
        }
        
        internal static string TypeDecimal {
            get {
                return ResourceManager.GetString("TypeDecimal", resourceCulture);
            }
        }
        
        internal static string TypeDouble {
            get {
                return ResourceManager.GetString("TypeDouble", resourceCulture);
            }
        }
        
        internal static string TypeEmpty {
            get {
                return ResourceManager.GetString("TypeEmpty", resourceCulture);
            }
        }
        
        internal static string TypeFloat {
            get {
                return ResourceManager.GetString("TypeFloat", resourceCulture);
            }
        }
        
        internal static string TypeInteger {
            get {
                return ResourceManager.GetString("TypeInteger", resourceCulture);
            }
        }
        
        internal static string TypeList {
            get {
                return ResourceManager.GetString("TypeList", resourceCulture);
            }
        }
        
        internal static string TypeListOf {
            get {
                return ResourceManager.GetString("TypeListOf", resourceCulture);
            }
        }
        
        internal static string TypeLong {
            get {
                return ResourceManager.GetString("TypeLong", resourceCulture);
            }
        }
        
        internal static string TypeObject {
            get {
                return ResourceManager.GetString("TypeObject", resourceCulture);
            }
        }
        
        internal static string TypeShort {
            get {
                return ResourceManager.GetString("TypeShort", resourceCulture);
            }
        }
        
        internal static string TypeSingle {
            get {
                return ResourceManager.GetString("TypeSingle", resourceCulture);
            }
        }
        
        internal static string TypeString {
            get {
                return ResourceManager.GetString("TypeString", resourceCulture);
            }
        }
        
        internal static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        internal static string ViewFlowUrl {
            get {
                return ResourceManager.GetString("ViewFlowUrl", resourceCulture);
            }
        }
        
        internal static string Workflow {
            get {
                return ResourceManager.GetString("Workflow", resourceCulture);
            }
        }
        
        internal static string WorkflowContext {
            get {
                return ResourceManager.GetString("WorkflowContext", resourceCulture);
            }
        }
        
        internal static string WorkflowContext1 {
            get {
                return ResourceManager.GetString("WorkflowContext1", resourceCulture);
            }
        }
        
        internal static string WorkflowHead {
            get {
                return ResourceManager.GetString("WorkflowHead", resourceCulture);
            }
        }
        
        internal static string WorkFlowItemContextData {
            get {
                return ResourceManager.GetString("WorkFlowItemContextData", resourceCulture);
            }
        }
        
        internal static string WorkFlowItemUser {
            get {
                return ResourceManager.GetString("WorkFlowItemUser", resourceCulture);
            }
        }
        
        internal static string WorkFlowItemUserEmail {
            get {
                return ResourceManager.GetString("WorkFlowItemUserEmail", resourceCulture);
            }
        }
        
        internal static string WorkflowOriginator {
            get {
                return ResourceManager.GetString("WorkflowOriginator", resourceCulture);
            }
        }
        
        internal static string WorklistConfiguredActions {
            get {
                return ResourceManager.GetString("WorklistConfiguredActions", resourceCulture);
            }
        }
        
        internal static string WorklistConfiguredActionsWithDescriptions {
            get {
                return ResourceManager.GetString("WorklistConfiguredActionsWithDescriptions", resourceCulture);
            }
        }
        
        internal static string WorkListItemLink {
            get {
                return ResourceManager.GetString("WorkListItemLink", resourceCulture);
            }
        }
        
        internal static string WorklistItemSerialNum {
            get {
                return ResourceManager.GetString("WorklistItemSerialNum", resourceCulture);
            }
        }
        
        internal static string WorklistItemSerialNumber {
            get {
                return ResourceManager.GetString("WorklistItemSerialNumber", resourceCulture);
            }
        }
        
        internal static string WorklistStandardActions {
            get {
                return ResourceManager.GetString("WorklistStandardActions", resourceCulture);
            }
        }
        
        internal static string WorklistStandardActionsWithDescriptions {
            get {
                return ResourceManager.GetString("WorklistStandardActionsWithDescriptions", resourceCulture);
            }
        }
    }
}
