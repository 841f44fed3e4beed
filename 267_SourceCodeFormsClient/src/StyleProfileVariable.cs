using System;
using System.Text;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a variable in a <see cref="StyleProfile"/>.
    /// </summary>
    [DebuggerDisplay("Variable, Name={Name}, Value={Value}")]
    public sealed class StyleProfileVariable
    {
        /// <summary>
        /// Fields are filled only by Load; _type is read so the archive stays aligned even though
        /// nothing exposes it.
        /// </summary>
        private string _name;
        private string _value;
        private string _type;
        private StyleProfile _styleProfile;

        private StyleProfileVariable()
        {
        }

        internal StyleProfileVariable(StyleProfile styleProfile)
        {
            _styleProfile = styleProfile;
        }

        /// <summary>
        /// Gets the name of this variable.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the value of this variable.
        /// </summary>
        public string Value
        {
            get { return _value; }
        }

        //*************************************
        /// <summary>
        /// Gets the StyleProfile object of this variable.
        /// </summary>
        public StyleProfile StyleProfile
        {
            get { return _styleProfile; }
        }

        //*************************************
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The order name, value, type must match the archive; dropping the type read would
            // shift the next variable's fields.
            _name = ax.GetString();
            _value = ax.GetString();
            _type = ax.GetString();
        }
    }
}
