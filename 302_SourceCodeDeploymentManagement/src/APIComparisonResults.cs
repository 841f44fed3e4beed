using System;
using System.Runtime.Serialization;
using SourceCode.ComponentModel;

namespace SourceCode.Deployment.Management
{
    /// <summary>
    /// The comparison results a session keeps; the session changes them through the Direct methods.
    /// </summary>
    [Serializable]
    internal class APIComparisonResults : ComparisonResults
    {
        private APIComparisonResults(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        internal APIComparisonResults(Session session) : base((IModelContainer)session)
        {
        }

        internal void ClearItemsDirect()
        {
            Clear();
        }

        internal void AddDirect(ComparisonResult item)
        {
            Add(item);
        }

        internal void RemoveDirect(ComparisonResult item)
        {
            Remove(item);
        }
    }
}
