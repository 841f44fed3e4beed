/*
 * An event shape item that records which kind of identity value a reference field resolves to,
 * using the nested ResolverType enum.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class ShapeItemReferenceFieldEventItem : ShapeEventItem
    {
        public ResolverType Type { get; set; }

        #region PersistableObject

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Always written, so even the default is stored.
            content.SetProperty("Type", Type);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Without the key, the type stays User, which is the enum's first and default member.
            if (content.HasProperty("Type"))
                this.Type = (ResolverType)content.GetPropertyAsEnum("Type", typeof(ResolverType));
        }

        #endregion

        public enum ResolverType
        {
            User,
            Group,
            UserFQN,
            GroupFQN,
            UserEmail,
            GroupEmail,
            UserDisplayName,
            GroupDisplayName,
            Description,
            Label
        }
    }
}
