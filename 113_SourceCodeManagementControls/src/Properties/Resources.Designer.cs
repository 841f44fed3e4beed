namespace SourceCode.Management.Controls.Properties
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
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Management.Controls.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static global::System.Drawing.Bitmap Add => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Add", resourceCulture);

        internal static string AnalysisRequiredStatus => ResourceManager.GetString("AnalysisRequiredStatus", resourceCulture);

        internal static global::System.Drawing.Bitmap Analyze16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Analyze16", resourceCulture);

        internal static string AsyncBuildingPackage => ResourceManager.GetString("AsyncBuildingPackage", resourceCulture);

        internal static string BrokenSourcePackagingMessage => ResourceManager.GetString("BrokenSourcePackagingMessage", resourceCulture);

        internal static string BrokenSourceTitle => ResourceManager.GetString("BrokenSourceTitle", resourceCulture);

        internal static string ButtonAddItemTitle => ResourceManager.GetString("ButtonAddItemTitle", resourceCulture);

        internal static string ButtonAnalyzeAllTitle => ResourceManager.GetString("ButtonAnalyzeAllTitle", resourceCulture);

        internal static string ButtonAssignVariableTitle => ResourceManager.GetString("ButtonAssignVariableTitle", resourceCulture);

        internal static string ButtonClearAllTitle => ResourceManager.GetString("ButtonClearAllTitle", resourceCulture);

        internal static string ButtonConfigureTitle => ResourceManager.GetString("ButtonConfigureTitle", resourceCulture);

        internal static string ButtonConflictingItemsTitle => ResourceManager.GetString("ButtonConflictingItemsTitle", resourceCulture);

        internal static string ButtonDeployableItemsTitle => ResourceManager.GetString("ButtonDeployableItemsTitle", resourceCulture);

        internal static string ButtonFilterTitle => ResourceManager.GetString("ButtonFilterTitle", resourceCulture);

        internal static string ButtonGroupByTitle => ResourceManager.GetString("ButtonGroupByTitle", resourceCulture);

        internal static string ButtonNoneTitle => ResourceManager.GetString("ButtonNoneTitle", resourceCulture);

        internal static string ButtonRemoveAllTitle => ResourceManager.GetString("ButtonRemoveAllTitle", resourceCulture);

        internal static string ButtonRemoveItemTitle => ResourceManager.GetString("ButtonRemoveItemTitle", resourceCulture);

        internal static string ButtonSelectAllTitle => ResourceManager.GetString("ButtonSelectAllTitle", resourceCulture);

        internal static string ButtonStructureTitle => ResourceManager.GetString("ButtonStructureTitle", resourceCulture);

        internal static string ButtonTypeTitle => ResourceManager.GetString("ButtonTypeTitle", resourceCulture);

        internal static string ButtonVariablesTitle => ResourceManager.GetString("ButtonVariablesTitle", resourceCulture);

        internal static string CancelComparisonMessage => ResourceManager.GetString("CancelComparisonMessage", resourceCulture);

        internal static string CancelValidationMessage => ResourceManager.GetString("CancelValidationMessage", resourceCulture);

        internal static global::System.Drawing.Bitmap CannotBeResolved => (global::System.Drawing.Bitmap)ResourceManager.GetObject("CannotBeResolved", resourceCulture);

        internal static global::System.Drawing.Bitmap ChangeValue16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ChangeValue16", resourceCulture);

        internal static global::System.Drawing.Bitmap Clear15 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Clear15", resourceCulture);

        internal static global::System.Drawing.Bitmap ClearAll16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ClearAll16", resourceCulture);

        internal static global::System.Drawing.Bitmap CompositeSmartObject16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("CompositeSmartObject16", resourceCulture);

        internal static global::System.Drawing.Bitmap Configure16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Configure16", resourceCulture);

        internal static global::System.Drawing.Bitmap ConflictError15 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ConflictError15", resourceCulture);

        internal static global::System.Drawing.Bitmap ConflictSuccess15 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ConflictSuccess15", resourceCulture);

        internal static global::System.Drawing.Bitmap ConflictWarning15 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ConflictWarning15", resourceCulture);

        internal static global::System.Drawing.Bitmap Control16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Control16", resourceCulture);

        internal static global::System.Drawing.Bitmap CurrentVersion16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("CurrentVersion16", resourceCulture);

        internal static global::System.Drawing.Bitmap DisplayError => (global::System.Drawing.Bitmap)ResourceManager.GetObject("DisplayError", resourceCulture);

        internal static global::System.Drawing.Bitmap DisplayWarning => (global::System.Drawing.Bitmap)ResourceManager.GetObject("DisplayWarning", resourceCulture);

        internal static global::System.Drawing.Bitmap EnvironmentField16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("EnvironmentField16", resourceCulture);

        internal static global::System.Drawing.Bitmap Events16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Events16", resourceCulture);

        internal static global::System.Drawing.Bitmap Exclude16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Exclude16", resourceCulture);

        internal static global::System.Drawing.Bitmap ExcludeData16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ExcludeData16", resourceCulture);

        internal static global::System.Drawing.Bitmap ExcludeDeploy16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ExcludeDeploy16", resourceCulture);

        internal static string ExistingArtifactsForNewWarning => ResourceManager.GetString("ExistingArtifactsForNewWarning", resourceCulture);

        internal static global::System.Drawing.Bitmap File16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("File16", resourceCulture);

        internal static string FileNotFoundExceptionErrorMessageTitle => ResourceManager.GetString("FileNotFoundExceptionErrorMessageTitle", resourceCulture);

        internal static global::System.Drawing.Bitmap FolderClosed16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("FolderClosed16", resourceCulture);

        internal static global::System.Drawing.Bitmap FolderOpen16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("FolderOpen16", resourceCulture);

        internal static global::System.Drawing.Bitmap Font16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Font16", resourceCulture);

        internal static global::System.Drawing.Bitmap Form16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Form16", resourceCulture);

        internal static global::System.Drawing.Bitmap FormReference16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("FormReference16", resourceCulture);

        internal static global::System.Drawing.Bitmap Grey15 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Grey15", resourceCulture);

        internal static global::System.Drawing.Bitmap Groups16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Groups16", resourceCulture);

        internal static global::System.Drawing.Bitmap Image16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Image16", resourceCulture);

        internal static global::System.Drawing.Bitmap Include16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Include16", resourceCulture);

        internal static global::System.Drawing.Bitmap IncludeData16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("IncludeData16", resourceCulture);

        internal static global::System.Drawing.Bitmap Info16_2 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Info16_2", resourceCulture);

        internal static global::System.Drawing.Bitmap K2Process16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("K2Process16", resourceCulture);

        internal static global::System.Drawing.Bitmap Method16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Method16", resourceCulture);

        internal static string MissingDGMLErrorMessage => ResourceManager.GetString("MissingDGMLErrorMessage", resourceCulture);

        internal static string NewArtifactsForExistingWarning => ResourceManager.GetString("NewArtifactsForExistingWarning", resourceCulture);

        internal static global::System.Drawing.Bitmap NewVersion16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("NewVersion16", resourceCulture);

        internal static global::System.Drawing.Bitmap PDDeploy15 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("PDDeploy15", resourceCulture);

        internal static global::System.Drawing.Bitmap Package16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Package16", resourceCulture);

        internal static global::System.Drawing.Bitmap PackageItem16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("PackageItem16", resourceCulture);

        internal static global::System.Drawing.Bitmap PackageReferenceOnly16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("PackageReferenceOnly16", resourceCulture);

        internal static string PleaseConfirm => ResourceManager.GetString("PleaseConfirm", resourceCulture);

        internal static global::System.Drawing.Bitmap ProcessReference16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ProcessReference16", resourceCulture);

        internal static global::System.Drawing.Bitmap Properties => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Properties", resourceCulture);

        internal static global::System.Drawing.Bitmap RefreshGreen16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("RefreshGreen16", resourceCulture);

        internal static global::System.Drawing.Bitmap Remove16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Remove16", resourceCulture);

        internal static global::System.Drawing.Bitmap RemoveAll16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("RemoveAll16", resourceCulture);

        internal static global::System.Drawing.Bitmap RemoveWithDependencies16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("RemoveWithDependencies16", resourceCulture);

        internal static global::System.Drawing.Bitmap Roles16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Roles16", resourceCulture);

        internal static global::System.Drawing.Bitmap Rules16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Rules16", resourceCulture);

        internal static global::System.Drawing.Bitmap SPCustomField16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SPCustomField16", resourceCulture);

        internal static global::System.Drawing.Bitmap SPK2EventReceiver16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SPK2EventReceiver16", resourceCulture);

        internal static global::System.Drawing.Bitmap SPList16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SPList16", resourceCulture);

        internal static global::System.Drawing.Bitmap SPServer16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SPServer16", resourceCulture);

        internal static global::System.Drawing.Bitmap SPSite16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SPSite16", resourceCulture);

        internal static global::System.Drawing.Bitmap SPWorkflowEventSetting16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SPWorkflowEventSetting16", resourceCulture);

        internal static global::System.Drawing.Bitmap SPWorkflowSetting16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SPWorkflowSetting16", resourceCulture);

        internal static global::System.Drawing.Bitmap SellectAll16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SellectAll16", resourceCulture);

        internal static global::System.Drawing.Bitmap ServiceObject16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ServiceObject16", resourceCulture);

        internal static global::System.Drawing.Bitmap SetAsDefault16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SetAsDefault16", resourceCulture);

        internal static global::System.Drawing.Bitmap SmartBoxDataMove => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SmartBoxDataMove", resourceCulture);

        internal static global::System.Drawing.Bitmap SmartObject16px => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SmartObject16px", resourceCulture);

        internal static global::System.Drawing.Bitmap SmartObjectReference16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SmartObjectReference16", resourceCulture);

        internal static global::System.Drawing.Bitmap SmartObjectServiceInstance16px => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SmartObjectServiceInstance16px", resourceCulture);

        internal static global::System.Drawing.Bitmap SmartObjectServiceType16px => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SmartObjectServiceType16px", resourceCulture);

        internal static global::System.Drawing.Bitmap State16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("State16", resourceCulture);

        internal static global::System.Drawing.Bitmap StyleProfile16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("StyleProfile16", resourceCulture);

        internal static global::System.Drawing.Bitmap StyleProfileReference16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("StyleProfileReference16", resourceCulture);

        internal static global::System.Drawing.Bitmap Theme16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Theme16", resourceCulture);

        internal static global::System.Drawing.Bitmap Uncategorized16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Uncategorized16", resourceCulture);

        internal static global::System.Drawing.Bitmap UnknownType => (global::System.Drawing.Bitmap)ResourceManager.GetObject("UnknownType", resourceCulture);

        internal static global::System.Drawing.Bitmap User16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("User16", resourceCulture);

        internal static global::System.Drawing.Bitmap ValidationPattern16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ValidationPattern16", resourceCulture);

        internal static global::System.Drawing.Bitmap Variable16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Variable16", resourceCulture);

        internal static global::System.Drawing.Bitmap View16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("View16", resourceCulture);

        internal static global::System.Drawing.Bitmap ViewReference16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ViewReference16", resourceCulture);

        internal static global::System.Drawing.Bitmap WebWorkflow => (global::System.Drawing.Bitmap)ResourceManager.GetObject("WebWorkflow", resourceCulture);

        internal static global::System.Drawing.Bitmap WebWorkflow16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("WebWorkflow16", resourceCulture);

        internal static global::System.Drawing.Bitmap iButton_32 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("iButton_32", resourceCulture);

        internal static global::System.Drawing.Bitmap iButton_32_HoverState => (global::System.Drawing.Bitmap)ResourceManager.GetObject("iButton_32_HoverState", resourceCulture);
    }
}
