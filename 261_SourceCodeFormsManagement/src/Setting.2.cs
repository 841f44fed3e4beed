/*
 * Represents one named setting. Its value is fetched lazily through the owning SettingCollection
 * and written back through it whenever it is assigned. The _valueLoaded flag records whether
 * _value already holds the value, and the constructors set that flag differently.
 */
namespace SourceCode.Forms.Management
{
    using System.Text;

    using SourceCode.Serialization;

    /// <summary>
    /// Defines a setting object.
    /// </summary>
    public class Setting
    {
        #region Fields

        private SettingCollection _settings;
        private string _name;
        /// <summary>
        /// Once true, the getter returns the cached _value and never asks the manager again, even
        /// if the stored value changes.
        /// </summary>
        private bool _valueLoaded;
        private string _value;

        #endregion Fields

        #region Construction

        internal Setting()
        {
        }

        /// <summary>
        /// Used by SettingCollection.Load, which then calls Load to fill in the name and value.
        /// </summary>
        internal Setting(SettingCollection settings)
        {
            _settings = settings;
        }

        internal Setting(SettingCollection settings, string name)
        {
            _settings = settings;
            _name = name;
            // Marks the still-null value as loaded. A setting created this way, by
            // SettingCollection's indexer for an unknown name, therefore never queries the
            // manager, and Value stays null until it is set.
            _valueLoaded = true;
        }

        #endregion Construction

        #region Properties (Internal)

        internal SettingCollection Settings
        {
            get
            {
                return _settings;
            }
        }

        #endregion Properties (Internal)

        #region Properties (Public)

        public string Name
        {
            get
            {
                return _name;
            }
        }

        [System.Obsolete("This property is not required when using the forms service.")]
        public bool OnDemand
        {
            get;
            set;
        }

        public string Value
        {
            get
            {
                if (!_valueLoaded)
                {
                    _value = _settings.GetSetting(_name);
                    _valueLoaded = true;
                }

                return _value;
            }
            // Updates the cache first and then persists the value. Assigning null also removes
            // this setting from the owning collection's items.
            set
            {
                _value = value;
                _settings.SetSetting(_name, _value);
            }
        }

        #endregion Properties (Public)

        #region Methods

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            _name = ax.GetString();
            _value = ax.GetString();
            _valueLoaded = true;
        }

        /// <summary>
        /// Reads _value directly rather than Value, so it never triggers a fetch; an unloaded
        /// setting prints as "name = ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(_name);
            builder.Append(" = ");
            builder.Append(_value);

            return builder.ToString();
        }

        #endregion Methods
    }
}
