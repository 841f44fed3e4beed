using System;
using System.Collections.Generic;

namespace SourceCode.Designer.ComponentModel
{
    /// <summary>
    /// A designer solution: the container of all its items, the services they look up, and the
    /// instructions that change them. Disposing it saves it.
    /// </summary>
    public interface ISolution : IModelItemContainer, IQueryContext, IServiceProvider, IDisposable
    {
        string DisplayName { get; set; }

        void ApplyInstructions(IEnumerable<IInstruction> instructions);
    }
}
