/*
 * Returns the text of the ResolverManager's context through ToString, whatever data is requested.
 * Unlike StringDataResolver, it accepts any context type.
 */
using System;
using SourceCode.EventBus.Common;
using SourceCode.Framework.Data;

namespace SourceCode.EventBus.Mapping
{
    public class TextTypeDataResolver : RuntimeDataResolverBase
    {
        #region Interface Overrides
        public override string Id
        {
            get { return "C2B5FEDF-E9AF-44A1-8146-7A3571BC1776"; }
        }

        public override Object OnGetValue(string data)
        {
            return ResolverManager.Context.ToString();
        }

        #endregion
    }
}
