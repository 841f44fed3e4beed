/*
 * An ordered, indexable list of IDestination items under its own interface.
 */
using System.Collections.Generic;

namespace SourceCode.Client.Workflow
{
    public interface IDestinationCollection : IList<IDestination>
    {
    }
}
