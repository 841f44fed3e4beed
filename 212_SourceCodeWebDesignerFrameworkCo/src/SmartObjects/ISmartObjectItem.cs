namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartObjects
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a smartobject item
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/SmartObjects/smartObjectClasses.json")]
    public interface ISmartObjectItem
    {
        /// <summary>
        /// Gets or sets a name.
        /// </summary>
        string name { get; set; }

        /// <summary>
        /// Gets or sets a description.
        /// </summary>
        string description { get; set; }

        /// <summary>
        /// Gets or sets a category id.
        /// </summary>
        int categoryId { get; set; }

        /// <summary>
        /// Gets or sets a list of SO properties configured things
        /// </summary>
        List<ISmartObjectPropertyItem> properties { get; set; }

        /// <summary>
        /// Gets or sets a list of SO methods configured things
        /// </summary>
        List<ISmartObjectMethodItem> methods { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether allow workflow use.
        /// </summary>
        bool allowWorkflowUse { get; set; }
    }
}
