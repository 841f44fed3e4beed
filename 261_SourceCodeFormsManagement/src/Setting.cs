using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Text;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Represents an arbitrary setting stored in a Form State or Form Instance.
    /// </summary>
    public class Setting
    {
        #region Fields

        private SettingCollection _settings;
        private string _name;
        private bool _valueLoaded;
        private string _value;

        #endregion

        #region Construction

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        internal Setting() { }

        /// <summary>
        /// The value counts as not loaded, so the first read of Value fetches it from the
        /// collection using the current name.
        /// </summary>
        internal Setting(SettingCollection settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// A setting created with a name is treated as already loaded with a null value, so reading
        /// Value never queries the collection.
        /// </summary>
        internal Setting(SettingCollection settings, string name)
        {
            _settings = settings;
            _name = name;
            _valueLoaded = true;
        }

        #endregion

        #region Internal Properties

        internal SettingCollection Settings
        {
            get { return _settings; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Retrieve or set for the name of the setting.
        /// </summary>
        /// <remarks>Setting Name is set when the state is loaded from the API. This property cannot be set explicitly.</remarks>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Retrieve or set a flag specifying whether the setting should be saved on demand or at once.
        /// </summary>
        /// <remarks>OnDemand setting are saved to the database only when the <see cref="FormState.Save"/> method is called.
        /// </remarks>
        /// <value>true to specify the setting should be saved on demand; otherwise false.</value>
        /// <remarks>
        /// Deprecated. No longer used.
        /// </remarks>
        [Obsolete]
        public bool OnDemand { get; set; }

        /// <summary>
        /// Retrieve or set the value of the settings.
        /// </summary>
        /// <remarks>Accessing the Value property is the same as calling the corresponding Get and Set methods on
        /// the <see cref="FormState"/> or <see cref="FormInstance"/>.
        /// </remarks>
        public string Value
        {
            get
            {
                // The value is fetched once and cached. Later changes made elsewhere in the store
                // are not seen.
                if (_valueLoaded == false)
                {
                    _value = _settings.GetSetting(_name);
                    _valueLoaded = true;
                }
                return _value;
            }
            set
            {
                // Writes through to the owning collection at once. A setting built with the
                // parameterless constructor has no collection to write to.
                _value = value;
                _settings.SetSetting(_name, _value);
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// The archive holds the name and then the value. Marking the value as loaded stops Value
        /// from querying the collection.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            _name = ax.GetString();
            _value = ax.GetString();
            _valueLoaded = true;
        }

        #endregion

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Explicit validation provided")]
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_name);
            sb.Append(" = ");
            sb.Append(_value);
            return sb.ToString();
        }
    }
}
