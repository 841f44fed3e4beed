/*
 * Supplies runtime data for an XML property lookup. The configured field name serves as runtime
 * data for both reading and writing, and the resolver id is the one SOXMLDataResolver reports as
 * its Id, so that resolver then finds the property of that name.
 */
using SourceCode.EventBus.Common;
using SourceCode.Framework.Data;

namespace SourceCode.EventBus.Mapping
{
    public class SOXMLDataProvider : RuntimeDataProviderBase
    {
        #region Private members
        private string _dataFieldName = "";
        #endregion
        public SOXMLDataProvider()
        {
        }
        #region Public Properties
        public string DataFieldName
        {
            get { return _dataFieldName; }
            set { _dataFieldName = value; }
        }
        #endregion
        #region RuntimeDataProviderBase Overrides
        public override string OnGetGetRuntimeData()
        {
            return _dataFieldName;
        }

        public override string OnGetSetRuntimeData()
        {
            return _dataFieldName;
        }

        public override string ResolverId
        {
            get { return "4756240D-45B8-4ac0-B47F-C0670BFF28BB"; }
        }
        #endregion
    }
}
