using System;
using System.Text;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a custom style file of a <see cref="StyleProfile"/>.
    /// </summary>
    [DebuggerDisplay("Variable, Name={Name}, Value={Value}")]
    public sealed class CustomFile
    {
        /// <summary>
        /// All fields are set only by Load; before that they hold their defaults.
        /// </summary>
        private string _url;
        private bool _isDisabled;
        private CustomFileType _type;
        private StyleProfile _styleProfile;

        private CustomFile()
        {
        }

        internal CustomFile(StyleProfile styleProfile)
        {
            _styleProfile = styleProfile;
        }

        /// <summary>
        /// Gets the URL of this file.
        /// </summary>
        public string Url
        {
            get { return _url; }
        }

        /// <summary>
        /// Gets whether the custom file is disabled.
        /// </summary>
        public bool IsDisabled
        {
            get { return _isDisabled; }
        }

        /// <summary>
        /// Gets the type of the custom file.
        /// </summary>
        public CustomFileType Type
        {
            get { return _type; }
        }

        //*************************************
        /// <summary>
        /// Gets the StyleProfile object of this file.
        /// </summary>
        public StyleProfile StyleProfile
        {
            get { return _styleProfile; }
        }
                
        //*************************************
        internal void Load(ArchiveX  ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            _url = ax.GetString();
            // The type name must match a CustomFileType member exactly, or Enum.Parse throws and
            // the load stops partway through the archive.
            _type = (CustomFileType)Enum.Parse(typeof(CustomFileType), ax.GetString ());
            // The disabled flag is the last value read for each file.
            if ( ax.GetBool () )
                _isDisabled = true;
            else 
                _isDisabled = false; 
        }
    }
}
