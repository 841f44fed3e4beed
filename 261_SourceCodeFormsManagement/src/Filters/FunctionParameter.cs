/*
 * Describes one function parameter: an identifier, name, display name, description and expression
 * type. Parameters come from a binary archive through Create, or from database rows through Read,
 * which attaches each one to its function. The Guid can only be set by these two paths. Save
 * writes the fields in the same order Load reads them, so a change to one must be matched in the
 * other.
 */
using System;
using System.Diagnostics;
using System.Xml;

namespace SourceCode.Forms.Management.Filters
{
    [DebuggerDisplay("{Name}, Type={Type}")]
    public class FunctionParameter
    {
        private Guid _guid;
        private String _name;
        private ExpressionType _type;
        private String _displayName;
        private String _description;

        public FunctionParameter() { }

        public Guid Guid
        {
            get { return _guid; }
        }
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public ExpressionType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public String Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public String DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        internal static FunctionParameter Create(SourceCode.Serialization.ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            FunctionParameter parameter = new FunctionParameter();
            parameter.Load(ax);
            return parameter;
        }
        void Load(SourceCode.Serialization.ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            _guid = ax.GetGuid();
            _name = ax.GetString();
            _displayName = ax.GetString();
            _description = ax.GetString();
            // The expression type is stored as its underlying Int32 value, so renumbering
            // ExpressionType changes the meaning of saved archives.
            _type = (ExpressionType)ax.GetInt32();
        }
        internal void Save(SourceCode.Serialization.ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            ax.AddGuid(_guid);
            ax.AddString(_name);
            ax.AddString(_displayName);
            ax.AddString(_description);
            ax.AddInt32((Int32)_type);
        }
        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);
            // XmlWriter needs attributes written before any child element, so Type comes first;
            // the caller must already have opened the enclosing element.
            writer.WriteAttributeString("Type", Type.ToString());
            writer.WriteElementString("Name", _name);
            // An empty or null display name or description is left out rather than written as an
            // empty element.
            if (!String.IsNullOrEmpty(_displayName))
                writer.WriteElementString("DisplayName", _displayName);
            if (!String.IsNullOrEmpty(_description))
                writer.WriteElementString("Description", _description);
        }

        /// <summary>
        /// Each row is one parameter carrying its function's FunctionID. The function is looked up
        /// again only when FunctionID differs from the previous row, so rows ordered by FunctionID
        /// need one lookup per function. Null columns leave the matching field at its default.
        /// </summary>
        internal static void Read(FunctionCollection collection, System.Data.IDataReader reader)
        {
            ThrowHelper.CheckNull("collection", collection);
            ThrowHelper.CheckNull("reader", reader);

            Int32 idIndex = reader.GetOrdinal("ID");
            Int32 functionIdIndex = reader.GetOrdinal("FunctionID");
            Int32 parameterNameIndex = reader.GetOrdinal("Name");
            Int32 parameterDisplayNameIndex = reader.GetOrdinal("DisplayName");
            Int32 descriptionIndex = reader.GetOrdinal("Description");
            Int32 typeIndex = reader.GetOrdinal("Type");

            Function currentFunction = null;
            while (reader.Read())
            {
                Guid functionId = reader.GetGuid(functionIdIndex);

                if (currentFunction == null || currentFunction.Guid != functionId)
                {
                    currentFunction = collection[functionId];
                }

                FunctionParameter parameter = new FunctionParameter();

                if (!reader.IsDBNull(parameterNameIndex))
                    parameter._guid = reader.GetGuid(idIndex);
                if (!reader.IsDBNull(parameterNameIndex))
                    parameter._name = reader.GetString(parameterNameIndex);
                if (!reader.IsDBNull(parameterDisplayNameIndex))
                    parameter._displayName = reader.GetString(parameterDisplayNameIndex);
                if (!reader.IsDBNull(descriptionIndex))
                    parameter._description = reader.GetString(descriptionIndex);
                // The Type column holds the enum member name as text. Enum.Parse throws
                // ArgumentException for a name that ExpressionType does not define.
                if (!reader.IsDBNull(typeIndex))
                    parameter.Type = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.GetString(typeIndex));

                // Parameters are keyed by name, so two rows with the same name under one function
                // make Add throw.
                currentFunction.Parameters.Add(parameter);
            }
        }
    }
}
