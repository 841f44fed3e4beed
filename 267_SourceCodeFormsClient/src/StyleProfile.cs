using System;
using System.Diagnostics;
using System.Text;
using System.ComponentModel;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a StyleProfile on the management server.
    /// </summary>
    [DebuggerDisplay("Name={Name}, Guid={Guid}")]
    public sealed class StyleProfile : IClientObject, IClientObjectWithGuid, IClientObjectWithName
    {
        internal StyleProfile(string platform)
        { 
            Platform = platform;
        }

        private StyleProfileVariableCollection _variables;
        private CustomFileCollection _files;

        /// <summary>
        /// Gets the platform for which this StyleProfile is used to render views.
        /// </summary>
        public string Platform { get; internal set; }

        /// <summary>
        /// Gets the unique identifier for this item.
        /// </summary>
        public Guid Guid { get; internal set; }

        /// <summary>
        /// Gets the name for this item.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the display name for this item.
        /// </summary>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets the description for this item.
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Gets a string containing the user name with with the item was created.
        /// </summary>
        public string CreatedBy { get; internal set; }

        private System.DateTime _createdDate;

        /// <summary>
        /// Gets the date when the item was created.
        /// </summary>
        public DateTime CreatedDate
        {
            get
            {
                return _createdDate;
            }
            internal set
            {
                _createdDate = value;
            }
        }

        /// <summary>
        /// Gets a string containing the name of the user that created this version of an item.
        /// </summary>
        public string ModifiedBy { get; internal set; }

        private DateTime _modifiedDate;
        /// <summary>
        /// Date and time when this item was last modified.
        /// </summary>
        public DateTime ModifiedDate
        {
            get
            {
                return _modifiedDate;
            }
            internal set
            {
                _modifiedDate = value;
            }
        }

        private bool _isCheckedOut;
        /// <summary>
        /// Gets whether this item is checked out to a user.
        /// </summary>
        public bool IsCheckedOut
        {
            get { return _isCheckedOut; }
            internal set { _isCheckedOut = value; }
        }

        internal StyleProfileFlags Flags { get; set; }

        private string _checkedOutBy;
        /// <summary>
        /// Gets a string containing the user name of the user that is currently checked out to item.
        /// </summary>
        public string CheckedOutBy
        {
            get { return _checkedOutBy; }
            internal set { _checkedOutBy = value; }
        }

        private int _version;
        /// <summary>
        /// Gets the version number of the current item version.
        /// </summary>
        public int Version
        {
            get { return _version; }
            internal set { _version = value; }
        }

        //*************************************
        public Guid? PreviewFormID { get; internal set; }

        //*************************************
        /// <summary>
        /// Collection containing the variables in this StyleProfile.
        /// </summary>
        public StyleProfileVariableCollection Variables
        {
            get
            {
                // Created lazily, so a profile loaded without variables still returns an empty
                // collection rather than null.
                if (_variables == null)
                    _variables = new StyleProfileVariableCollection(this);

                return _variables;
            }
        }

        //*************************************Files
        /// <summary>
        /// Collection containing the custom files in this StyleProfile.
        /// </summary>
        public CustomFileCollection Files
        {
            get
            {
                // Same lazy creation as Variables: reading this never returns null.
                if (_files == null)
                    _files = new CustomFileCollection(this);

                return _files;
            }
        }

        /// <summary>
        /// Gets whether the StyleProfile is one of the system profiles.
        /// </summary>
        public bool IsSystem
        {
            // Each flag check masks one bit, so several flags can be set at the same time.
            get { return (Flags & StyleProfileFlags.IsSystem) == StyleProfileFlags.IsSystem; }
        }

        /// <summary>
        /// Gets whether the StyleProfile is only available for internal use.
        /// </summary>
        public bool IsInternal
        {
            get { return (Flags & StyleProfileFlags.IsInternal) == StyleProfileFlags.IsInternal; }
        }

        //*************************************
        /// <summary>
        /// Gets a CreationMethod enumeration value indicating how to item was created.
        /// </summary>
        public CreationMethod CreationMethod
        {
            get
            {
                // Always reports the same creation method for every profile, whatever was loaded.
                return Client.Global.GetCreationMethod(false, false);
            }
        }

        //*************************************
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");
        
            // The field order here must match the server's write order exactly, because every read
            // advances the shared archive.
            Guid = ax.GetGuid();
            Name = ax.GetString();
            DisplayName = ax.GetString();
            Description = ax.GetString();
            CreatedBy = ax.GetString();
            // Dates arrive in a form converted here to local time, so the values shown depend on
            // the machine's time zone.
            CreatedDate = ax.GetDateTime().ToLocalTime();
            ModifiedBy = ax.GetString();
            ModifiedDate = ax.GetDateTime().ToLocalTime();
            Version = ax.GetInt32();
            IsCheckedOut = ax.GetBool();
            // The checked-out user is present in the archive only when the flag is set; reading it
            // unconditionally would misalign everything after it.
            if (IsCheckedOut)
                CheckedOutBy = ax.GetString();
            else
                CheckedOutBy = default(String);
            Flags = (StyleProfileFlags)ax.GetInt32();

            // A presence flag comes before each nested collection; when it is false the field is
            // reset to null, and the lazy getter later supplies an empty collection.
            if (ax.GetBool())
            {
                _variables = new StyleProfileVariableCollection(this);
                _variables.Load(ax);
            }
            else
            {
                _variables = null;
            }

            if (ax.GetBool()){
                _files = new CustomFileCollection(this);
                _files.Load(ax);
            }
            else {
                _files = null;
            }
            
            // A missing or malformed preview id leaves PreviewFormID null instead of failing the
            // whole profile load.
            try
            {
                PreviewFormID = null;
                string PreviewFormIDString = ax.GetString();
                if ((PreviewFormIDString != null))
                {
                    // Throws FormatException on text that is not a GUID, which the catch below
                    // turns into null.
                    PreviewFormID = new Guid(PreviewFormIDString);
                }
            }
            catch
            {
                PreviewFormID = null;
            }
        }
    }
}
