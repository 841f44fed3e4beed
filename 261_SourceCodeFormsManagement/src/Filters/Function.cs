/*
 * Describes one function or operator that filter expressions can call: its identity, return type,
 * platform, display and grouping text, parameters and operator precedence. An instance is filled
 * in one of three ways: from a binary ArchiveX stream through Create and Load, from the rows of an
 * IDataReader through Read, or by setting its properties directly. Save writes the same fields to
 * an ArchiveX in exactly the order Load reads them, so the two must always change together.
 * WriteXml emits the same data as attributes and child elements of an element that the caller has
 * already opened.
 */
namespace SourceCode.Forms.Management.Filters
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    using System.Diagnostics;
    using System.Data;
    using SourceCode.Serialization;

    /// <summary>
    /// Shows the name and return type in debugger windows instead of the type name.
    /// </summary>
    [DebuggerDisplay("{Name}, ReturnType={ReturnType}")]
    public class Function
    {
        /// <summary>
        /// Identity of the function. The constructor sets a fresh value, and Load or Read may
        /// overwrite it; there is no public setter.
        /// </summary>
        private Guid _guid;
        private string _name;
        private ExpressionType _returnType;
        private bool _isVariadic;
        private string _platform;
        private string _fullName;
        private string _displayName;
        private string _icon;
        private string _description;
        private string _group;
        private string _shortName;
        /// <summary>
        /// Created lazily by Parameters. Load may set it back to null when the archive holds no
        /// parameter block.
        /// </summary>
        private FunctionParameterCollection _parameters;
        /// <summary>
        /// A positive value marks the function as an operator. Zero or a negative value means a
        /// plain function.
        /// </summary>
        private int _operatorPrecedence;

        /// <summary>
        /// Every new instance gets its own Guid. Create and Read replace it when their source
        /// carries one.
        /// </summary>
        public Function()
        {
            _guid = Guid.NewGuid();
        }

        public Guid Guid
        {
            get
            {
                return _guid;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            
            set
            {
                _name = value;
            }
        }

        public ExpressionType ReturnType
        {
            get
            {
                return _returnType;
            }
            
            set
            {
                _returnType = value;
            }
        }

        /// <summary>
        /// Never returns null. The first access creates an empty collection, and this also covers
        /// the case where Load left the field null. Touching this getter therefore changes what
        /// WriteXml emits, because it writes a Parameters element whenever the field is non-null.
        /// </summary>
        public FunctionParameterCollection Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = new FunctionParameterCollection();
                }

                return _parameters;
            }
        }

        public bool IsVariadic
        {
            get
            {
                return _isVariadic;
            }
            
            set
            {
                _isVariadic = value;
            }
        }

        public string Platform
        {
            get
            {
                return _platform;
            }
            
            set
            {
                _platform = value;
            }
        }

        public string FullName
        {
            get
            {
                return _fullName;
            }
            
            set
            {
                _fullName = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            
            set
            {
                _displayName = value;
            }
        }

        public string Icon
        {
            get
            {
                return _icon;
            }
            
            set
            {
                _icon = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            
            set
            {
                _description = value;
            }
        }

        public string Group
        {
            get
            {
                return _group;
            }
            
            set
            {
                _group = value;
            }
        }

        public string ShortName
        {
            get
            {
                return _shortName;
            }
            
            set
            {
                _shortName = value;
            }
        }

        /// <summary>
        /// Derived from OperatorPrecedence rather than stored separately. For example, a precedence
        /// of 3 gives true, and 0 gives false.
        /// </summary>
        public bool IsOperator
        {
            get
            {
                return _operatorPrecedence > 0;
            }
        }

        public int OperatorPrecedence
        {
            get
            {
                return _operatorPrecedence;
            }
            
            set
            {
                _operatorPrecedence = value;
            }
        }

        /// <summary>
        /// The Guid made by the constructor is overwritten by Load, so the result carries the
        /// archived identity.
        /// </summary>
        internal static Function Create(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            var function = new Function();
            function.Load(ax);
            return function;
        }

        /// <summary>
        /// Reads the fields in the fixed order that Save writes them: guid, name, return type,
        /// platform, full name, group, icon, short name, variadic flag, precedence, display name
        /// and description, then the parameter block. A mismatch with Save shifts every later
        /// field.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            _guid = ax.GetGuid();
            _name = ax.GetString();
            // The return type is archived as the integer value of the enum, not its name. The cast
            // accepts any integer.
            _returnType = (ExpressionType)ax.GetInt32();
            _platform = ax.GetString();
            _fullName = ax.GetString();
            _group = ax.GetString();
            _icon = ax.GetString();
            _shortName = ax.GetString();
            _isVariadic = ax.GetBool();
            _operatorPrecedence = ax.GetInt32();
            _displayName = ax.GetString();
            _description = ax.GetString();
     
            // A leading flag says whether a parameter block follows. When it is false, no further
            // data belongs to this function.
            if (ax.GetBool())
            {
                _parameters = FunctionParameterCollection.Create(ax);
            }
            else
            {
                _parameters = null;
            }
        }

        /// <summary>
        /// Writes the fields in the order Load reads them. Any field added here must be added to
        /// Load at the same position.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(_guid);
            ax.AddString(_name);
            ax.AddInt32((int)_returnType);
            ax.AddString(_platform);
            ax.AddString(_fullName);
            ax.AddString(_group);
            ax.AddString(_icon);
            ax.AddString(_shortName);
            ax.AddBool(_isVariadic);
            ax.AddInt32(_operatorPrecedence);
            ax.AddString(_displayName);
            ax.AddString(_description);
            
            // A null collection and an empty one are both written as false. After a round trip,
            // the field is therefore null, and Parameters hides the difference.
            if (_parameters != null && _parameters.Count > 0)
            {
                ax.AddBool(true);
                // The count precedes the items so that the reader knows how many parameters to
                // expect.
                ax.AddInt32(_parameters.Count);
                foreach (FunctionParameter p in _parameters)
                {
                    p.Save(ax);
                }
            }
            else
            {
                ax.AddBool(false);
            }
        }

        /// <summary>
        /// All attributes are written before the first child element, because XmlWriter rejects
        /// attributes once element content has started. The caller must open the enclosing element
        /// first and close it afterwards.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            writer.WriteAttributeString("ReturnType", _returnType.ToString());
            
            // The IsVariadic attribute is written only when it is true. Readers must treat its
            // absence as false.
            if (_isVariadic == true)
            {
                writer.WriteAttributeString("IsVariadic", _isVariadic.ToString());
            }
            
            // The operator attributes appear only for a positive precedence, which matches
            // IsOperator.
            if (_operatorPrecedence > 0)
            {
                writer.WriteAttributeString("IsOperator", true.ToString());
                writer.WriteAttributeString("OperatorPrecendence", _operatorPrecedence.ToString());
            }
            
            writer.WriteAttributeString("Platform", _platform);
            writer.WriteElementString("Name", _name);
            writer.WriteElementString("FullName", _fullName);
            writer.WriteElementString("Group", _group);            
            writer.WriteElementString("Icon", _icon);
            
            // ShortName, DisplayName and Description are written only when they are non-empty.
            // Name, FullName, Group and Icon are always written.
            if (String.IsNullOrEmpty(_shortName) == false)
            {
                writer.WriteElementString("ShortName", _shortName);
            }

            if (String.IsNullOrEmpty(_displayName) == false)
            {
                writer.WriteElementString("DisplayName", _displayName);
            }
            
            if (String.IsNullOrEmpty(_description) == false)
            {
                writer.WriteElementString("Description", _description);
            }
            
            // Unlike Save, this writes the element even for an empty collection, as long as one
            // has been created.
            if (_parameters != null)
            {
                writer.WriteStartElement("Parameters");
                _parameters.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Consumes every remaining row of the reader and makes one Function per row. The result is
        /// empty if no rows remain.
        /// </summary>
        internal static FunctionCollection Read(IDataReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);

            // All column ordinals are resolved once before the loop. If a column is missing, Read
            // fails here before any row is read.
            int idColumnIndex = reader.GetOrdinal("ID");
            int nameColumnIndex = reader.GetOrdinal("Name");
            int displayNameColumnIndex = reader.GetOrdinal("DisplayName");
            int fullNameColumnIndex = reader.GetOrdinal("FullName");
            int groupColumnIndex = reader.GetOrdinal("Group");
            int iconColumnIndex = reader.GetOrdinal("Icon");
            int shortNameColumnIndex = reader.GetOrdinal("ShortName");
            int descriptionColumnIndex = reader.GetOrdinal("Description");
            int platformColumnIndex = reader.GetOrdinal("Platform");
            int isVariadicColumnIndex = reader.GetOrdinal("IsVariadic");
            int operatorPrecedenceIndex = reader.GetOrdinal("OperatorPrecedence");
            int returnTypeIndex = reader.GetOrdinal("ReturnType");

            // The returned collection is the Functions collection of a FunctionExplorer built with
            // null.
            var explorer = new FunctionExplorer(null);
            var functions = explorer.Functions;

            while (reader.Read())
            {
                // If the ID column is null, the fresh Guid from the constructor stays.
                var function = new Function();
                
                // Each column is copied only when it is not DBNull. Otherwise the default remains:
                // null text, false for IsVariadic, and 0 for precedence, which means not an
                // operator.
                if (reader.IsDBNull(idColumnIndex) == false)
                {
                    function._guid = reader.GetGuid(idColumnIndex);
                }

                if (reader.IsDBNull(nameColumnIndex) == false)
                {
                    function.Name = reader.GetString(nameColumnIndex);
                }

                if (reader.IsDBNull(displayNameColumnIndex) == false)
                {
                    function.DisplayName = reader.GetString(displayNameColumnIndex);
                }

                if (reader.IsDBNull(fullNameColumnIndex) == false)
                {
                    function.FullName = reader.GetString(fullNameColumnIndex);
                }

                if (reader.IsDBNull(groupColumnIndex) == false)
                {
                    function.Group = reader.GetString(groupColumnIndex);
                }

                if (reader.IsDBNull(iconColumnIndex) == false)
                {
                    function.Icon = reader.GetString(iconColumnIndex);
                }

                if (reader.IsDBNull(shortNameColumnIndex) == false)
                {
                    function.ShortName = reader.GetString(shortNameColumnIndex);
                }

                if (reader.IsDBNull(descriptionColumnIndex) == false)
                {
                    function.Description = reader.GetString(descriptionColumnIndex);
                }

                if (reader.IsDBNull(platformColumnIndex) == false)
                {
                    function.Platform = reader.GetString(platformColumnIndex);
                }

                if (reader.IsDBNull(isVariadicColumnIndex) == false)
                {
                    function.IsVariadic = reader.GetBoolean(isVariadicColumnIndex);
                }

                if (reader.IsDBNull(operatorPrecedenceIndex) == false)
                {
                    function.OperatorPrecedence = reader.GetInt32(operatorPrecedenceIndex);
                }

                if (reader.IsDBNull(returnTypeIndex) == false)
                {
                    // The database stores the enum name as text, whereas the archive stores its
                    // integer. For example, "Text" becomes ExpressionType.Text. An unknown name
                    // makes Enum.Parse throw ArgumentException, which ends the whole read.
                    function.ReturnType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.GetString(returnTypeIndex));
                }
                
                functions.Add(function);
            }
            
            // If a row throws partway through, the rows already added stay in the explorer's
            // collection, but nothing is returned.
            return functions;
        }
    }
}
