using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Represents the collection of parameters. Parameter is used by the method to filter the result set based on the parameter data.
    /// </summary>
    public class SmartParameter : SmartProperty
    {
        #region Fields (2)

        private SmartParameterResolveType _resolveType;
        private bool _isRequired = true;

        #endregion Fields

        internal SmartParameter()
            : base()
        {

        }

        #region Properties (6)

        /// <summary>
        /// Gets and sets the resolve type.
        /// </summary>
        /// <value>The type of the resolve.</value>
        public SmartParameterResolveType ResolveType
        {
            get { return _resolveType; }
            set { _resolveType = value; }
        }

        /// <summary>
        /// Gets and sets whether the parameter is required or not.
        /// </summary>
        /// <value><c>true</c> if this instance is required; otherwise, <c>false</c>.</value>
        public bool IsRequired
        {
            get { return _isRequired; }
            set { _isRequired = value; }
        }

        /// <summary>
        /// Gets the parent method.
        /// </summary>
        /// <value>The parent method.</value>
        public SmartMethodBase ParentMethod
        {
            get { return Container as SmartMethodBase; }
        }

        /// <summary>
        /// Gets the list of SmartParameter objects in which the the Parameter belongs to
        /// </summary>
        /// <value>The containing list.</value>
        protected internal override System.Collections.IEnumerable ContainedList
        {
            get
            {
                if (ParentMethod != null)
                    return ParentMethod.Parameters;
                else
                    return null;
            }
        }
        #endregion Properties

        #region Methods (5)

        /// <summary>
        /// Saves the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal override void SaveInstance(ArchiveX ax)
        {
            // The field order written here (name, type, required flag, metadata) must match the
            // read order in LoadInstance. The archive is positional, so any change to one side
            // shifts every later read.
            ax.AddString(_name);
            ax.AddString(_type.ToString());
            // The flag is written as "true" or "false". Boolean.Parse in LoadInstance accepts
            // either case.
            ax.AddString(_isRequired.ToString().ToLowerInvariant());
            _metaData.SaveInstance(ax);
        }

        /// <summary>
        /// Loads the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        protected internal override void LoadInstance(ArchiveX ax)
        {
            // Reads fields in the same order SaveInstance writes them. Unlike the base property
            // format, there are no unique or system flags and no default value here.
            _name = ax.GetString();
            // The type is parsed case-insensitively, so both "String" and "string" map to the same
            // PropertyType. An unknown name throws ArgumentException.
            _type = (PropertyType)Enum.Parse(typeof(PropertyType), ax.GetString(), true);
            _isRequired = Boolean.Parse(ax.GetString());
            _metaData.LoadInstance(ax);
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("parameter");
            writer.WriteAttributeString("name", _name);
            // The XML form lowercases the type name, while the archive keeps the enum's own
            // casing.
            writer.WriteAttributeString("type", _type.ToString().ToLowerInvariant());
            writer.WriteAttributeString("isrequired", _isRequired.ToString().ToLowerInvariant());
            _metaData.WriteXml(writer);
            writer.WriteEndElement(); //</parameter>
        }

        /// <summary>
        /// Creates a deep clone of the object.
        /// </summary>
        /// <returns></returns>
        public override object DeepClone()
        {
            // The base DeepClone uses MemberwiseClone, so the runtime type stays SmartParameter
            // and this cast holds. ResolveType and IsRequired are copied again explicitly.
            SmartParameter p = (SmartParameter)base.DeepClone();
            p.ResolveType = this.ResolveType;
            p.IsRequired = this.IsRequired;
            return p;
        }

        #endregion Methods

    }
}
