/*
 * Holds one named setting whose value is fetched from the client on demand and sent back only
 * after a local change. The owning collection supplies the setting type and context for both
 * calls. The archive Load and Save read and write the name, then the value.
 */
#region Imports

using System;
using System.Diagnostics;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>Represents a setting and its value.</summary>
	[DebuggerDisplay("{Name} = {Value}")]
	public class Setting : IClientObjectWithGuid
	{
		#region Private Fields

		private SettingCollection _settings;
		private string _name;
		private bool _valueLoaded;
		private string _value;
		private bool _modified;

		#endregion

		#region Internal Construction

		internal Setting() { }
		internal Setting(SettingCollection settings) { _settings = settings; }
		internal Setting(SettingCollection settings, string name)
		{
			_settings = settings;
			_name = name;
			// A newly named setting counts as already loaded, so Load(client) will not fetch over
			// its value.
			_valueLoaded = true;
		}

		#endregion

		#region Internal Properties

		internal SettingCollection Settings { get { return _settings; } }

		#endregion

		#region Public Properties

		/// <summary>The name of the setting.</summary>
		public string Name { get { return _name; } }

		/// <summary>Obsolete.</summary>
		[Obsolete]
		public bool OnDemand { get; set; }

		/// <summary>The value of the setting</summary>
		public string Value
		{
			get { return _value; }
			set
			{
				// Assigning the current value does nothing, so Modified turns true only on a real
				// change, for example from null to some text.
				if (_value != value)
				{
					_value = value;
					_modified = true;
				}
			}
		}

		/// <summary>Whether the value has been modified locally.</summary>
		public bool Modified { get { return _modified; } }

		#endregion

		#region Public Methods

		/// <summary>Loads the value of the setting..</summary>
		/// <param name="client">The client instance..</param>
		public void Load(FormsClient client)
		{
			// Fetches at most once per instance and uses the owning collection, so the setting
			// must have been created with one.
			if (!_valueLoaded)
			{
				_value = client.GetUserSetting(_settings.SettingType, _settings.Context, _name);
				_valueLoaded = true;
			}
		}

		/// <summary>Saves the value of the setting..</summary>
		/// <param name="client">The client instance..</param>
		public void Save(FormsClient client)
		{
			if (_modified)
				client.SetUserSetting(_settings.SettingType, _settings.Context, _name, _value);
		}

		#endregion

		#region Internal Methods

		internal void Load(Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_name = ax.GetString();
			// Reads in the same order that Save writes, name then value. This leaves the modified
			// flag unchanged.
			_value = ax.GetString();
			_valueLoaded = true;
		}

		internal void Save(Serialization.ArchiveX ax)
		{
			ax.AddString(_name);
			ax.AddString(_value);
		}

		#endregion

		#region IClientObjectWithGuid Members

		Guid IClientObjectWithGuid.Guid { get { throw new NotSupportedException(); } }

		#endregion
	}
}
