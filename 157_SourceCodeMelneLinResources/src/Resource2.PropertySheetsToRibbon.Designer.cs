namespace SourceCode.MelneLin.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resource2 {
        
        /// <summary>
        ///   Looks up a localized string similar to Escalations.
        /// </summary>
        public static string String_psEscalationsName {
            get {
                return ResourceManager.GetString("String_psEscalationsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - Escalations.
        /// </summary>
        public static string String_psEscalationsShortcut {
            get {
                return ResourceManager.GetString("String_psEscalationsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the settings for this event..
        /// </summary>
        public static string String_psEventPropertiesBody {
            get {
                return ResourceManager.GetString("String_psEventPropertiesBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Properties.
        /// </summary>
        public static string String_psEventPropertiesHeader {
            get {
                return ResourceManager.GetString("String_psEventPropertiesHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Propertires.
        /// </summary>
        public static string String_psEventPropertiesName {
            get {
                return ResourceManager.GetString("String_psEventPropertiesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - EP.
        /// </summary>
        public static string String_psEventPropertiesShortcut {
            get {
                return ResourceManager.GetString("String_psEventPropertiesShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allign bottom.
        /// </summary>
        public static string String_psfAllignBottomTooltip {
            get {
                return ResourceManager.GetString("String_psfAllignBottomTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allign left.
        /// </summary>
        public static string String_psfAllignleftTooltip {
            get {
                return ResourceManager.GetString("String_psfAllignleftTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allign right.
        /// </summary>
        public static string String_psfAllignRightTooltip {
            get {
                return ResourceManager.GetString("String_psfAllignRightTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allign top.
        /// </summary>
        public static string String_psfAllignTopTooltip {
            get {
                return ResourceManager.GetString("String_psfAllignTopTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Descrease spacer horizontally.
        /// </summary>
        public static string String_psfDecreaseSpacingHTooltip {
            get {
                return ResourceManager.GetString("String_psfDecreaseSpacingHTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Decrease spacing vertically.
        /// </summary>
        public static string String_psfDecreaseSpacingVTooltip {
            get {
                return ResourceManager.GetString("String_psfDecreaseSpacingVTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This feature is not supported for SharePoints processes..
        /// </summary>
        public static string String_psFeatureNotSupported1 {
            get {
                return ResourceManager.GetString("String_psFeatureNotSupported1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grid position.
        /// </summary>
        public static string String_psfGridName {
            get {
                return ResourceManager.GetString("String_psfGridName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grid resizing.
        /// </summary>
        public static string String_psfGridResizing {
            get {
                return ResourceManager.GetString("String_psfGridResizing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indicate whether or not the designer canvas will snap an object to the displayed gird lines when the object is moved..
        /// </summary>
        public static string String_psfGridResizingTooltip {
            get {
                return ResourceManager.GetString("String_psfGridResizingTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indicate whether or not the designer canvas will snap an object to the displayed gird lines when the object is moved..
        /// </summary>
        public static string String_psfGridTooltip {
            get {
                return ResourceManager.GetString("String_psfGridTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Increase spacing vertically.
        /// </summary>
        public static string String_psfIncreaseSpacingHTooltip {
            get {
                return ResourceManager.GetString("String_psfIncreaseSpacingHTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Increase spacing vertically.
        /// </summary>
        public static string String_psfIncreaseSpacingVTooltip {
            get {
                return ResourceManager.GetString("String_psfIncreaseSpacingVTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the settings for this rule, which determines when this process, or sub process, completes..
        /// </summary>
        public static string String_psFinnishRuleBody {
            get {
                return ResourceManager.GetString("String_psFinnishRuleBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finnish Rule.
        /// </summary>
        public static string String_psFinnishRuleHeader {
            get {
                return ResourceManager.GetString("String_psFinnishRuleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finnish Rule.
        /// </summary>
        public static string String_psFinnishRuleName {
            get {
                return ResourceManager.GetString("String_psFinnishRuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - FR.
        /// </summary>
        public static string String_psFinnishRuleShortcut {
            get {
                return ResourceManager.GetString("String_psFinnishRuleShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to same height.
        /// </summary>
        public static string String_psfSameHeightName {
            get {
                return ResourceManager.GetString("String_psfSameHeightName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to same height.
        /// </summary>
        public static string String_psfSameHeightName1 {
            get {
                return ResourceManager.GetString("String_psfSameHeightName1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Make the heights the same for selected items.
        /// </summary>
        public static string String_psfSameHeightTooltip {
            get {
                return ResourceManager.GetString("String_psfSameHeightTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Same size.
        /// </summary>
        public static string String_psfSameSizeName {
            get {
                return ResourceManager.GetString("String_psfSameSizeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Make the height and width the same for selected items.
        /// </summary>
        public static string String_psfSameSizeTooltip {
            get {
                return ResourceManager.GetString("String_psfSameSizeTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Same width.
        /// </summary>
        public static string String_psfSameWidthName {
            get {
                return ResourceManager.GetString("String_psfSameWidthName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to same width.
        /// </summary>
        public static string String_psfSameWidthName1 {
            get {
                return ResourceManager.GetString("String_psfSameWidthName1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Make the widths the same for selected items.
        /// </summary>
        public static string String_psfSameWidthTooltip {
            get {
                return ResourceManager.GetString("String_psfSameWidthTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show gid.
        /// </summary>
        public static string String_psfShowGridName {
            get {
                return ResourceManager.GetString("String_psfShowGridName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indicate whether or not the grid when moving objects..
        /// </summary>
        public static string String_psfShowGridTooltip {
            get {
                return ResourceManager.GetString("String_psfShowGridTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the information path settings..
        /// </summary>
        public static string String_psInfoPathBody {
            get {
                return ResourceManager.GetString("String_psInfoPathBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Infopath Properties.
        /// </summary>
        public static string String_psInfoPathHeader {
            get {
                return ResourceManager.GetString("String_psInfoPathHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Infopath Properties.
        /// </summary>
        public static string String_psInfoPathName {
            get {
                return ResourceManager.GetString("String_psInfoPathName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - IPP.
        /// </summary>
        public static string String_psInfoPathShortcut {
            get {
                return ResourceManager.GetString("String_psInfoPathShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the base line settings for this process..
        /// </summary>
        public static string String_psLineBody {
            get {
                return ResourceManager.GetString("String_psLineBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Baseline.
        /// </summary>
        public static string String_psLineHeader {
            get {
                return ResourceManager.GetString("String_psLineHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Baseline.
        /// </summary>
        public static string String_psLineName {
            get {
                return ResourceManager.GetString("String_psLineName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - LN.
        /// </summary>
        public static string String_psLineShortcut {
            get {
                return ResourceManager.GetString("String_psLineShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the outcomes for this event..
        /// </summary>
        public static string String_psOutcomesBody {
            get {
                return ResourceManager.GetString("String_psOutcomesBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outcomes.
        /// </summary>
        public static string String_psOutcomesHeader {
            get {
                return ResourceManager.GetString("String_psOutcomesHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outcomes.
        /// </summary>
        public static string String_psOutcomesName {
            get {
                return ResourceManager.GetString("String_psOutcomesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - OC.
        /// </summary>
        public static string String_psOutcomesShortcut {
            get {
                return ResourceManager.GetString("String_psOutcomesShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures this preceeding activity..
        /// </summary>
        public static string String_psPrecedingRuleBody {
            get {
                return ResourceManager.GetString("String_psPrecedingRuleBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preceding Rule.
        /// </summary>
        public static string String_psPrecedingRuleHeader {
            get {
                return ResourceManager.GetString("String_psPrecedingRuleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preceding Rule.
        /// </summary>
        public static string String_psPrecedingRuleName {
            get {
                return ResourceManager.GetString("String_psPrecedingRuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - PR.
        /// </summary>
        public static string String_psPrecedingRuleShortcut {
            get {
                return ResourceManager.GetString("String_psPrecedingRuleShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures process escalations, which are automated actions performed should a process complete prematurely..
        /// </summary>
        public static string String_psProcessEscalationsBody {
            get {
                return ResourceManager.GetString("String_psProcessEscalationsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process Escalations.
        /// </summary>
        public static string String_psProcessEscalationsHeader {
            get {
                return ResourceManager.GetString("String_psProcessEscalationsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process Escalations.
        /// </summary>
        public static string String_psProcessEscalationsName {
            get {
                return ResourceManager.GetString("String_psProcessEscalationsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - PE.
        /// </summary>
        public static string String_psProcessEscalationsShortcut {
            get {
                return ResourceManager.GetString("String_psProcessEscalationsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sets the settings for the start process rule, which determines when this activity can start..
        /// </summary>
        public static string String_psProcessStartRuleBody {
            get {
                return ResourceManager.GetString("String_psProcessStartRuleBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process Start Rule.
        /// </summary>
        public static string String_psProcessStartRuleHeader {
            get {
                return ResourceManager.GetString("String_psProcessStartRuleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process Start Rule.
        /// </summary>
        public static string String_psProcessStartRuleName {
            get {
                return ResourceManager.GetString("String_psProcessStartRuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - PS.
        /// </summary>
        public static string String_psProcessStartRuleShortcut {
            get {
                return ResourceManager.GetString("String_psProcessStartRuleShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the process properties, including process type, process folder and the description..
        /// </summary>
        public static string String_psPropertiesBody {
            get {
                return ResourceManager.GetString("String_psPropertiesBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process Properties.
        /// </summary>
        public static string String_psPropertiesHeader {
            get {
                return ResourceManager.GetString("String_psPropertiesHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process Properties.
        /// </summary>
        public static string String_psPropertiesName {
            get {
                return ResourceManager.GetString("String_psPropertiesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - PP.
        /// </summary>
        public static string String_psPropertiesShortcut {
            get {
                return ResourceManager.GetString("String_psPropertiesShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the SharePoint event..
        /// </summary>
        public static string String_psSharePointEventBody {
            get {
                return ResourceManager.GetString("String_psSharePointEventBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint Event.
        /// </summary>
        public static string String_psSharePointEventHeader {
            get {
                return ResourceManager.GetString("String_psSharePointEventHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint Event.
        /// </summary>
        public static string String_psSharePointEventName {
            get {
                return ResourceManager.GetString("String_psSharePointEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - SPE.
        /// </summary>
        public static string String_psSharePointEventsShortcut {
            get {
                return ResourceManager.GetString("String_psSharePointEventsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the SharePoint Work item. This is an item added to a workflow..
        /// </summary>
        public static string String_psSharePointWorkBody {
            get {
                return ResourceManager.GetString("String_psSharePointWorkBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint Work Item.
        /// </summary>
        public static string String_psSharePointWorkHeader {
            get {
                return ResourceManager.GetString("String_psSharePointWorkHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint Work Item.
        /// </summary>
        public static string String_psSharePointWorkName {
            get {
                return ResourceManager.GetString("String_psSharePointWorkName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - SPW.
        /// </summary>
        public static string String_psSharePointWorkShortcut {
            get {
                return ResourceManager.GetString("String_psSharePointWorkShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sets the settings for the start rule, which determines when this process, or sub-process, starts..
        /// </summary>
        public static string String_psStartRuleBody {
            get {
                return ResourceManager.GetString("String_psStartRuleBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Rule.
        /// </summary>
        public static string String_psStartRuleHeader {
            get {
                return ResourceManager.GetString("String_psStartRuleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Rule.
        /// </summary>
        public static string String_psStartRuleName {
            get {
                return ResourceManager.GetString("String_psStartRuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - SR.
        /// </summary>
        public static string String_psStartRuleShortcut {
            get {
                return ResourceManager.GetString("String_psStartRuleShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures this succeeding activity..
        /// </summary>
        public static string String_psSucceedingRuleBody {
            get {
                return ResourceManager.GetString("String_psSucceedingRuleBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Succeeding Rule.
        /// </summary>
        public static string String_psSucceedingRuleHeader {
            get {
                return ResourceManager.GetString("String_psSucceedingRuleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Succeeding Rule.
        /// </summary>
        public static string String_psSucceedingRuleName {
            get {
                return ResourceManager.GetString("String_psSucceedingRuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - SP.
        /// </summary>
        public static string String_psSucceedingRuleShortcut {
            get {
                return ResourceManager.GetString("String_psSucceedingRuleShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string String_RibbonFile_CloseCaption {
            get {
                return ResourceManager.GetString("String_RibbonFile_CloseCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deploy To ....
        /// </summary>
        public static string String_RibbonFile_DeployCaption {
            get {
                return ResourceManager.GetString("String_RibbonFile_DeployCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit.
        /// </summary>
        public static string String_RibbonFile_ExitCaption {
            get {
                return ResourceManager.GetString("String_RibbonFile_ExitCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Help.
        /// </summary>
        public static string String_RibbonFile_HelpCaption {
            get {
                return ResourceManager.GetString("String_RibbonFile_HelpCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New.
        /// </summary>
        public static string String_RibbonFile_NewCaption {
            get {
                return ResourceManager.GetString("String_RibbonFile_NewCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        public static string String_RibbonFile_OpenCaption {
            get {
                return ResourceManager.GetString("String_RibbonFile_OpenCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open File.
        /// </summary>
        public static string String_RibbonFile_OpenFileTitel {
            get {
                return ResourceManager.GetString("String_RibbonFile_OpenFileTitel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process files|*.kprx|All files|*.*.
        /// </summary>
        public static string String_RibbonFile_OpenFilter {
            get {
                return ResourceManager.GetString("String_RibbonFile_OpenFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Options.
        /// </summary>
        public static string String_RibbonFile_OptionsCaption {
            get {
                return ResourceManager.GetString("String_RibbonFile_OptionsCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print.
        /// </summary>
        public static string String_RibbonFile_PrintCaption {
            get {
                return ResourceManager.GetString("String_RibbonFile_PrintCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick Access Menu.
        /// </summary>
        public static string String_RibbonFile_QAAcessesLable {
            get {
                return ResourceManager.GetString("String_RibbonFile_QAAcessesLable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recent Files.
        /// </summary>
        public static string String_RibbonFile_RecentCaption {
            get {
                return ResourceManager.GetString("String_RibbonFile_RecentCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recent.
        /// </summary>
        public static string String_RibbonFile_RecentHeading {
            get {
                return ResourceManager.GetString("String_RibbonFile_RecentHeading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recent Processes.
        /// </summary>
        public static string String_RibbonFile_RecentPlacesHeading {
            get {
                return ResourceManager.GetString("String_RibbonFile_RecentPlacesHeading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        public static string String_RibbonFile_SaveCaption {
            get {
                return ResourceManager.GetString("String_RibbonFile_SaveCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format.
        /// </summary>
        public static string String_RibbonFormat_Name {
            get {
                return ResourceManager.GetString("String_RibbonFormat_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy image.
        /// </summary>
        public static string String_RibbonHome_CopyImgName {
            get {
                return ResourceManager.GetString("String_RibbonHome_CopyImgName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control+Shift+C.
        /// </summary>
        public static string String_RibbonHome_CopyImgShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_CopyImgShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copies the process as an image to the clipboard so that it can be pasted into another program..
        /// </summary>
        public static string String_RibbonHome_CopyImgToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_CopyImgToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy image.
        /// </summary>
        public static string String_RibbonHome_CopyImgToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_CopyImgToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy.
        /// </summary>
        public static string String_RibbonHome_CopyName {
            get {
                return ResourceManager.GetString("String_RibbonHome_CopyName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ctrl+C.
        /// </summary>
        public static string String_RibbonHome_CopyShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_CopyShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copies the selected item to the clipboard..
        /// </summary>
        public static string String_RibbonHome_CopyToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_CopyToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy.
        /// </summary>
        public static string String_RibbonHome_CopyToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_CopyToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cut.
        /// </summary>
        public static string String_RibbonHome_CutName {
            get {
                return ResourceManager.GetString("String_RibbonHome_CutName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ctrl+x.
        /// </summary>
        public static string String_RibbonHome_CutShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_CutShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cuts the selected item(s) and copys them to the clipboard..
        /// </summary>
        public static string String_RibbonHome_CutToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_CutToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cut.
        /// </summary>
        public static string String_RibbonHome_CutToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_CutToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could Not Deploy The Deployment Package.
        /// </summary>
        public static string String_RibbonHome_DeploymentPackage {
            get {
                return ResourceManager.GetString("String_RibbonHome_DeploymentPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Where The Deployment Package Is Located: {0}.
        /// </summary>
        public static string String_RibbonHome_DeploymentPackagePath {
            get {
                return ResourceManager.GetString("String_RibbonHome_DeploymentPackagePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deploy.
        /// </summary>
        public static string String_RibbonHome_DeployName {
            get {
                return ResourceManager.GetString("String_RibbonHome_DeployName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alt+d.
        /// </summary>
        public static string String_RibbonHome_DeployShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_DeployShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deploy the currently selected process..
        /// </summary>
        public static string String_RibbonHome_DeployToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_DeployToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deploy.
        /// </summary>
        public static string String_RibbonHome_DeployToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_DeployToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exclude From Process.
        /// </summary>
        public static string String_RibbonHome_ExcludeName {
            get {
                return ResourceManager.GetString("String_RibbonHome_ExcludeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control+Shift+F.
        /// </summary>
        public static string String_RibbonHome_ExcludeShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_ExcludeShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exclude the selected item(s) from the current process (these can be reinserted into a process by clicking include).
        ///                    .
        /// </summary>
        public static string String_RibbonHome_ExcludeToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_ExcludeToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exclude From Process.
        /// </summary>
        public static string String_RibbonHome_ExcludeToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_ExcludeToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feedback.
        /// </summary>
        public static string String_RibbonHome_FeedbackName {
            get {
                return ResourceManager.GetString("String_RibbonHome_FeedbackName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feedback Shortcut.
        /// </summary>
        public static string String_RibbonHome_FeedbackShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_FeedbackShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feedback.
        /// </summary>
        public static string String_RibbonHome_FeedbackToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_FeedbackToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feedback.
        /// </summary>
        public static string String_RibbonHome_FeedbackToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_FeedbackToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include.
        /// </summary>
        public static string String_RibbonHome_IncludeName {
            get {
                return ResourceManager.GetString("String_RibbonHome_IncludeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control+Shift+I.
        /// </summary>
        public static string String_RibbonHome_IncludeShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_IncludeShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Includes any of the selected items that were excluded..
        /// </summary>
        public static string String_RibbonHome_IncludeToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_IncludeToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include.
        /// </summary>
        public static string String_RibbonHome_IncludeToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_IncludeToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outlook Mode.
        /// </summary>
        public static string String_RibbonHome_NaviModeOutlook {
            get {
                return ResourceManager.GetString("String_RibbonHome_NaviModeOutlook", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder.
        /// </summary>
        public static string String_RibbonHome_NewFolderName {
            get {
                return ResourceManager.GetString("String_RibbonHome_NewFolderName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ctrl+Shift+N.
        /// </summary>
        public static string String_RibbonHome_NewFolderShorcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_NewFolderShorcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creates a new process folder in the process viewer..
        /// </summary>
        public static string String_RibbonHome_NewFolderToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_NewFolderToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Folder.
        /// </summary>
        public static string String_RibbonHome_NewFolderToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_NewFolderToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New.
        /// </summary>
        public static string String_RibbonHome_NewName {
            get {
                return ResourceManager.GetString("String_RibbonHome_NewName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ctrl+N.
        /// </summary>
        public static string String_RibbonHome_NewShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_NewShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creates, or initializes, a new process..
        /// </summary>
        public static string String_RibbonHome_NewToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_NewToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New.
        /// </summary>
        public static string String_RibbonHome_NewToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_NewToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        public static string String_RibbonHome_OpenName {
            get {
                return ResourceManager.GetString("String_RibbonHome_OpenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ctrl+o.
        /// </summary>
        public static string String_RibbonHome_OpenShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_OpenShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opens an existing process..
        /// </summary>
        public static string String_RibbonHome_OpenToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_OpenToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        public static string String_RibbonHome_OpenToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_OpenToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste.
        /// </summary>
        public static string String_RibbonHome_PastName {
            get {
                return ResourceManager.GetString("String_RibbonHome_PastName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ctrl+V.
        /// </summary>
        public static string String_RibbonHome_PastShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_PastShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inserts the item that was previously copied into the process..
        /// </summary>
        public static string String_RibbonHome_PastToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_PastToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste.
        /// </summary>
        public static string String_RibbonHome_PastToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_PastToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Question.
        /// </summary>
        public static string String_RibbonHome_Question {
            get {
                return ResourceManager.GetString("String_RibbonHome_Question", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Referances.
        /// </summary>
        public static string String_RibbonHome_RefName {
            get {
                return ResourceManager.GetString("String_RibbonHome_RefName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ctrl+Shift+U.
        /// </summary>
        public static string String_RibbonHome_RefShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_RefShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage project library references..
        /// </summary>
        public static string String_RibbonHome_RefToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_RefToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Referances.
        /// </summary>
        public static string String_RibbonHome_RefToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_RefToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save changes to this process before the ownership is transferred..
        /// </summary>
        public static string String_RibbonHome_SaveChangesMsg {
            get {
                return ResourceManager.GetString("String_RibbonHome_SaveChangesMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to save this process first?.
        /// </summary>
        public static string String_RibbonHome_Savemsg2 {
            get {
                return ResourceManager.GetString("String_RibbonHome_Savemsg2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select All.
        /// </summary>
        public static string String_RibbonHome_SelectAllName {
            get {
                return ResourceManager.GetString("String_RibbonHome_SelectAllName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ctrl + a.
        /// </summary>
        public static string String_RibbonHome_SelectAllShortcut {
            get {
                return ResourceManager.GetString("String_RibbonHome_SelectAllShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selects all the shapes in the designer..
        /// </summary>
        public static string String_RibbonHome_SelectAllToolBody {
            get {
                return ResourceManager.GetString("String_RibbonHome_SelectAllToolBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select All.
        /// </summary>
        public static string String_RibbonHome_SelectAllToolHeader {
            get {
                return ResourceManager.GetString("String_RibbonHome_SelectAllToolHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Common Tasks..
        /// </summary>
        public static string String_RibbonHome_StartText {
            get {
                return ResourceManager.GetString("String_RibbonHome_StartText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home.
        /// </summary>
        public static string String_RibbonHome_TabName {
            get {
                return ResourceManager.GetString("String_RibbonHome_TabName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Getting Started.
        /// </summary>
        public static string String_RibbonHome_TempsHidegettingStarted {
            get {
                return ResourceManager.GetString("String_RibbonHome_TempsHidegettingStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recent Files.
        /// </summary>
        public static string String_RibbonHome_TempsRecentfiels {
            get {
                return ResourceManager.GetString("String_RibbonHome_TempsRecentfiels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DockTop.
        /// </summary>
        public static string String_RibbonHome_WindowPositionLeft {
            get {
                return ResourceManager.GetString("String_RibbonHome_WindowPositionLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximized.
        /// </summary>
        public static string String_RibbonHome_WindowPositionTop {
            get {
                return ResourceManager.GetString("String_RibbonHome_WindowPositionTop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 560.
        /// </summary>
        public static string String_RibbonHome_WindowSizeHeight {
            get {
                return ResourceManager.GetString("String_RibbonHome_WindowSizeHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1200.
        /// </summary>
        public static string String_RibbonHome_WindowSizeWidth {
            get {
                return ResourceManager.GetString("String_RibbonHome_WindowSizeWidth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to -12000.
        /// </summary>
        public static string String_RibbonHome_WindowState {
            get {
                return ResourceManager.GetString("String_RibbonHome_WindowState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the process activity settings, including activity name, description and type..
        /// </summary>
        public static string String_RibbonProcess_ActivityPropertiesBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ActivityPropertiesBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activity Properties.
        /// </summary>
        public static string String_RibbonProcess_ActivityPropertiesHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ActivityPropertiesHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activity Properties.
        /// </summary>
        public static string String_RibbonProcess_ActivityPropertiesName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ActivityPropertiesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - AC.
        /// </summary>
        public static string String_RibbonProcess_ActivityPropertiesShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_ActivityPropertiesShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allign Bottom.
        /// </summary>
        public static string String_RibbonProcess_AllignBottomTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_AllignBottomTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allign left.
        /// </summary>
        public static string String_RibbonProcess_AllignleftTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_AllignleftTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allign right.
        /// </summary>
        public static string String_RibbonProcess_AllignRightTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_AllignRightTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allign top.
        /// </summary>
        public static string String_RibbonProcess_AllignTopTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_AllignTopTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the association settings for this activity..
        /// </summary>
        public static string String_RibbonProcess_AssociationsBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_AssociationsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Associations.
        /// </summary>
        public static string String_RibbonProcess_AssociationsHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_AssociationsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Associations.
        /// </summary>
        public static string String_RibbonProcess_AssociationsName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_AssociationsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - AS.
        /// </summary>
        public static string String_RibbonProcess_AssosiationsShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_AssosiationsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Descrease spacer horizontally.
        /// </summary>
        public static string String_RibbonProcess_DecreaseSpacingHTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_DecreaseSpacingHTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Decrease spacing vertically.
        /// </summary>
        public static string String_RibbonProcess_DecreaseSpacingVTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_DecreaseSpacingVTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the event&apos;s destination settings, such as email addresses, URLs, SharePoint sites and more..
        /// </summary>
        public static string String_RibbonProcess_DestinationBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_DestinationBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destination.
        /// </summary>
        public static string String_RibbonProcess_DestinationHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_DestinationHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destination.
        /// </summary>
        public static string String_RibbonProcess_DestinationName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_DestinationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - DS.
        /// </summary>
        public static string String_RibbonProcess_DestinationsShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_DestinationsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the escalation settings for this event..
        /// </summary>
        public static string String_RibbonProcess_EscalationsBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_EscalationsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Escalation Properties.
        /// </summary>
        public static string String_RibbonProcess_EscalationsHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_EscalationsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Escalation Properties.
        /// </summary>
        public static string String_RibbonProcess_EscalationsName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_EscalationsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - ES.
        /// </summary>
        public static string String_RibbonProcess_EscalationsShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_EscalationsShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the settings for this event..
        /// </summary>
        public static string String_RibbonProcess_EventPropertiesBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_EventPropertiesBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Properties.
        /// </summary>
        public static string String_RibbonProcess_EventPropertiesHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_EventPropertiesHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Properties.
        /// </summary>
        public static string String_RibbonProcess_EventPropertiesName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_EventPropertiesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - LN.
        /// </summary>
        public static string String_RibbonProcess_EventPropertiesShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_EventPropertiesShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This feature is not supported for SharePoint processes..
        /// </summary>
        public static string String_RibbonProcess_FeatureNotSupported1 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_FeatureNotSupported1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configures the settings for this rule, which determines when this activity, or sub process, is complete..
        /// </summary>
        public static string String_RibbonProcess_FinnishRuleBody {
            get {
                return ResourceManager.GetString("String_RibbonProcess_FinnishRuleBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finnish Rule.
        /// </summary>
        public static string String_RibbonProcess_FinnishRuleHeader {
            get {
                return ResourceManager.GetString("String_RibbonProcess_FinnishRuleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finnish Rule.
        /// </summary>
        public static string String_RibbonProcess_FinnishRuleName {
            get {
                return ResourceManager.GetString("String_RibbonProcess_FinnishRuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property sheet - FR.
        /// </summary>
        public static string String_RibbonProcess_FinnishRuleShortcut {
            get {
                return ResourceManager.GetString("String_RibbonProcess_FinnishRuleShortcut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define grid resizing.
        /// </summary>
        public static string String_RibbonProcess_GridResize1 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_GridResize1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define grid resizing.
        /// </summary>
        public static string String_RibbonProcess_GridResize2 {
            get {
                return ResourceManager.GetString("String_RibbonProcess_GridResize2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indicate whether or not the designer canvas will snap an object to the displayed gird lines when the object is moved..
        /// </summary>
        public static string String_RibbonProcess_GridResizingTooltip {
            get {
                return ResourceManager.GetString("String_RibbonProcess_GridResizingTooltip", resourceCulture);
            }
        }
    }
}
