/*
 * Supplies the configured field name as runtime data for both reading and writing, under the
 * resolver id that TextTypeDataResolver reports. That resolver ignores the name and returns the
 * whole context as text.
 */
using SourceCode.EventBus.Common;
using SourceCode.Framework.Data;


namespace SourceCode.EventBus.Mapping
{
    public class TextTypeDataProvider : RuntimeDataProviderBase
    {
        #region private member
        /// <summary>
        /// Stays null until it is set, so the runtime data is null by default.
        /// </summary>
        private string _dataFieldName;
        #endregion
        #region Public Properties
        public string DataFieldName
        {
            get { return _dataFieldName; }
            set { _dataFieldName = value; }
        }
        #endregion
        #region RuntimeDataProviderBase Overrides
        public override string ResolverId
        {
            get { return "C2B5FEDF-E9AF-44A1-8146-7A3571BC1776"; }
        }
        #endregion

        #region OnGetRuntimeData Overrides
        public override string OnGetGetRuntimeData()
        {
            return DataFieldName;
        }

        public override string OnGetSetRuntimeData()
        {
            return DataFieldName;
        }
        #endregion
    }
}
