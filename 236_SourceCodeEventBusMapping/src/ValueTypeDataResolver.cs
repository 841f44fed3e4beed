/*
 * Resolves a literal: the runtime data itself is the value, so "42" comes back as "42" with no
 * lookup in the context.
 */
using System;
using SourceCode.EventBus.Common;
using SourceCode.Framework.Data;

namespace SourceCode.EventBus.Mapping
{
    public class ValueTypeDataResolver : RuntimeDataResolverBase
    {
        #region Interface Overrides
        public override string Id
        {
            get { return "4756240D-45B8-4ac0-B47F-C0670BFF28CC"; }
        }

        public override Object OnGetValue(string data)
        {
            return data;
        }
        #endregion
    }
}
