namespace SourceCode.Forms.Utilities.Design
{
    using System;
    using System.Collections.Generic;
    using SourceCode.Forms.Authoring;

    /// <summary>
    /// Contract for the form analyzer implementation.
    /// </summary>
    internal interface IFormsAnalyzer : IDisposable
    {
        /// <summary>
        /// Performs the analyzation of the item specified.
        /// </summary>
        /// <param name="items">The base named items to verify dependencies.</param>
        /// <returns>A reference collection for these items.</returns>
        ReferenceCollection Analyze(IEnumerable<IBaseNamedObject> items);
    }
}
