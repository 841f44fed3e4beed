namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    using System;
    using System.Xml;
    using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
    using System.Xml.Serialization;
    using System.Xml.Schema;


    /// <summary>
    /// This class contains validation rules for a method.
    /// </summary>
    [XmlRoot("validation")]
    public sealed class Validation : IXmlSerializable
    {
        /// <summary>
        /// Required properties.
        /// </summary>
        private RequiredProperties _requiredProperties;

        /// <summary>
        /// Parent who owns this object.
        /// </summary>
        private Method _parent;

        /// <summary>
        /// Initializes a new instance of the Validation class.
        /// </summary>
        public Validation() : this(new RequiredProperties())
        {
        }

        /// <summary>
        /// Initializes a new instance of the Validation class.
        /// </summary>
        /// <param name="requiredProps">List of required properties.</param>
        public Validation(RequiredProperties requiredProps)
        {
            // A null argument is replaced with an empty list, so this constructor never leaves the
            // required properties null.
            this.RequiredProperties = requiredProps ?? new RequiredProperties();
        }
        /// <summary>
        /// Copy constructor used by DeepClone: the required properties are deep-cloned and owned by
        /// the new Validation, and the parent is the one passed in.
        /// </summary>
        internal Validation(Validation progenitor, Method parent)
        {
            if (progenitor == null)
            {
                throw new ArgumentNullException("progenitor");
            }

            _parent = parent;

            if (progenitor._requiredProperties != null)
            {
                // Cloning with this as owner keeps the copy from pointing back at the progenitor.
                _requiredProperties = progenitor._requiredProperties.DeepClone(this);
            }
        }


        /// <summary>
        /// Merge this Validation object with the given Source.
        /// </summary>
        /// <param name="source">The source validation object to merge.</param>
        public void Merge(Validation source)
        {
            if (source == null)
            {
                return;
            }

            // Only the source's required properties are merged; the parent is left alone.
            if (source._requiredProperties != null)
            {
                if (this._requiredProperties == null)
                {
                    // Created on demand so a merge into a Validation with null properties is kept.
                    this._requiredProperties = new RequiredProperties();
                }
                this._requiredProperties.Merge(source._requiredProperties);
            }
        }

        internal Validation DeepClone(Method parent)
        {
            return new Validation(this, parent);
        }

        /// <summary>
        /// Gets or sets the Parent who owns this object.
        /// </summary>
        public Method Parent
        {
            get
            {
                return this._parent;
            }
            set
            {
                this._parent = value;
            }
        }

        /// <summary>
        /// Gets or sets the required properties.
        /// </summary>
        public RequiredProperties RequiredProperties
        {
            get
            {
                // Sets a missing back-reference on read, for instance after the list was assigned
                // directly or deserialized.
                if (this._requiredProperties != null &&
                    this._requiredProperties.Parent == null)
                {
                    this._requiredProperties.Parent = this;
                }

                return this._requiredProperties;
            }
            set
            {
                if (value != null)
                {
                    // Assigning a list takes it over by pointing its Parent at this Validation.
                    value.Parent = this;
                }
                this._requiredProperties = value;
            }
        }

        #region IXmlSerializable interface methods

        /// <summary>
        /// Gets an <see cref="System.Xml.Schema.XmlSchema"/> object that describes the XML representation of the object that is produced by the <see cref="IXmlSerializable.WriteXml"/> method and consumed by the <see cref="IXmlSerializable.ReadXml"/> method.
        /// </summary>
        /// <returns>The <see cref="System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="IXmlSerializable.WriteXml"/> method and consumed by the <see cref="IXmlSerializable.ReadXml"/> method.</returns>
        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="System.Xml.XmlReader"/> stream from which the object is deserialized.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.Validation))
            {
                // An empty <validation/> element is skipped, and the current required properties
                // are left as they were.
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement(ServiceLookupResource.Validation);

                    if (reader.IsStartElement(ServiceLookupResource.RequiredProperties))
                    {
                        System.Xml.Serialization.XmlSerializer xmlSerializer = SerializerCache.Instance.GetSerializer<RequiredProperties>();
                        this.RequiredProperties = (RequiredProperties)xmlSerializer.Deserialize(reader);
                    }
                    else
                    {
                        // A non-empty element without a required properties child clears them to
                        // null.
                        this.RequiredProperties = null;
                    }

                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="System.Xml.XmlWriter"/> stream to which the object is serialized.</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Only the required properties are written; the validation root element itself is
            // written by the caller's serializer.
            if (this.RequiredProperties != null)
            {
                SerializerCache.Instance.GetSerializer<RequiredProperties>().Serialize(writer, this.RequiredProperties);
            }
        }

        #endregion 
    }
}
