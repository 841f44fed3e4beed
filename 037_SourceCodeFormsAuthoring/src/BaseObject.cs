using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Base of every authoring object. Besides the persistence of <see cref="PersistableContainerObject"/>
    /// it keeps the extended attributes of an element: attributes in an XML namespace of their own, which
    /// no authoring class reads, are taken by <see cref="ReadXmlAttribute"/> and written back unchanged by
    /// <see cref="WriteXmlAttributes"/>.
    /// </summary>
    public abstract class BaseObject : PersistableContainerObject
    {
        private const string XmlnsNamespace = "http://www.w3.org/2000/xmlns/";

        private List<string[]> _extendedAttributes;

        private ValidationResult _validation;

        /// <summary>
        /// Gets the result the dependency analysis left on this object; created on first read.
        /// </summary>
        public ValidationResult Validation
        {
            get { return _validation ?? (_validation = new ValidationResult(this)); }
        }

        /// <summary>
        /// Gets the authoring object that contains this one, or null.
        /// </summary>
        public BaseObject Parent
        {
            get { return Container as BaseObject; }
        }

        /// <summary>
        /// Gives this object another Guid, as a clone that must keep its original's identity does.
        /// </summary>
        public virtual void SetGuid(Guid guid)
        {
            Guid = guid;
        }

        /// <summary>
        /// After a clone, points the Guids this object refers to at the clones of the objects they named.
        /// </summary>
        internal virtual void UpdateClonedGuids()
        {
        }

        /// <summary>
        /// Takes the attribute the reader is on when it is an extended attribute, one with a namespace
        /// of its own; returns false for a plain attribute or a namespace declaration.
        /// </summary>
        internal bool ReadXmlAttribute(XmlReader reader)
        {
            if (string.IsNullOrEmpty(reader.NamespaceURI) || reader.NamespaceURI == XmlnsNamespace)
                return false;

            if (_extendedAttributes == null)
                _extendedAttributes = new List<string[]>();
            _extendedAttributes.Add(new[] { reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value });
            return true;
        }

        /// <summary>
        /// Writes the extended attributes read by <see cref="ReadXmlAttribute"/>.
        /// </summary>
        internal void WriteXmlAttributes(XmlWriter writer)
        {
            if (_extendedAttributes == null)
                return;

            foreach (string[] attribute in _extendedAttributes)
                writer.WriteAttributeString(attribute[0], attribute[1], attribute[2], attribute[3]);
        }

        public override T Clone<T>()
        {
            var clone = base.Clone<T>() as BaseObject;
            if (clone != null && _extendedAttributes != null)
                clone._extendedAttributes = new List<string[]>(_extendedAttributes);
            return clone as T;
        }
    }
}
