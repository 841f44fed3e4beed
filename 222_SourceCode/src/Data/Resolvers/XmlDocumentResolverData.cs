/*
 * Describes an XPath read or write for XmlDocumentResolver by passing the path, the value type and
 * the repeating flag to RuntimeDataBuilder under XmlDocumentResolverGuid.
 */
using System;
using SourceCode.Framework.Data;

namespace SourceCode.Data.Resolvers
{
    public class XmlDocumentResolverData : IRuntimeDataProvider
    {
        private string _xPath;
        private bool _repeating;
        private Type _type;

        public XmlDocumentResolverData(string xPath, bool repeating, Type valueType)
        {
            _xPath = xPath;
            _repeating = repeating;
            _type = valueType;
        }

        public Type ValueType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public bool Repeating
        {
            get
            {
                return _repeating;
            }
            set
            {
                _repeating = value;
            }
        }

        public string XPath
        {
            get
            {
                return _xPath;
            }
            set
            {
                _xPath = value;
            }
        }

        #region IRuntimeDataProvider Members

        /// <summary>
        /// Get and set data share GetRuntimeData, so both return the same string for the same
        /// settings.
        /// </summary>
        string IRuntimeDataProvider.GetGetRuntimeData()
        {
            return GetRuntimeData();
        }

        string IRuntimeDataProvider.GetSetRuntimeData()
        {
            return GetRuntimeData();
        }
        #endregion

        #region Private methods
        private string GetRuntimeData()
        {
            // Repeating fills the constructor position that ValueResolverData fills with IsList.
            // The two trailing flags are both true here, where ValueResolverData passes false and
            // true.
            RuntimeDataValueInfo valueInfo = new RuntimeDataValueInfo(this.ValueType, this.Repeating, true, true);

            return new RuntimeDataBuilder(XmlDocumentResolver.XmlDocumentResolverGuid, this.XPath, valueInfo).ToString();
        }
        #endregion
    }
}
