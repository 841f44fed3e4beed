/*
 * Maps a TargetModel's TargetType to a new target object from the Execution.Targets namespace, or
 * null when there is no mapping.
 */
using SourceCode.Forms.Runtime.Server.Execution.Targets;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Forms.Client.Eventing;

namespace SourceCode.Forms.Runtime.Server.Resolvers
{
    internal class TargetResolver : ITargetResolver
    {
        #region ITargetResolver Members
        public BaseTarget Resolve(TargetModel item)
        {
            switch (item.TargetType)
            {
                case MappingTargetType.FormParameter:
                    return new FormParameter();
                // Property maps to ControlProperty and Field to ViewField. The remaining targets
                // share their enum member's name.
                case MappingTargetType.Property:
                    return new ControlProperty();
                case MappingTargetType.Field:
                    return new ViewField();
                case MappingTargetType.Control:
                    return new Control();
                case MappingTargetType.ViewParameter:
                    return new ViewParameter();
                // Any other target type gives null, so callers must check before using the result.
                default:
                    return null;
            }
        }
        #endregion
    }
}
