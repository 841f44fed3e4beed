namespace SourceCode.MelneLin.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resource2 {
        
        /// <summary>
        ///   Look up a localized string similar to Toggle Grid Visibility.
        /// </summary>
        public static string String_RibbonProcess_GridTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_GridTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Increase Spacing Between Conntrol.
        /// </summary>
        public static string String_RibbonProcess_IncreaseSpacingHTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_IncreaseSpacingHTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Increase Spacing Between Controls.
        /// </summary>
        public static string String_RibbonProcess_IncreaseSpacingVTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_IncreaseSpacingVTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add SmartForms modifiers to ensure flow of data between SmartForms..
        /// </summary>
        public static string String_RibbonProcess_InfoPathBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_InfoPathBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SSmartForms-&gt;SmartForms.
        /// </summary>
        public static string String_RibbonProcess_InfoPathHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_InfoPathHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;SmartForms.
        /// </summary>
        public static string String_RibbonProcess_InfoPathName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_InfoPathName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F3&gt;.
        /// </summary>
        public static string String_RibbonProcess_InfoPathShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_InfoPathShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Toggle display of data flow lines.
        /// </summary>
        public static string String_RibbonProcess_LineBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_LineBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Show Lines.
        /// </summary>
        public static string String_RibbonProcess_LineHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_LineHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Lines.
        /// </summary>
        public static string String_RibbonProcess_LineName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_LineName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;CTRL&gt;&lt;SHIFT&gt;&lt;F3&gt;.
        /// </summary>
        public static string String_RibbonProcess_LineShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_LineShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Layout.
        /// </summary>
        public static string String_RibbonProcess_Name {
            get {
                return ResourceManager.GetString("String_RibbonProcess_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add (or remove) SmartForm modifiers that ensure that data is available for outputs..
        /// </summary>
        public static string String_RibbonProcess_OutcomesBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_OutcomesBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;Outcomes.
        /// </summary>
        public static string String_RibbonProcess_OutcomesHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_OutcomesHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;Outcomes.
        /// </summary>
        public static string String_RibbonProcess_OutcomesName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_OutcomesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F5&gt;.
        /// </summary>
        public static string String_RibbonProcess_OutcomesShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_OutcomesShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Adds SmartForm modifiers on decision events to ensure flow of data into event rules..
        /// </summary>
        public static string String_RibbonProcess_PrecedingRuleBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_PrecedingRuleBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;Preceding Rules.
        /// </summary>
        public static string String_RibbonProcess_PrecedingRuleHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_PrecedingRuleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;Preceding Rules.
        /// </summary>
        public static string String_RibbonProcess_PrecedingRuleName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_PrecedingRuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F2&gt;.
        /// </summary>
        public static string String_RibbonProcess_PrecedingRuleShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_PrecedingRuleShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add (or remove) process escalations that create tasks for individuals..
        /// </summary>
        public static string String_RibbonProcess_ProcessEscalationsBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ProcessEscalationsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Process Escalations.
        /// </summary>
        public static string String_RibbonProcess_ProcessEscalationsHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ProcessEscalationsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Process Escalations.
        /// </summary>
        public static string String_RibbonProcess_ProcessEscalationsName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ProcessEscalationsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F8&gt;.
        /// </summary>
        public static string String_RibbonProcess_ProcessEscalationsShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ProcessEscalationsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Adds SmartForm modifiers on the start rule to ensure start data is available..
        /// </summary>
        public static string String_RibbonProcess_ProcessStartRuleBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ProcessStartRuleBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;Process Start Rule.
        /// </summary>
        public static string String_RibbonProcess_ProcessStartRuleHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ProcessStartRuleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;Process Start Rule.
        /// </summary>
        public static string String_RibbonProcess_ProcessStartRuleName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ProcessStartRuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F1&gt;.
        /// </summary>
        public static string String_RibbonProcess_ProcessStartRuleShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ProcessStartRuleShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will give you the ability to add and edit process level variables and events..
        /// </summary>
        public static string String_RibbonProcess_PropertiesBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_PropertiesBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Process Properties.
        /// </summary>
        public static string String_RibbonProcess_PropertiesHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_PropertiesHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Process Properties.
        /// </summary>
        public static string String_RibbonProcess_PropertiesName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_PropertiesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;ALT&gt;&lt;Enter&gt;.
        /// </summary>
        public static string String_RibbonProcess_PropertiesShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_PropertiesShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Same Height.
        /// </summary>
        public static string String_RibbonProcess_SameHeightName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SameHeightName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Same Height.
        /// </summary>
        public static string String_RibbonProcess_SameHeightName1 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SameHeightName1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Resize all Controls to the same height.
        /// </summary>
        public static string String_RibbonProcess_SameHeightTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SameHeightTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Same Size.
        /// </summary>
        public static string String_RibbonProcess_SameSizeName1 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SameSizeName1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Same Size.
        /// </summary>
        public static string String_RibbonProcess_SameSizeName2 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SameSizeName2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Resize  all Controls to the same size.
        /// </summary>
        public static string String_RibbonProcess_SameSizeTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SameSizeTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Same Width.
        /// </summary>
        public static string String_RibbonProcess_SameWidthName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SameWidthName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Same Width.
        /// </summary>
        public static string String_RibbonProcess_SameWidthName1 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SameWidthName1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Resize all Controls to the same width.
        /// </summary>
        public static string String_RibbonProcess_SameWidthTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SameWidthTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Once you have share SmartForms you will need to run the SmartForms ---&gt; Process Start Rule.
        /// </summary>
        public static string String_RibbonProcess_ShareFormsBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ShareFormsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Existing shared SmartForm events are displayed in this Layout (will give you a count in status bar). Click to open all existing shared events..
        /// </summary>
        public static string String_RibbonProcess_SharePointEventBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SharePointEventBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Open SmartForm Events.
        /// </summary>
        public static string String_RibbonProcess_SharePointEventHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SharePointEventHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForm Events.
        /// </summary>
        public static string String_RibbonProcess_SharePointEventName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SharePointEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;E&gt;.
        /// </summary>
        public static string String_RibbonProcess_SharePointEventsShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SharePointEventsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Existing shared SmartForm tasks are displayed in this Layout (will give you a count in status bar). Click to open all existing shared events..
        /// </summary>
        public static string String_RibbonProcess_SharePointWorkBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SharePointWorkBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Smartforms Work Layout.
        /// </summary>
        public static string String_RibbonProcess_SharePointWorkHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SharePointWorkHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms Work Layout.
        /// </summary>
        public static string String_RibbonProcess_SharePointWorkName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SharePointWorkName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;W&gt;.
        /// </summary>
        public static string String_RibbonProcess_SharePointWorkShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SharePointWorkShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Show Grid.
        /// </summary>
        public static string String_RibbonProcess_ShowGridName1 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ShowGridName1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Show Grid.
        /// </summary>
        public static string String_RibbonProcess_ShowGridName2 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ShowGridName2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Toggle Grid Visibility.
        /// </summary>
        public static string String_RibbonProcess_ShowGridTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ShowGridTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Share SmartForms.
        /// </summary>
        public static string String_RibbonProcess_SmartFormsHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SmartFormsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms.
        /// </summary>
        public static string String_RibbonProcess_SmartFormsName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SmartFormsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;SHIFT&gt;&lt;F7&gt;.
        /// </summary>
        public static string String_RibbonProcess_SmartFormsShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SmartFormsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Double Click to  Snap Controls to Grid.
        /// </summary>
        public static string String_RibbonProcess_SnapToGrid1 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SnapToGrid1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Snap Controls to Grid.
        /// </summary>
        public static string String_RibbonProcess_SnapToGrid2 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SnapToGrid2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add (or remove) SmartForm modifiers that ensure that data is available from previous line Start Rule.
        /// </summary>
        public static string String_RibbonProcess_StartRuleBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_StartRuleBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;Line(s) Start Rule.
        /// </summary>
        public static string String_RibbonProcess_StartRuleHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_StartRuleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;Line(s) Start Rule.
        /// </summary>
        public static string String_RibbonProcess_StartRuleName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_StartRuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F6&gt;.
        /// </summary>
        public static string String_RibbonProcess_StartRuleShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_StartRuleShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add SmartForm modifiers on decision events to ensure flow of data into next step..
        /// </summary>
        public static string String_RibbonProcess_SucceedingRuleBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SucceedingRuleBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;Succeding Rules.
        /// </summary>
        public static string String_RibbonProcess_SucceedingRuleHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SucceedingRuleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms-&gt;Succeding Rules.
        /// </summary>
        public static string String_RibbonProcess_SucceedingRuleName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SucceedingRuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F4&gt;.
        /// </summary>
        public static string String_RibbonProcess_SucceedingRuleShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_SucceedingRuleShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Once you have copied legacy SmartForms you will need to Rebuild Start Rules..
        /// </summary>
        public static string String_RibbonSmartObject_AddBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AddBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will open the Wizard that allows you to create new SmartObject method..
        /// </summary>
        public static string String_RibbonSmartObject_AddMethodBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AddMethodBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add SmartObject Method.
        /// </summary>
        public static string String_RibbonSmartObject_AddMethodHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AddMethodHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add SmartObject Method.
        /// </summary>
        public static string String_RibbonSmartObject_AddMethodName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AddMethodName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;CTRL&gt;&lt;INSERT&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_AddMethodShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AddMethodShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add SmartObject.
        /// </summary>
        public static string String_RibbonSmartObject_AddName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AddName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;INSERT&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_AddShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AddShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add.
        /// </summary>
        public static string String_RibbonSmartObject_AddToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AddToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add further associations to the SmartObject so these associated SmartObjects are available within this SmartObject.
        /// </summary>
        public static string String_RibbonSmartObject_AdvancedBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AdvancedBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Associations.
        /// </summary>
        public static string String_RibbonSmartObject_AssosiationsBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AssosiationsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Associations.
        /// </summary>
        public static string String_RibbonSmartObject_AssosiationsName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AssosiationsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F7&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_AssosiationsShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AssosiationsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Associations.
        /// </summary>
        public static string String_RibbonSmartObject_AssosiationsToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_AssosiationsToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Blank SmartObject.
        /// </summary>
        public static string String_RibbonSmartObject_BlankJalteTecObject {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_BlankJalteTecObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to The current SmartObject has no methods.
        /// </summary>
        public static string String_RibbonSmartObject_BlankSmartObjectDiscription {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_BlankSmartObjectDiscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add one or more SmartBox Methods to SmartObject..
        /// </summary>
        public static string String_RibbonSmartObject_CreateSmartBoxMethodsBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_CreateSmartBoxMethodsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartBox.
        /// </summary>
        public static string String_RibbonSmartObject_CreateSmartBoxMethodsHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_CreateSmartBoxMethodsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartBox.
        /// </summary>
        public static string String_RibbonSmartObject_CreateSmartBoxMethodsName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_CreateSmartBoxMethodsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F9&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_CreateSmartBoxMethodsShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_CreateSmartBoxMethodsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will open up the Wizard that allows you to edit methods of the selected SmartObject method..
        /// </summary>
        public static string String_RibbonSmartObject_EditBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_EditBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will open the Wizard that allows you to edit methods of the selected SmartObject method..
        /// </summary>
        public static string String_RibbonSmartObject_EditMethodBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_EditMethodBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Edit SmartObject Method.
        /// </summary>
        public static string String_RibbonSmartObject_EditMethodHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_EditMethodHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Edit SmartObject Method.
        /// </summary>
        public static string String_RibbonSmartObject_EditMethodName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_EditMethodName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;CTRL&gt;&lt;ALT&gt;&lt;U&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_EditMethodShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_EditMethodShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Edit SmartObject.
        /// </summary>
        public static string String_RibbonSmartObject_EditName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_EditName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;UPDATE&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_EditShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_EditShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add.
        /// </summary>
        public static string String_RibbonSmartObject_EditToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_EditToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Inline.
        /// </summary>
        public static string String_RibbonSmartObject_Extension1 {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_Extension1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Extended.
        /// </summary>
        public static string String_RibbonSmartObject_Extension2 {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_Extension2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Not supported.
        /// </summary>
        public static string String_RibbonSmartObject_FeatureNotSupported {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_FeatureNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will move the selected SmartObject method position down in the SmartObject..
        /// </summary>
        public static string String_RibbonSmartObject_MoveDownBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_MoveDownBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Move method Down.
        /// </summary>
        public static string String_RibbonSmartObject_MoveDownHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_MoveDownHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Move method Down.
        /// </summary>
        public static string String_RibbonSmartObject_MoveDownName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_MoveDownName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;PAGE DOWN&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_MoveDownShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_MoveDownShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will move the selected SmartObject method position up in the SmartObject..
        /// </summary>
        public static string String_RibbonSmartObject_MoveUpBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_MoveUpBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Move SmartObject Up.
        /// </summary>
        public static string String_RibbonSmartObject_MoveUpHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_MoveUpHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Move SmartObject Up.
        /// </summary>
        public static string String_RibbonSmartObject_MoveUpName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_MoveUpName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;PAGE UP&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_MoveUpShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_MoveUpShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will open the selected SmartObject in the Properties window..
        /// </summary>
        public static string String_RibbonSmartObject_PropertiesBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_PropertiesBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Properties.
        /// </summary>
        public static string String_RibbonSmartObject_PropertiesName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_PropertiesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;ALT&gt;&lt;ENTER&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_PropertiesShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_PropertiesShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add.
        /// </summary>
        public static string String_RibbonSmartObject_PropertiesToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_PropertiesToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will remove all the methods from a SmartObject..
        /// </summary>
        public static string String_RibbonSmartObject_RemoveAllBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveAllBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Remove.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveAllHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveAllHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will Remove all SmartObject methods from the current SmartObject..
        /// </summary>
        public static string String_RibbonSmartObject_RemoveAllMethodBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveAllMethodBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Remove Methods.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveAllMethodHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveAllMethodHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Remove Methods.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveAllMethodName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveAllMethodName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Remove All SmartObjects.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveAllName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveAllName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;CTRL&gt;&lt;SHIFT&gt;&lt;DELETETE&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveAllShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveAllShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will remove the selected SmartObject from  the current SmartObject..
        /// </summary>
        public static string String_RibbonSmartObject_RemoveBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Remove.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;CTRL&gt;&lt;SHIFT&gt;&lt;DELETE&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_RemovelAllMethodShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemovelAllMethodShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will delete the selected SmartObject methods..
        /// </summary>
        public static string String_RibbonSmartObject_RemoveMethodBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveMethodBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Remove SmartObject Method.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveMethodHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveMethodHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Remove Method.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveMethodName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveMethodName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;CTRL&gt;&lt;DELETE&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveMethodShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveMethodShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Remove SmartObject.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;DELETE&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_RemoveShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_RemoveShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will remove the cached reference to all SmartObjects SmartObject on a computer..
        /// </summary>
        public static string String_RibbonSmartObject_ResetBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_ResetBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Reset.
        /// </summary>
        public static string String_RibbonSmartObject_ResetHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_ResetHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Reset SmartObjects.
        /// </summary>
        public static string String_RibbonSmartObject_ResetName {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_ResetName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;CTRL&gt;&lt;R&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_ResetShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_ResetShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will give you the ability to edit the current SmartObject settings..
        /// </summary>
        public static string String_RibbonSmartObject_SettingsBody {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_SettingsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Edit Settings.
        /// </summary>
        public static string String_RibbonSmartObject_SettingsHeader {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_SettingsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Credentials.
        /// </summary>
        public static string String_RibbonSmartObject_SettingsName1 {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_SettingsName1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Settings.
        /// </summary>
        public static string String_RibbonSmartObject_SettingsName2 {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_SettingsName2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;SHIFT&gt;&lt;F9&gt;.
        /// </summary>
        public static string String_RibbonSmartObject_SettingsShortcut {
            get {
                return ResourceManager.GetString("String_RibbonSmartObject_SettingsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to SmartForms.
        /// </summary>
        public static string String_SmartForms_GUID {
            get {
                return ResourceManager.GetString("String_SmartForms_GUID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Blank CALRELIO SmartObject.
        /// </summary>
        public static string String_SmartObject_BlankJalteTecObject {
            get {
                return ResourceManager.GetString("String_SmartObject_BlankJalteTecObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Blank CALRELIO SmartObject.
        /// </summary>
        public static string String_SmartObject_BlankJalteTecObject1 {
            get {
                return ResourceManager.GetString("String_SmartObject_BlankJalteTecObject1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to No Connection.
        /// </summary>
        public static string String_SmartObject_NoConnection {
            get {
                return ResourceManager.GetString("String_SmartObject_NoConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Once you have copied legacy SmartForms you will need to Rebuild Start Rules..
        /// </summary>
        public static string String_soAddBody {
            get {
                return ResourceManager.GetString("String_soAddBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will open the Wizard that allows you to create new SmartObject method..
        /// </summary>
        public static string String_soAddMethodBody {
            get {
                return ResourceManager.GetString("String_soAddMethodBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add SmartObject Method.
        /// </summary>
        public static string String_soAddMethodHeader {
            get {
                return ResourceManager.GetString("String_soAddMethodHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add SmartObject Method.
        /// </summary>
        public static string String_soAddMethodName {
            get {
                return ResourceManager.GetString("String_soAddMethodName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;CTRL&gt;&lt;INSERT&gt;.
        /// </summary>
        public static string String_soAddMethodShortcut {
            get {
                return ResourceManager.GetString("String_soAddMethodShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add Existing SmartObject.
        /// </summary>
        public static string String_soAddName {
            get {
                return ResourceManager.GetString("String_soAddName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;INSERT&gt;.
        /// </summary>
        public static string String_soAddShortcut {
            get {
                return ResourceManager.GetString("String_soAddShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add.
        /// </summary>
        public static string String_soAddToolHeader {
            get {
                return ResourceManager.GetString("String_soAddToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add further associations to the SmartObject so these associated SmartObjects are available within this SmartObject.
        /// </summary>
        public static string String_soAdvancedBody {
            get {
                return ResourceManager.GetString("String_soAdvancedBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Associations.
        /// </summary>
        public static string String_soAssosiationsBody {
            get {
                return ResourceManager.GetString("String_soAssosiationsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Associations.
        /// </summary>
        public static string String_soAssosiationsName {
            get {
                return ResourceManager.GetString("String_soAssosiationsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F7&gt;.
        /// </summary>
        public static string String_soAssosiationsShortcut {
            get {
                return ResourceManager.GetString("String_soAssosiationsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Associations.
        /// </summary>
        public static string String_soAssosiationsToolHeader {
            get {
                return ResourceManager.GetString("String_soAssosiationsToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Blank SmartObject.
        /// </summary>
        public static string String_soBlankJalteTecObject {
            get {
                return ResourceManager.GetString("String_soBlankJalteTecObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to The current SmartObject has no methods.
        /// </summary>
        public static string String_soBlankSmartObjectDiscription {
            get {
                return ResourceManager.GetString("String_soBlankSmartObjectDiscription", resourceCulture);
            }
        }

        /// <summary>
        ///   Look up a localized string similar to Add one or more SmartBox Methods to SmartObject..
        /// </summary>
        public static string String_soCreateSmartBoxMethodsBody {
            get {
                return ResourceManager.GetString("String_soCreateSmartBoxMethodsBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Look up a localized string similar to SmartBox.
        /// </summary>
        public static string String_soCreateSmartBoxMethodsHeader {
            get {
                return ResourceManager.GetString("String_soCreateSmartBoxMethodsHeader", resourceCulture);
            }
        }

        /// <summary>
        ///   Look up a localized string similar to SmartBox.
        /// </summary>
        public static string String_soCreateSmartBoxMethodsName {
            get {
                return ResourceManager.GetString("String_soCreateSmartBoxMethodsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;F9&gt;.
        /// </summary>
        public static string String_soCreateSmartBoxMethodsShortcut {
            get {
                return ResourceManager.GetString("String_soCreateSmartBoxMethodsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Sodx.
        /// </summary>
        public static string String_SodxName {
            get {
                return ResourceManager.GetString("String_SodxName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will open up the Wizard that allows you to edit methods of the selected SmartObject method..
        /// </summary>
        public static string String_soEditBody {
            get {
                return ResourceManager.GetString("String_soEditBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will open the Wizard that allows you to create new SmartObject method..
        /// </summary>
        public static string String_soEditMethodBody {
            get {
                return ResourceManager.GetString("String_soEditMethodBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add SmartObject Method.
        /// </summary>
        public static string String_soEditMethodHeader {
            get {
                return ResourceManager.GetString("String_soEditMethodHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add SmartObject Method.
        /// </summary>
        public static string String_soEditMethodName {
            get {
                return ResourceManager.GetString("String_soEditMethodName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;CTRL&gt;&lt;ALT&gt;&lt;U&gt;.
        /// </summary>
        public static string String_soEditMethodShortcut {
            get {
                return ResourceManager.GetString("String_soEditMethodShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Edit SmartObject.
        /// </summary>
        public static string String_soEditName {
            get {
                return ResourceManager.GetString("String_soEditName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;UPDATE&gt;.
        /// </summary>
        public static string String_soEditShortcut {
            get {
                return ResourceManager.GetString("String_soEditShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add.
        /// </summary>
        public static string String_soEditToolHeader {
            get {
                return ResourceManager.GetString("String_soEditToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Inline.
        /// </summary>
        public static string String_soExtension1 {
            get {
                return ResourceManager.GetString("String_soExtension1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Extended.
        /// </summary>
        public static string String_soExtension2 {
            get {
                return ResourceManager.GetString("String_soExtension2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Not supported.
        /// </summary>
        public static string String_soFeatureNotSupported {
            get {
                return ResourceManager.GetString("String_soFeatureNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will move the selected SmartObject method position down in the SmartObject..
        /// </summary>
        public static string String_soMoveDownBody {
            get {
                return ResourceManager.GetString("String_soMoveDownBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Move method Down.
        /// </summary>
        public static string String_soMoveDownHeader {
            get {
                return ResourceManager.GetString("String_soMoveDownHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Move method Down.
        /// </summary>
        public static string String_soMoveDownName {
            get {
                return ResourceManager.GetString("String_soMoveDownName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;PAGE DOWN&gt;.
        /// </summary>
        public static string String_soMoveDownShortcut {
            get {
                return ResourceManager.GetString("String_soMoveDownShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will move the selected SmartObject method position up in the SmartObject..
        /// </summary>
        public static string String_soMoveUpBody {
            get {
                return ResourceManager.GetString("String_soMoveUpBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Move SmartObject Up.
        /// </summary>
        public static string String_soMoveUpHeader {
            get {
                return ResourceManager.GetString("String_soMoveUpHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Move SmartObject Up.
        /// </summary>
        public static string String_soMoveUpName {
            get {
                return ResourceManager.GetString("String_soMoveUpName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;PAGE UP&gt;.
        /// </summary>
        public static string String_soMoveUpShortcut {
            get {
                return ResourceManager.GetString("String_soMoveUpShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will open the selected SmartObject in the Properties window..
        /// </summary>
        public static string String_soPropertiesBody {
            get {
                return ResourceManager.GetString("String_soPropertiesBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Properties.
        /// </summary>
        public static string String_soPropertiesName {
            get {
                return ResourceManager.GetString("String_soPropertiesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to &lt;ALT&gt;&lt;ENTER&gt;.
        /// </summary>
        public static string String_soPropertiesShortcut {
            get {
                return ResourceManager.GetString("String_soPropertiesShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to Add.
        /// </summary>
        public static string String_soPropertiesToolHeader {
            get {
                return ResourceManager.GetString("String_soPropertiesToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Look up a localized string similar to This will remove all the methods from a SmartObject..
        /// </summary>
        public static string String_soRemoveAllBody {
            get {
                return ResourceManager.GetString("String_soRemoveAllBody", resourceCulture);
            }
        }
    }
}
