namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartObjects
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;

    /// <summary>
    /// Represents smartobject page
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/SmartObjects/smartObjectClasses.json", IsModelRoot = true)]
    public interface ISmartObjectPage
    {
        /// <summary>
        /// Gets or sets header.
        /// </summary>
        string header { get; set; }

        /// <summary>
        /// Gets or sets title.
        /// </summary>
        string title { get; set; }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        string name { get; set; }

        /// <summary>
        /// Gets or sets SmartObjectItem.
        /// </summary>
        ISmartObjectItem SmartObjectItem { get; set; }
    }
}
