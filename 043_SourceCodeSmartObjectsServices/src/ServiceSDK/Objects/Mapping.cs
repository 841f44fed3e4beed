using System;
#if NET35 || NET40
using System.Linq;
#endif
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    [XmlRoot("mapping")]
    public class Mapping : MarshalByRefObject, IXmlSerializable
    {
        private MappingType _mappingType;
        private string _value;

        public Mapping() : this(String.Empty)
        { }

        public Mapping(string value)
            : this(value, MappingType.Property)
        { }

        public Mapping(string value, MappingType type)
        {
            _value = value;
            _mappingType = type;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="progenitor">The object</param>
        protected Mapping(Mapping progenitor)
        {
            if (progenitor == null)
                throw new ArgumentNullException("progenitor");

            _value = progenitor._value;
            _mappingType = progenitor._mappingType;
        }

        #region Properties

        /// <summary>
        /// Gets the mapping type
        /// </summary>
        public MappingType MappingType
        {
            get { return _mappingType; }
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        public string Value
        {
            get { return _value; }
        }

        #endregion

        /// <summary>
        /// Merges
        /// </summary>
        /// <param name="source">Source</param>
        public void Merge(Mapping source)
        {
            if (source == null)
                return;

            _mappingType = source._mappingType;
            if (!string.IsNullOrEmpty(source._value))
                _value = source._value;
        }

        internal virtual Mapping DeepClone()
        {
            return new Mapping(this);
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.Mapping))
            {
                if (!reader.IsEmptyElement)
                {
                    _mappingType = (MappingType)Enum.Parse(typeof(MappingType), reader.GetAttribute(ServiceLookupResource.Type), true);

                    reader.ReadStartElement(ServiceLookupResource.Mapping);
                    if (!reader.IsStartElement())
                    {
                        _value = reader.ReadString();
                        reader.ReadEndElement();
                    }
                    else
                    {
                        this._value = reader.ReadOuterXml();
                        reader.ReadEndElement();
                    }
                }
                else
                {
                    _mappingType = (MappingType)Enum.Parse(typeof(MappingType), reader.GetAttribute(ServiceLookupResource.Type), true);
                    reader.Skip();
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
