namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The strongly typed resources of Resources.resx, in the form the resource class generator gives them.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Management.Controls.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ActionCreateNew => ResourceManager.GetString("ActionCreateNew", resourceCulture);

        internal static string ActionCreateNewVersion => ResourceManager.GetString("ActionCreateNewVersion", resourceCulture);

        internal static string ActionCreateNewVersions => ResourceManager.GetString("ActionCreateNewVersions", resourceCulture);

        internal static string ActionOverwrite => ResourceManager.GetString("ActionOverwrite", resourceCulture);

        internal static string ActionReferenceExsiting => ResourceManager.GetString("ActionReferenceExsiting", resourceCulture);

        internal static string ActionRequired => ResourceManager.GetString("ActionRequired", resourceCulture);

        internal static string ActionStatusUsing => ResourceManager.GetString("ActionStatusUsing", resourceCulture);

        internal static string ActionUseExisting => ResourceManager.GetString("ActionUseExisting", resourceCulture);

        internal static string ActionUseExistingVersions => ResourceManager.GetString("ActionUseExistingVersions", resourceCulture);

        internal static string ActionUseSourceCategories => ResourceManager.GetString("ActionUseSourceCategories", resourceCulture);

        internal static string AddItemTopDesciption => ResourceManager.GetString("AddItemTopDesciption", resourceCulture);

        internal static string AddItemsTitle => ResourceManager.GetString("AddItemsTitle", resourceCulture);

        internal static global::System.Drawing.Bitmap AddVariable16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("AddVariable16", resourceCulture);

        internal static string AnalysisRequiredStatus => ResourceManager.GetString("AnalysisRequiredStatus", resourceCulture);

        internal static string AnalyzeAllFromPartialCaption => ResourceManager.GetString("AnalyzeAllFromPartialCaption", resourceCulture);

        internal static string AnalyzeAllFromPartialMessage => ResourceManager.GetString("AnalyzeAllFromPartialMessage", resourceCulture);

        internal static string AssigningVariable => ResourceManager.GetString("AssigningVariable", resourceCulture);

        internal static string AsyncBuildingPackage => ResourceManager.GetString("AsyncBuildingPackage", resourceCulture);

        internal static string AsyncComparingItem => ResourceManager.GetString("AsyncComparingItem", resourceCulture);

        internal static string AsyncUpdatingVariablesDescription => ResourceManager.GetString("AsyncUpdatingVariablesDescription", resourceCulture);

        internal static string AsyncValidatingItem => ResourceManager.GetString("AsyncValidatingItem", resourceCulture);

        internal static string AutoAnalyzeConstant => ResourceManager.GetString("AutoAnalyzeConstant", resourceCulture);

        internal static string AutoMapSPSettingConstant => ResourceManager.GetString("AutoMapSPSettingConstant", resourceCulture);

        internal static string BrokenSourceDeploymentMessage => ResourceManager.GetString("BrokenSourceDeploymentMessage", resourceCulture);

        internal static string BrokenSourceTitle => ResourceManager.GetString("BrokenSourceTitle", resourceCulture);

        internal static string Browse => ResourceManager.GetString("Browse", resourceCulture);

        internal static string ButtonAddItemTitle => ResourceManager.GetString("ButtonAddItemTitle", resourceCulture);

        internal static string ButtonAnalyzeAllTitle => ResourceManager.GetString("ButtonAnalyzeAllTitle", resourceCulture);

        internal static string ButtonAnalyzeAndResetTitle => ResourceManager.GetString("ButtonAnalyzeAndResetTitle", resourceCulture);

        internal static string ButtonAnalyzeTitle => ResourceManager.GetString("ButtonAnalyzeTitle", resourceCulture);

        internal static string ButtonAssignVariableTitle => ResourceManager.GetString("ButtonAssignVariableTitle", resourceCulture);

        internal static string ButtonChangeValue => ResourceManager.GetString("ButtonChangeValue", resourceCulture);

        internal static string ButtonClearAllTitle => ResourceManager.GetString("ButtonClearAllTitle", resourceCulture);

        internal static string ButtonConfigureTitle => ResourceManager.GetString("ButtonConfigureTitle", resourceCulture);

        internal static string ButtonExcludeDataTitle => ResourceManager.GetString("ButtonExcludeDataTitle", resourceCulture);

        internal static string ButtonExcludeTitle => ResourceManager.GetString("ButtonExcludeTitle", resourceCulture);

        internal static string ButtonFilterTitle => ResourceManager.GetString("ButtonFilterTitle", resourceCulture);

        internal static string ButtonIncludeDataTitle => ResourceManager.GetString("ButtonIncludeDataTitle", resourceCulture);

        internal static string ButtonIncludeTitle => ResourceManager.GetString("ButtonIncludeTitle", resourceCulture);

        internal static string ButtonNewGuidTitle => ResourceManager.GetString("ButtonNewGuidTitle", resourceCulture);

        internal static string ButtonRemoveAllTitle => ResourceManager.GetString("ButtonRemoveAllTitle", resourceCulture);

        internal static string ButtonRemoveItemTitle => ResourceManager.GetString("ButtonRemoveItemTitle", resourceCulture);

        internal static string ButtonRemoveTitle => ResourceManager.GetString("ButtonRemoveTitle", resourceCulture);

        internal static string ButtonRemoveWithDependenciesTitle => ResourceManager.GetString("ButtonRemoveWithDependenciesTitle", resourceCulture);

        internal static string ButtonSelectAllTitle => ResourceManager.GetString("ButtonSelectAllTitle", resourceCulture);

        internal static string ButtonSetAsDefault => ResourceManager.GetString("ButtonSetAsDefault", resourceCulture);

        internal static string ButtonVariablesTitle => ResourceManager.GetString("ButtonVariablesTitle", resourceCulture);

        internal static string CancelButtonText => ResourceManager.GetString("CancelButtonText", resourceCulture);

        internal static global::System.Drawing.Bitmap ChangeValue16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ChangeValue16", resourceCulture);

        internal static string CheckingItemsStatusText => ResourceManager.GetString("CheckingItemsStatusText", resourceCulture);

        internal static string ConfigureListSettingTitle => ResourceManager.GetString("ConfigureListSettingTitle", resourceCulture);

        internal static string ContinueOnDeployErrorSettingConstant => ResourceManager.GetString("ContinueOnDeployErrorSettingConstant", resourceCulture);

        internal static string CreatePackage => ResourceManager.GetString("CreatePackage", resourceCulture);

        internal static string DefaultPageSettingName => ResourceManager.GetString("DefaultPageSettingName", resourceCulture);

        internal static global::System.Drawing.Bitmap DeleteVariable16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("DeleteVariable16", resourceCulture);

        internal static string DeletingVariable => ResourceManager.GetString("DeletingVariable", resourceCulture);

        internal static string DeniedCategoriesAndDataErrorBottom => ResourceManager.GetString("DeniedCategoriesAndDataErrorBottom", resourceCulture);

        internal static string DeniedCategoriesAndDataErrorMiddlePart1ForModifyRights => ResourceManager.GetString("DeniedCategoriesAndDataErrorMiddlePart1ForModifyRights", resourceCulture);

        internal static string DeniedCategoriesAndDataErrorMiddlePart1ForViewRights => ResourceManager.GetString("DeniedCategoriesAndDataErrorMiddlePart1ForViewRights", resourceCulture);

        internal static string DeniedCategoriesAndDataErrorMiddlePart2 => ResourceManager.GetString("DeniedCategoriesAndDataErrorMiddlePart2", resourceCulture);

        internal static string DeniedCategoriesAndDataErrorTop => ResourceManager.GetString("DeniedCategoriesAndDataErrorTop", resourceCulture);

        internal static string DeniedCategoriesAndDataTitle => ResourceManager.GetString("DeniedCategoriesAndDataTitle", resourceCulture);

        internal static string DeployConfigureFormTitle => ResourceManager.GetString("DeployConfigureFormTitle", resourceCulture);

        internal static string DeployCountLabel => ResourceManager.GetString("DeployCountLabel", resourceCulture);

        internal static string DeployDeployedSuccessfully => ResourceManager.GetString("DeployDeployedSuccessfully", resourceCulture);

        internal static string DeployDeployedWithErrors => ResourceManager.GetString("DeployDeployedWithErrors", resourceCulture);

        internal static string DeployDeploying => ResourceManager.GetString("DeployDeploying", resourceCulture);

        internal static global::System.Drawing.Bitmap DeployError => (global::System.Drawing.Bitmap)ResourceManager.GetObject("DeployError", resourceCulture);

        internal static string DeployPackage => ResourceManager.GetString("DeployPackage", resourceCulture);

        internal static string DeploySelectPackageInvalidFile => ResourceManager.GetString("DeploySelectPackageInvalidFile", resourceCulture);

        internal static string DeploySelectPackageTopDescr => ResourceManager.GetString("DeploySelectPackageTopDescr", resourceCulture);

        internal static string DeploySummaryErrorWithoutMessage => ResourceManager.GetString("DeploySummaryErrorWithoutMessage", resourceCulture);

        internal static string DeploymentErrorTitle => ResourceManager.GetString("DeploymentErrorTitle", resourceCulture);

        internal static string DeploymentSummaryDetailsNoTitle => ResourceManager.GetString("DeploymentSummaryDetailsNoTitle", resourceCulture);

        internal static string Description => ResourceManager.GetString("Description", resourceCulture);

        internal static string DisableAutoAnalyze => ResourceManager.GetString("DisableAutoAnalyze", resourceCulture);

        internal static string DisableAutoAnalyzeTooltip => ResourceManager.GetString("DisableAutoAnalyzeTooltip", resourceCulture);

        internal static string DiscoverNodeDependencies => ResourceManager.GetString("DiscoverNodeDependencies", resourceCulture);

        internal static global::System.Drawing.Bitmap DisplayError => (global::System.Drawing.Bitmap)ResourceManager.GetObject("DisplayError", resourceCulture);

        internal static global::System.Drawing.Bitmap DisplayInfo => (global::System.Drawing.Bitmap)ResourceManager.GetObject("DisplayInfo", resourceCulture);

        internal static string DisplayName => ResourceManager.GetString("DisplayName", resourceCulture);

        internal static global::System.Drawing.Bitmap DisplayQuestion => (global::System.Drawing.Bitmap)ResourceManager.GetObject("DisplayQuestion", resourceCulture);

        internal static global::System.Drawing.Bitmap DisplayWarning => (global::System.Drawing.Bitmap)ResourceManager.GetObject("DisplayWarning", resourceCulture);

        internal static string EditValueTitle => ResourceManager.GetString("EditValueTitle", resourceCulture);

        internal static global::System.Drawing.Bitmap EditVariable16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("EditVariable16", resourceCulture);

        internal static string EmptyValue => ResourceManager.GetString("EmptyValue", resourceCulture);

        internal static string EnableAutoAnalyze => ResourceManager.GetString("EnableAutoAnalyze", resourceCulture);

        internal static string EnableAutoAnalyzeTooltip => ResourceManager.GetString("EnableAutoAnalyzeTooltip", resourceCulture);

        internal static string EnvironmentFieldDefaultName => ResourceManager.GetString("EnvironmentFieldDefaultName", resourceCulture);

        internal static string ErrorInvalidValue => ResourceManager.GetString("ErrorInvalidValue", resourceCulture);

        internal static string ErrorNoInternetConnection => ResourceManager.GetString("ErrorNoInternetConnection", resourceCulture);

        internal static string ErrorStatus => ResourceManager.GetString("ErrorStatus", resourceCulture);

        internal static string ExcludeAllSettingConstant => ResourceManager.GetString("ExcludeAllSettingConstant", resourceCulture);

        internal static string ExistingWorkflowFoundPageTitle => ResourceManager.GetString("ExistingWorkflowFoundPageTitle", resourceCulture);

        internal static string ExpectedVersionMismatchShort => ResourceManager.GetString("ExpectedVersionMismatchShort", resourceCulture);

        internal static string FileExists => ResourceManager.GetString("FileExists", resourceCulture);

        internal static string FileExistsCaption => ResourceManager.GetString("FileExistsCaption", resourceCulture);

        internal static string FileName => ResourceManager.GetString("FileName", resourceCulture);

        internal static string FinishButtonText => ResourceManager.GetString("FinishButtonText", resourceCulture);

        internal static global::System.Drawing.Bitmap Help16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Help16", resourceCulture);

        internal static string HideDetails => ResourceManager.GetString("HideDetails", resourceCulture);

        internal static string IncludedItems => ResourceManager.GetString("IncludedItems", resourceCulture);

        internal static string IncompatibleCustomization => ResourceManager.GetString("IncompatibleCustomization", resourceCulture);

        internal static string IncompatiblePackageWarning => ResourceManager.GetString("IncompatiblePackageWarning", resourceCulture);

        internal static string IncompatibleWorkflow => ResourceManager.GetString("IncompatibleWorkflow", resourceCulture);

        internal static string IncompletePackageErrorMessage => ResourceManager.GetString("IncompletePackageErrorMessage", resourceCulture);

        internal static string IncompletePackageErrorMessageTitle => ResourceManager.GetString("IncompletePackageErrorMessageTitle", resourceCulture);

        internal static string InfoRefactoringPackage => ResourceManager.GetString("InfoRefactoringPackage", resourceCulture);

        internal static string InvalidLocationName => ResourceManager.GetString("InvalidLocationName", resourceCulture);

        internal static string InvalidName => ResourceManager.GetString("InvalidName", resourceCulture);

        internal static string InvalidUrl => ResourceManager.GetString("InvalidUrl", resourceCulture);

        internal static string Items => ResourceManager.GetString("Items", resourceCulture);

        internal static global::System.Drawing.Icon K2Logo32 => (global::System.Drawing.Icon)ResourceManager.GetObject("K2Logo32", resourceCulture);

        internal static string KspxFilter => ResourceManager.GetString("KspxFilter", resourceCulture);

        internal static string LaunchDefaultText => ResourceManager.GetString("LaunchDefaultText", resourceCulture);

        internal static string ListCompareMoreInfoHeading => ResourceManager.GetString("ListCompareMoreInfoHeading", resourceCulture);

        internal static string ListCompareMoreInfoLearnMoreDescription => ResourceManager.GetString("ListCompareMoreInfoLearnMoreDescription", resourceCulture);

        internal static string ListCompareMoreInfoTitle => ResourceManager.GetString("ListCompareMoreInfoTitle", resourceCulture);

        internal static string ListEntityTypeNameProperty => ResourceManager.GetString("ListEntityTypeNameProperty", resourceCulture);

        internal static string ListRelativeUrlProperty => ResourceManager.GetString("ListRelativeUrlProperty", resourceCulture);

        internal static string ListSiteRootwebUrlProperty => ResourceManager.GetString("ListSiteRootwebUrlProperty", resourceCulture);

        internal static string Location => ResourceManager.GetString("Location", resourceCulture);

        internal static string LocationDescription => ResourceManager.GetString("LocationDescription", resourceCulture);

        internal static string LocationStoreConstant => ResourceManager.GetString("LocationStoreConstant", resourceCulture);

        internal static string MapServiceInstance => ResourceManager.GetString("MapServiceInstance", resourceCulture);

        internal static string MapServiceInstanceLearnMoreDescription => ResourceManager.GetString("MapServiceInstanceLearnMoreDescription", resourceCulture);

        internal static string MapSharePointItems => ResourceManager.GetString("MapSharePointItems", resourceCulture);

        internal static string MapSharePointItemsLearnMoreDescription => ResourceManager.GetString("MapSharePointItemsLearnMoreDescription", resourceCulture);

        internal static string MessageBoxHeaderError => ResourceManager.GetString("MessageBoxHeaderError", resourceCulture);

        internal static string MessageBoxHeaderInfo => ResourceManager.GetString("MessageBoxHeaderInfo", resourceCulture);

        internal static string MessageBoxHeaderQuestion => ResourceManager.GetString("MessageBoxHeaderQuestion", resourceCulture);

        internal static string MessageBoxHeaderWarning => ResourceManager.GetString("MessageBoxHeaderWarning", resourceCulture);

        internal static string MessageConflict => ResourceManager.GetString("MessageConflict", resourceCulture);

        internal static string MethodDisplay => ResourceManager.GetString("MethodDisplay", resourceCulture);

        internal static string MissingObjectStatus => ResourceManager.GetString("MissingObjectStatus", resourceCulture);

        internal static string MissingReferenceStatus => ResourceManager.GetString("MissingReferenceStatus", resourceCulture);

        internal static string ModelDisplay => ResourceManager.GetString("ModelDisplay", resourceCulture);

        internal static string Name => ResourceManager.GetString("Name", resourceCulture);

        internal static string NoAnalyseSettingConstant => ResourceManager.GetString("NoAnalyseSettingConstant", resourceCulture);

        internal static string OkButtonText => ResourceManager.GetString("OkButtonText", resourceCulture);

        internal static string PackageCountLabel => ResourceManager.GetString("PackageCountLabel", resourceCulture);

        internal static string PackageItem => ResourceManager.GetString("PackageItem", resourceCulture);

        internal static string PackageItemByReferenceTooltip => ResourceManager.GetString("PackageItemByReferenceTooltip", resourceCulture);

        internal static string PackageItemTooltip => ResourceManager.GetString("PackageItemTooltip", resourceCulture);

        internal static string PackageItemWithDep => ResourceManager.GetString("PackageItemWithDep", resourceCulture);

        internal static string PackageItemWithDepRef => ResourceManager.GetString("PackageItemWithDepRef", resourceCulture);

        internal static string PackageName => ResourceManager.GetString("PackageName", resourceCulture);

        internal static string PackageReferenceOnly => ResourceManager.GetString("PackageReferenceOnly", resourceCulture);

        internal static string PackageSigningStatusNotVerified => ResourceManager.GetString("PackageSigningStatusNotVerified", resourceCulture);

        internal static string PackageSigningStatusVerified => ResourceManager.GetString("PackageSigningStatusVerified", resourceCulture);

        internal static string PackageSummaryTopDescriptionStart => ResourceManager.GetString("PackageSummaryTopDescriptionStart", resourceCulture);

        internal static string PageTypeDefault => ResourceManager.GetString("PageTypeDefault", resourceCulture);

        internal static string ParameterDisplay => ResourceManager.GetString("ParameterDisplay", resourceCulture);

        internal static string PropertyDisplay => ResourceManager.GetString("PropertyDisplay", resourceCulture);

        internal static string QuestionSaveChanges => ResourceManager.GetString("QuestionSaveChanges", resourceCulture);

        internal static string ReferenceInfoErrorInFollowingLocations => ResourceManager.GetString("ReferenceInfoErrorInFollowingLocations", resourceCulture);

        internal static string ReferenceInfoNoAdditionalInformation => ResourceManager.GetString("ReferenceInfoNoAdditionalInformation", resourceCulture);

        internal static string ReferenceInfoRetrievingInformation => ResourceManager.GetString("ReferenceInfoRetrievingInformation", resourceCulture);

        internal static string ReferenceTypeDescription => ResourceManager.GetString("ReferenceTypeDescription", resourceCulture);

        internal static string ReferencedItems => ResourceManager.GetString("ReferencedItems", resourceCulture);

        internal static string ReplaceCategoryInUncategorisedView => ResourceManager.GetString("ReplaceCategoryInUncategorisedView", resourceCulture);

        internal static string ReplaceNonCategoryInCategorisedView => ResourceManager.GetString("ReplaceNonCategoryInCategorisedView", resourceCulture);

        internal static global::System.Drawing.Bitmap SPList16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SPList16", resourceCulture);

        internal static global::System.Drawing.Bitmap SPServer16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SPServer16", resourceCulture);

        internal static global::System.Drawing.Bitmap SPSite16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SPSite16", resourceCulture);

        internal static string Save => ResourceManager.GetString("Save", resourceCulture);

        internal static global::System.Drawing.Bitmap Search16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Search16", resourceCulture);

        internal static global::System.Drawing.Bitmap SearchReset => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SearchReset", resourceCulture);

        internal static string SelectSPItemDisplayType => ResourceManager.GetString("SelectSPItemDisplayType", resourceCulture);

        internal static string SelectSPLibraryDisplayType => ResourceManager.GetString("SelectSPLibraryDisplayType", resourceCulture);

        internal static string SelectSPListDisplayType => ResourceManager.GetString("SelectSPListDisplayType", resourceCulture);

        internal static string SelectSPSiteDisplayType => ResourceManager.GetString("SelectSPSiteDisplayType", resourceCulture);

        internal static string SelectSharePointItem => ResourceManager.GetString("SelectSharePointItem", resourceCulture);

        internal static string SelectSharePointItemLearnMoreDescription => ResourceManager.GetString("SelectSharePointItemLearnMoreDescription", resourceCulture);

        internal static string ServiceInstanceMappingNotSet => ResourceManager.GetString("ServiceInstanceMappingNotSet", resourceCulture);

        internal static string SettingHostVersion => ResourceManager.GetString("SettingHostVersion", resourceCulture);

        internal static string SharePoint => ResourceManager.GetString("SharePoint", resourceCulture);

        internal static string SharePointItem => ResourceManager.GetString("SharePointItem", resourceCulture);

        internal static string ShowDetails => ResourceManager.GetString("ShowDetails", resourceCulture);

        internal static string StatusReady => ResourceManager.GetString("StatusReady", resourceCulture);

        internal static string StringServiceObject => ResourceManager.GetString("StringServiceObject", resourceCulture);

        internal static string StringSmartObjectData => ResourceManager.GetString("StringSmartObjectData", resourceCulture);

        internal static string SummaryViewPostDeployment => ResourceManager.GetString("SummaryViewPostDeployment", resourceCulture);

        internal static string SystemName => ResourceManager.GetString("SystemName", resourceCulture);

        internal static string ToolTipAddItem => ResourceManager.GetString("ToolTipAddItem", resourceCulture);

        internal static string ToolTipAddVariable => ResourceManager.GetString("ToolTipAddVariable", resourceCulture);

        internal static string ToolTipAnalyze => ResourceManager.GetString("ToolTipAnalyze", resourceCulture);

        internal static string ToolTipAnalyzeAll => ResourceManager.GetString("ToolTipAnalyzeAll", resourceCulture);

        internal static string ToolTipAnalyzeAndReset => ResourceManager.GetString("ToolTipAnalyzeAndReset", resourceCulture);

        internal static string ToolTipAssignVariable => ResourceManager.GetString("ToolTipAssignVariable", resourceCulture);

        internal static string ToolTipChangeValue => ResourceManager.GetString("ToolTipChangeValue", resourceCulture);

        internal static string ToolTipConfigure => ResourceManager.GetString("ToolTipConfigure", resourceCulture);

        internal static string ToolTipDeleteVariable => ResourceManager.GetString("ToolTipDeleteVariable", resourceCulture);

        internal static string ToolTipEditVariable => ResourceManager.GetString("ToolTipEditVariable", resourceCulture);

        internal static string ToolTipExclude => ResourceManager.GetString("ToolTipExclude", resourceCulture);

        internal static string ToolTipExcludeAll => ResourceManager.GetString("ToolTipExcludeAll", resourceCulture);

        internal static string ToolTipExcludeData => ResourceManager.GetString("ToolTipExcludeData", resourceCulture);

        internal static string ToolTipInclude => ResourceManager.GetString("ToolTipInclude", resourceCulture);

        internal static string ToolTipIncludeAll => ResourceManager.GetString("ToolTipIncludeAll", resourceCulture);

        internal static string ToolTipIncludeData => ResourceManager.GetString("ToolTipIncludeData", resourceCulture);

        internal static string ToolTipRemove => ResourceManager.GetString("ToolTipRemove", resourceCulture);

        internal static string ToolTipRemoveAll => ResourceManager.GetString("ToolTipRemoveAll", resourceCulture);

        internal static string ToolTipSetAsDefault => ResourceManager.GetString("ToolTipSetAsDefault", resourceCulture);

        internal static string ToolTipShowVariables => ResourceManager.GetString("ToolTipShowVariables", resourceCulture);

        internal static string ToolTipUseSource => ResourceManager.GetString("ToolTipUseSource", resourceCulture);

        internal static string ToolTipUseTarget => ResourceManager.GetString("ToolTipUseTarget", resourceCulture);

        internal static string TooltipMissingMethodRef => ResourceManager.GetString("TooltipMissingMethodRef", resourceCulture);

        internal static string TooltipMissingPropertyRef => ResourceManager.GetString("TooltipMissingPropertyRef", resourceCulture);

        internal static string TooltipMissingResolutionSteps => ResourceManager.GetString("TooltipMissingResolutionSteps", resourceCulture);

        internal static string TooltipMissingTypeRef => ResourceManager.GetString("TooltipMissingTypeRef", resourceCulture);

        internal static string TooltipMissingTypeRefofMethodRef => ResourceManager.GetString("TooltipMissingTypeRefofMethodRef", resourceCulture);

        internal static string TooltipMissingTypeRefofPropertyRef => ResourceManager.GetString("TooltipMissingTypeRefofPropertyRef", resourceCulture);

        internal static string TooltipRemoveWithDependencies => ResourceManager.GetString("TooltipRemoveWithDependencies", resourceCulture);

        internal static string TreeItemExpanding => ResourceManager.GetString("TreeItemExpanding", resourceCulture);

        internal static string UncategorisedNodeName => ResourceManager.GetString("UncategorisedNodeName", resourceCulture);

        internal static string UpgradeCouldNotSaveFile => ResourceManager.GetString("UpgradeCouldNotSaveFile", resourceCulture);

        internal static string UpgradeMessage => ResourceManager.GetString("UpgradeMessage", resourceCulture);

        internal static string UpgradeSaveTitle => ResourceManager.GetString("UpgradeSaveTitle", resourceCulture);

        internal static string UpgradeTitle => ResourceManager.GetString("UpgradeTitle", resourceCulture);

        internal static string ValidationDetails => ResourceManager.GetString("ValidationDetails", resourceCulture);

        internal static string ValidationDetailsTitle => ResourceManager.GetString("ValidationDetailsTitle", resourceCulture);

        internal static string ValidationReady => ResourceManager.GetString("ValidationReady", resourceCulture);

        internal static string VariableAdd => ResourceManager.GetString("VariableAdd", resourceCulture);

        internal static string VariableAssigningTypeMismatch => ResourceManager.GetString("VariableAssigningTypeMismatch", resourceCulture);

        internal static string VariableCastErrorMessage => ResourceManager.GetString("VariableCastErrorMessage", resourceCulture);

        internal static string VariableCastShortErrorMessage => ResourceManager.GetString("VariableCastShortErrorMessage", resourceCulture);

        internal static string VariableDelete => ResourceManager.GetString("VariableDelete", resourceCulture);

        internal static string VariableDisplay => ResourceManager.GetString("VariableDisplay", resourceCulture);

        internal static string VariableEdit => ResourceManager.GetString("VariableEdit", resourceCulture);

        internal static string VariableErrorLabel => ResourceManager.GetString("VariableErrorLabel", resourceCulture);

        internal static string VariableErrorTitle => ResourceManager.GetString("VariableErrorTitle", resourceCulture);

        internal static string VariableExists => ResourceManager.GetString("VariableExists", resourceCulture);

        internal static string VariableWarningForDelete => ResourceManager.GetString("VariableWarningForDelete", resourceCulture);

        internal static string VariablesBeforeDeploymentMessage => ResourceManager.GetString("VariablesBeforeDeploymentMessage", resourceCulture);

        internal static string VariablesDisplay => ResourceManager.GetString("VariablesDisplay", resourceCulture);

        internal static string VariablesEditVariablesDisplay => ResourceManager.GetString("VariablesEditVariablesDisplay", resourceCulture);

        internal static string VariablesNewVariableDisplay => ResourceManager.GetString("VariablesNewVariableDisplay", resourceCulture);

        internal static string VariablesUsedBy => ResourceManager.GetString("VariablesUsedBy", resourceCulture);

        internal static string WarningStatus => ResourceManager.GetString("WarningStatus", resourceCulture);

        internal static string WithSmoDataTag => ResourceManager.GetString("WithSmoDataTag", resourceCulture);

        internal static string WizardDialogText => ResourceManager.GetString("WizardDialogText", resourceCulture);

        internal static string WizardDialogTextFormat => ResourceManager.GetString("WizardDialogTextFormat", resourceCulture);

        internal static string lblSelectTarget => ResourceManager.GetString("lblSelectTarget", resourceCulture);

        internal static string sharePointAutoRemapCheckText => ResourceManager.GetString("sharePointAutoRemapCheckText", resourceCulture);
        internal static string AsyncResolvingItem => ResourceManager.GetString("AsyncResolvingItem", resourceCulture);
        internal static string NoAction => ResourceManager.GetString("NoAction", resourceCulture);
        internal static string AsyncRemoving => ResourceManager.GetString("AsyncRemoving", resourceCulture);
    }
}
