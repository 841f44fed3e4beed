/*
 * Stores one named string value inside a MetaData's service element collection, and reaches its
 * owner by casting the base Container to MetaData. It writes itself to an ArchiveX as a name and
 * value pair, and through an XmlWriter as a key element in the shape MetaData reads back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
    public class ServiceElement : BaseContainer
    {
        #region Members

        private string _name = string.Empty;
        private string _value = string.Empty;

        #endregion

        #region Constructors
        internal ServiceElement()
        {
        }
        #endregion

        #region Properties
        public string Name
        {
            get {return _name;}
            internal set { _name = value; }
        }
        public string Value
        {
            get {return _value;}
            internal set { _value = value; }
        }
        public MetaData MetaData
        {
            get { return this.Container as MetaData; }
        }
        #endregion

        #region Override Members
        /// <summary>
        /// Yields the owning MetaData's whole service element collection, or null when the
        /// container is not a MetaData.
        /// </summary>
        protected internal override System.Collections.IEnumerable ContainedList
        {
            get 
            {
                if (this.MetaData != null)
                    return this.MetaData.ServiceElements;
                else
                    return null;
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Name is written before value, and LoadInstance must read them in that order.
        /// </summary>
        internal void SaveInstance(SourceCode.Serialization.ArchiveX ax)
        {
            ax.AddString(_name);
            ax.AddString(_value);
        }
        internal void LoadInstance(SourceCode.Serialization.ArchiveX ax)
        {
            _name = ax.GetString();
            _value = ax.GetString();
        }
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("key");
            writer.WriteAttributeString("name", _name);
            // WriteString escapes the value as text.
            writer.WriteString(_value);
            writer.WriteEndElement();//key
        }
        #endregion

        #region IDisposable Members
        public override void Dispose()
        {
            _name = string.Empty;
            _value = string.Empty;
        }
        #endregion

        #region IDeepClone Members

        /// <summary>
        /// Makes a memberwise copy. Because name and value are strings, a later internal set on
        /// either object leaves the other unchanged.
        /// </summary>
        public override object DeepClone()
        {
            ServiceElement retVal = (ServiceElement)this.MemberwiseClone();
            return retVal;
        }

        #endregion
    }
}
