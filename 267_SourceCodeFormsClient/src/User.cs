/*
 * Holds a user's identity as read from an archive. A fully qualified name is split into a security
 * label and a domain, and an optional property block supplies name, display name, description,
 * manager and email. The archive also carries optional settings and lists of groups and roles. The
 * collection getters never return null; they create empty or new collections when nothing was
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using SourceCode.Forms.Client.Caching;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary/>
	public sealed class User
	{
		string _fqn;
		string _name;
		string _description;
		string _displayName;
		string _domain;
		string _email;
		string _manager;
		string _preferences;
		string _securityLabel;
		PropertyCollection _properties;
		SettingCollection _settings;
		ReadOnlyCollection<string> _roles;
		ReadOnlyCollection<string> _groups;

		internal User()
		{
		}

		/// <summary/>
		public string Description
		{
			get { return _description; } 
		}

		/// <summary/>
		public string DisplayName
		{
			get { return _displayName; } 
		}

		/// <summary/>
		public string Domain
		{
			get { return _domain; } 
		}

		/// <summary/>
		public string Email
		{
			get { return _email; } 
		}

		/// <summary/>
		public string FQN
		{
			get { return _fqn; } 
		}

		/// <summary/>
		public string Manager
		{
			get { return _manager; } 
		}

		/// <summary/>
		public string Name
		{
			get { return _name; } 
		}

		/// <summary/>
		public string SecurityLabel
		{
			get { return _securityLabel; } 
		}

		/// <summary/>
		public PropertyCollection Properties
		{
			get
			{
				if (_properties == null)
					_properties = new PropertyCollection();

				return _properties;
			}
		}

		/// <summary/>
		public SettingCollection Settings
		{
			get
			{
				// Keyed by the user setting type with an empty GUID, matching the collection that
				// Load builds.
				if (_settings == null)
					_settings = new SettingCollection(SettingType.User, Guid.Empty);

				return _settings;
			}
		}

		/// <summary/>
		public bool ContainersIncluded { get; internal set; }

		/// <summary/>
		public ICollection<string> Groups 
		{
			get
			{
				if (_groups == null)
					_groups = new ReadOnlyCollection<string>(new string[0]);

				return _groups;
			}
		}

		/// <summary/>
		public ICollection<string> Roles
		{
			get
			{
				if (_roles == null)
					_roles = new ReadOnlyCollection<string>(new string[0]);

				return _roles;
			}
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_fqn = ax.GetString();
			_preferences = ax.GetString();

			// The fully qualified name must contain a colon, and the text before it is the
			// security label. For "SEC:DOM\\name", index is 3 and the label is "SEC". The
			// backslash is found at 7, so the domain is Substring(4, 3), which is "DOM".
			int index = _fqn.IndexOf(':');
			_securityLabel = _fqn.Substring(0, index);
			int start = _fqn.IndexOf('\\', index);

			// With no backslash after the colon, start is -1 and the domain is null.
			if (start > 0)
			{
				_domain = _fqn.Substring(index + 1, start - index - 1);
			}
			else
			{
				_domain = null;
			}

			// Each optional block is preceded by a presence flag. When properties are absent, the
			// name, display name, description, manager and email fields keep whatever values they
			// held before.
			if (ax.GetBool())
			{
				_properties = new PropertyCollection();
				_properties.Load(ax);
				_name = _properties["Name"];
				_displayName = Properties["DisplayName"];
				_description = _properties["Description"];
				_manager = _properties["Manager"];
				_email = _properties["Email"];
			}
			else
			{
				_properties = null;
			}

			// Loaded settings are also pushed into the shared cache. When the flag is false, any
			// earlier _settings is kept rather than cleared.
			if (ax.GetBool())
			{
				_settings = new SettingCollection(SettingType.User, Guid.Empty);
				_settings.Load(ax);
				SourceCode.Forms.Client.Caching.Cache.SetUserSettings(_settings);
			}

			// Groups and then roles are each stored as a count followed by that many strings, read
			// after the settings block.
			var groupEntryCount = ax.GetInt32();
			var groupEntryList = new List<string>(groupEntryCount);

			while (groupEntryCount-- > 0)
			{
				groupEntryList.Add(ax.GetString());
			}

			_groups = new ReadOnlyCollection<string>(groupEntryList);

			var roleEntryCount = ax.GetInt32();
			var roleEntryList = new List<string>(roleEntryCount);

			while (roleEntryCount-- > 0)
			{
				roleEntryList.Add(ax.GetString());
			}

			_roles = new ReadOnlyCollection<string>(roleEntryList);
		}
	}
}
