/*
 * Pairs a collection of states with the Guid of its owner.
 */
using System;

namespace SourceCode.Forms.Runtime.Eventing
{
    internal interface IStateContainer
    {

        StateCollection States { get; }

        Guid Guid { get; }
    }
}
