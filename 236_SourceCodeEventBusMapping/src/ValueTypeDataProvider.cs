/*
 * Stores a literal value that serves as runtime data for both reading and writing, under the
 * resolver id that ValueTypeDataResolver reports. That resolver returns the data unchanged, so a
 * Value of "42" resolves to "42".
 */
using SourceCode.EventBus.Common;
using SourceCode.Framework.Data;

namespace SourceCode.EventBus.Mapping
{
    public class ValueTypeDataProvider : RuntimeDataProviderBase
    {
        #region private members
        private string _value;
        #endregion
        #region Public Properties
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion
        #region RuntimeDataProviderBase Overrides
        public override string ResolverId
        {
            get { return "4756240D-45B8-4ac0-B47F-C0670BFF28CC"; }
        }

        public override string OnGetGetRuntimeData()
        {
            return Value;
        }

        public override string OnGetSetRuntimeData()
        {
            return Value;
        }
        #endregion
    }
}
