namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartObjects
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;

    /// <summary>
    /// Represents a smartobject method item
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/SmartObjects/smartObjectClasses.json")]
    public interface ISmartObjectMethodItem
    {
        /// <summary>
        /// Gets or sets a methodName.
        /// </summary>
        string methodName { get; set; }

        /// <summary>
        /// Gets or sets a methodDescription.
        /// </summary>
        string methodDescription { get; set; }
    }
}
