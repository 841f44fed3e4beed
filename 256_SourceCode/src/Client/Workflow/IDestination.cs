/*
 * A named destination with the list of actions it allows.
 */
using System.Collections.Generic;

namespace SourceCode.Client.Workflow
{
    public interface IDestination
    {
        IList<IAction> AllowedActions { get; }

        string Name { get; set; }
    }
}
