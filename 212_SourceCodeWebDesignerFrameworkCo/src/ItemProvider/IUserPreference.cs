namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;

    /// <summary>
    /// Interface based on JSON file <c>ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json</c>.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json", IgnoredGenericParameters = "ItemImplementation")]
    [GenerateSerializable]
    public interface IUserPreference
    {
        /// <summary>
        /// Gets or sets the preferenceKey.
        /// </summary>
        [TypeScriptOptional]
        string preferenceKey { get; set; }

        /// <summary>
        /// Gets or sets the preferenceValue.
        /// </summary>
        [TypeScriptOptional]
        string preferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the preferenceDataType.
        /// </summary>
        [TypeScriptOptional]
        string preferenceDataType { get; set; }
    }
}
