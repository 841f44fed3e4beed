/*
 * Points a mapping at StringDataResolver, which shares this resolver id. That resolver ignores the
 * fixed runtime data "Context" and returns the whole context string.
 */
using SourceCode.EventBus.Common;
using SourceCode.Framework.Data;

namespace SourceCode.EventBus.Mapping
{
    public class StringDataProvider : RuntimeDataProviderBase
    {
        #region RuntimeDataProviderBase Overrides
        public override string OnGetGetRuntimeData()
        {
            return "Context";
        }

        public override string OnGetSetRuntimeData()
        {
            return "Context";
        }

        public override string ResolverId
        {
            get { return "CC6CD3E4-D6DC-4A85-9EB7-964380AE16BA"; }
        }
        #endregion
    }
}
