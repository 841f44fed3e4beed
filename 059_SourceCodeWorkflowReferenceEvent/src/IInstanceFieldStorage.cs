using System;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// A value of a step (parameter, property or field) that is read from a field or a stored instance
    /// before the call, or kept in a field or a stored instance after it.
    /// </summary>
    public interface IInstanceFieldStorage
    {
        string Name { get; }
        Type DeclarationType { get; }
        bool AllowStore { get; }
        bool AllowRetrieve { get; }
        K2Field StoreField { get; set; }
        string StoreInstance { get; set; }
        K2Field RetrieveField { get; set; }
        string RetrieveInstance { get; set; }
    }
}
