/*
 * Returns the ResolverManager's context as a string whatever data is asked for, so the context
 * must be a string or null for the cast. Writes are accepted and discarded.
 */
using System;
using SourceCode.EventBus.Common;
using SourceCode.Framework.Data;

namespace SourceCode.EventBus.Mapping
{
    public class StringDataResolver : RuntimeDataResolverBase
    {
        #region Interface Overrides
        public override string Id
        {
            get { return "CC6CD3E4-D6DC-4A85-9EB7-964380AE16BA"; }
        }

        public override void OnSetValue(string data, Object value)
        {
           
        }

        public override Object OnGetValue(string data)
        {
            return (string)ResolverManager.Context;
        }
        #endregion
    }
}
