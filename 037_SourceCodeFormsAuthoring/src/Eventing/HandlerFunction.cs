/*
 * Extends a function expression with three Guids naming the control instance and subform it acts
 * on, and stores them as XML attributes around the function. In XML the function is nested: the
 * wrapper element carries the Guids, and a single child element named after the function holds
 * what the base expression reads and writes. Cloning copies the Guids and, when new Guids are
 * issued, repoints them at the cloned controls and definitions.
 */
using System;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Authoring.Eventing
{
    public class HandlerFunction : FunctionExpression
    {
        #region Members

        internal const string ITEM_NODE_NAME = "Function";
        internal const string PARAMETER_COLLECTION_NODE_NAME = "Parameters";

        private Guid _instanceGuid;
        private Guid _subFormGuid;
        private Guid _subFormInstanceGuid;

        #endregion

        #region Constructors

        internal HandlerFunction() { }

        internal HandlerFunction(string name) : base(name) { }

        #endregion

        #region Publics

        public Guid InstanceGuid
        {
            get
            {
                return _instanceGuid;
            }
            set
            {
                // Change notifications use the property names, while the XML attributes are named
                // InstanceID, SubFormID and SubFormInstanceID.
                OnNotifyPropertyChanged<Guid>("InstanceGuid", ref _instanceGuid, value);
            }
        }

        public Guid SubFormGuid
        {
            get
            {
                return _subFormGuid;
            }
            set
            {
                OnNotifyPropertyChanged<Guid>("SubFormGuid", ref _subFormGuid, value);
            }
        }

        public Guid SubFormInstanceGuid
        {
            get
            {
                return _subFormInstanceGuid;
            }
            set
            {
                OnNotifyPropertyChanged<Guid>("SubFormInstanceGuid", ref _subFormInstanceGuid, value);
            }
        }

        #endregion

        #region Internals

        /// <summary>
        /// Expects the reader on the wrapper element and leaves it after the wrapper's end tag.
        /// </summary>
        internal override void ReadXml(XmlReader reader)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().FullName);

            if (reader == null)
                throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            this.Guid = new Guid(reader.Value);
                            break;
                        case "InstanceID":
                            // Set through the properties, so each assignment raises a change
                            // notification.
                            InstanceGuid = new Guid(reader.Value);
                            break;
                        case "SubFormID":
                            SubFormGuid = new Guid(reader.Value);
                            break;
                        case "SubFormInstanceID":
                            SubFormInstanceGuid = new Guid(reader.Value);
                            break;
                        default:
                            // The result of the base handler is ignored, so an attribute it does
                            // not recognise is simply dropped.
                            ReadXmlAttribute(reader);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            reader.ReadStartElement();
            // Whitespace and comments are skipped so that the next node tested is either the
            // function element or the wrapper's end.
            while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
                reader.Skip();

            if (reader.NodeType == XmlNodeType.Element)
            {
                // The inner element's name becomes the function name, and the parameters are
                // cleared so that the base read replaces them rather than adding to them.
                this.Name = reader.Name;
                this.Parameters.Clear();
                base.ReadXml(reader);

            }
            else
            {
                // If no element follows, the single node found there is skipped instead.
                reader.Skip();
            }

            while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
                reader.Skip();

            reader.ReadEndElement();
        }

        /// <summary>
        /// The caller opens and closes the wrapper. Attributes go first, then an inner element
        /// named after Name, so Name must be a valid XML element name.
        /// </summary>
        internal override void WriteXml(XmlWriter writer)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().FullName);

            if (writer == null)
                throw new ArgumentNullException("writer");

            //required.
            writer.WriteAttributeString("ID", this.Guid.ToString());

            if (!this.InstanceGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("InstanceID", InstanceGuid.ToString());
            if (!this.SubFormGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("SubFormID", SubFormGuid.ToString());
            if (!this.SubFormInstanceGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("SubFormInstanceID", SubFormInstanceGuid.ToString());

            WriteXmlAttributes(writer);

            writer.WriteStartElement(this.Name);
            WriteXml(writer, false);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Same remapping as in Condition, but without a definition Guid: the subform Guid maps to
        /// a cloned definition and the instance Guids map to cloned controls. Guids with no cloned
        /// counterpart stay unchanged.
        /// </summary>
        private void UpdateGuids()
        {
            if (_subFormGuid != Guid.Empty)
            {
                var definition = GetClonedInstance<DefinitionReference>(_subFormGuid);
                if (definition != null)
                    _subFormGuid = definition.Guid;
            }
            if (_instanceGuid != Guid.Empty)
            {
                var control = GetClonedInstance<Control>(_instanceGuid);
                if (control != null)
                    _instanceGuid = control.Guid;
            }
            if (_subFormInstanceGuid != Guid.Empty)
            {
                var control = GetClonedInstance<Control>(_subFormInstanceGuid);
                if (control != null)
                    _subFormInstanceGuid = control.Guid;
            }
        }

        internal override void UpdateClonedGuids()
        {
            // The base references are remapped before this function's own Guids.
            base.UpdateClonedGuids();
            UpdateGuids();
        }

        public override T Clone<T>()
        {
            return Clone<T>(true);
        }

        /// <summary>
        /// With cloneGuids false the copy keeps this function's Guid; otherwise its stored Guids
        /// are remapped. Fields are copied directly, raising no notifications, and the result is
        /// null when HandlerFunction cannot be cast to T.
        /// </summary>
        public T Clone<T>(bool cloneGuids) where T : PersistableObject
        {
            var function = base.Clone<HandlerFunction>();

            if (!cloneGuids)
                function.SetGuid(this.Guid);
            
            function._subFormGuid = _subFormGuid;
            function._instanceGuid = _instanceGuid;
            function._subFormInstanceGuid = _subFormInstanceGuid;
            if (cloneGuids)
                function.UpdateGuids();
            return function as T;
        }

        #endregion
    }
}
