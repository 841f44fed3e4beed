/*
 * Maps a SourceModel's SourceType to a new source object. The short class names come from the
 * Execution.Sources namespace, not the identically named target classes.
 */
using SourceCode.Forms.Runtime.Server.Execution.Sources;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Forms.Client.Eventing;

namespace SourceCode.Forms.Runtime.Server.Resolvers
{
    internal class SourceResolver : ISourceResolver
    {
        #region ISourceResolver Members
        public BaseSource Resolve(SourceModel item)
        {
            switch (item.SourceType)
            {
                // DataValue maps to Value and SpecialValue to SystemVariable. The other names
                // match their enum members directly.
                case MappingSourceType.DataValue:
                    return new Value();
                case MappingSourceType.ViewParameter:
                    return new ViewParameter();
                case MappingSourceType.FormParameter:
                    return new FormParameter();
                case MappingSourceType.SpecialValue:
                    return new SystemVariable();
                case MappingSourceType.EnvironmentField:
                    return new EnvironmentField();
                case MappingSourceType.ViewField:
                    return new ViewField();
                case MappingSourceType.Control:
                    return new Control();
                case MappingSourceType.WorkflowActivity:
                    return new WorkflowActivity();
                // Unmapped source types, and any added to MappingSourceType later, return null
                // until a case is added here.
                default:
                    return null;
            }
        }
        #endregion
    }
}
