using System;
using System.ComponentModel;
using System.Text;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a variable in a <see cref="View"/>.
    /// </summary>
    [DebuggerDisplay("Parameter, Name={Name}, DataType={DataType}, DefaultValue={DefaultValue}")]
    public sealed class ViewParameter
    {
        private Guid _guid;
        private string _name;
        private string _displayName;
        private ParameterDataType _dataType;
        private string _defaultValue;
        private View _view;

        private ViewParameter()
        {
        }

        internal ViewParameter(View view)
        {
            _view = view;
        }

        /// <summary>
        /// Gets the GUID of the variable.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Gets the name of the variable.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the display name of the variable.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// Gets the data type of the variable value.
        /// </summary>
        public ParameterDataType DataType
        {
            get { return _dataType; }
        }

        /// <summary>
        /// Gets the default value for the variable.
        /// </summary>
        public string DefaultValue
        {
            get { return _defaultValue; }
        }

        //*************************************
        /// <summary>
        /// Gets the View object of this variable.
        /// </summary>
        public View View
        {
            get { return _view; }
        }

        //*************************************
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
        
            // The data type travels as an integer and is cast without a range check, so an unknown
            // number gives an undefined enum value instead of an error.
            _guid = ax.GetGuid();
            _name = ax.GetString();
            _displayName = ax.GetString();
            _dataType = (ParameterDataType)ax.GetInt32();
            // The default value is read last, after the data type.
            _defaultValue = ax.GetString();
        }
    }
}
