/*
 * Represents a user reference in a field as one of two inner parts: a ValueTypePart holding a
 * literal user name, or a SmartObjectFieldPart. The IsValueType flag selects which of them answers
 * the design-time value, resolver id and runtime get/set data. Both inner parts are always
 * available, because their getters recreate them when null. UserPartType and DisplayName describe
 * the entry, and DisplayName also overrides the shown text. Saving, loading and cloning skip
 * values still at their defaults, so a freshly constructed part supplies those defaults.
 */
using System;

using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Rules;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Design
{
	public class UserFieldPart : K2FieldPart
	{
		#region Publics

		public enum UserPartTypes : byte
		{
			User,
			Role,
			Group,
			ResponsiblePosition,
			ResponsibleRole,
			// The users a process reaches through its own instance: who started it, its originator and the originator's manager, or one read at run time.
			Initiator,
			Originator,
			Manager,
			DynamicUser,
			// A fixed name dragged as typed from the user browser's role members.
			StaticValue
		}
		#endregion

		#region Privates

		/// <summary>
		/// These are the resolver ids returned by ResolverId. The value-type id is the same string
		/// that ZoneFieldPart uses.
		/// </summary>
		private const string _valueTypePartResolverId = "103F7A63-4B27-4e64-8283-630D4D352EEE";
		private const string _smartObjectFieldPartResolverId = "59F5D9BC-3B14-45ca-9C94-6FCB3C4D862F";

		private UserPartTypes _userPartType;
		private string _displayName;

		private SmartObjectFieldPart _smartObjectFieldPart;
		private ValueTypePart _valueTypePart;

		private bool _isValueType;
		#endregion

		#region Constructors

		/// <summary>
		/// Starts in smart-object mode with both inner parts created, then resets the modified
		/// state after the property setters have run.
		/// </summary>
		public UserFieldPart()
		{
			SmartObjectFieldPart = new SmartObjectFieldPart();
			ValueTypePart = new ValueTypePart();
			IsValueType = false;
			SetModified(false);
		}

		/// <summary>
		/// Giving a user name switches the part to value-type mode and stores the name in the inner
		/// ValueTypePart.
		/// </summary>
		public UserFieldPart(string username, UserPartTypes userPartType)
			: this()
		{
			UserPartType = userPartType;
			IsValueType = true;
			UserName = username;
			
			SetModified(false);
		}

		public UserFieldPart(string username, string displayname, UserPartTypes userPartType)
			: this(username, userPartType)
		{
			DisplayName = displayname;
			SetModified(false);
		}
		#endregion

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

		public string UserName
		{
			get
			{
				// The name is not kept separately: it is the ValueTypePart's Value converted to a
				// string.
				return _valueTypePart.Value.ToString();
			}
			set
			{
				_valueTypePart.Value = value;
			}
		}

		public SmartFormatProperties Properties
		{
			get
			{
				return SmartObjectFieldPart.Properties;
			}
		}

		public SmartObjectFieldPart SmartObjectFieldPart
		{
			get
			{
				// Recreated through the private setter, so callers reading this property never get
				// null.
				if (_smartObjectFieldPart == null)
					SmartObjectFieldPart = new SmartObjectFieldPart();
				return _smartObjectFieldPart;
			}
			private set
			{
				OnNotifyPropertyChanged("SmartObjectFieldPart", ref _smartObjectFieldPart, value);
			}
		}

		public ValueTypePart ValueTypePart
		{
			get
			{
				if (_valueTypePart == null)
					ValueTypePart = new ValueTypePart();
				return _valueTypePart;
			}
			private set
			{
				OnNotifyPropertyChanged("ValueTypePart", ref _valueTypePart, value);
			}
		}

		public UserPartTypes UserPartType
		{
			get
			{
				return _userPartType;
			}
			set
			{
				OnNotifyPropertyChanged("UserPartType", ref _userPartType, value);
			}
		}

		public bool IsValueType
		{
			get
			{
				return _isValueType;
			}
			set
			{
				OnNotifyPropertyChanged("IsValueType", ref _isValueType, value);
			}
		}

		#region Design Time Value

		public override string DesignTimeValue
		{
			get
			{
				if (_isValueType)
					return UserName;
				else
					return SmartObjectFieldPart.DesignTimeValue;
			}
		}
		#endregion

		#region Resolver

		protected override string ResolverId
		{
			get
			{
				if (IsValueType)
					return _valueTypePartResolverId;
				else
					return _smartObjectFieldPartResolverId;
			}
		}
		#endregion

		#region Runtime SCRIPT!

		public override string OnGetGetRuntimeData()
		{
			if (_isValueType)
				return ValueTypePart.OnGetGetRuntimeData();
			else
				return SmartObjectFieldPart.OnGetGetRuntimeData();
		}

		public override string OnGetSetRuntimeData()
		{
			if (_isValueType)
				return ValueTypePart.OnGetSetRuntimeData();
			else
				return SmartObjectFieldPart.OnGetSetRuntimeData();
		}

		#endregion
		#region Public Methods

		#region Text

		public override string Text
		{
			get
			{
				// Check if we have a [display_name] field set
				if (_isValueType)
				{
					if (!string.IsNullOrEmpty(_displayName))
						return _displayName;
					else
						return _valueTypePart.Text;
				}
				else
				{
					// Without a display name, the smart object's own text is returned unchanged.
					// With one, the selected returns are appended, the first after a dot and the
					// rest after " & ": display name "Emp" with returns A and B gives "Emp.A & B".
					// A null return still switches the separator, so returns null and B give "Emp
					// & B".
					string txt = string.Empty;
					if (!string.IsNullOrEmpty(_displayName))
						txt = _displayName;
					else
						return SmartObjectFieldPart.Text;

					if (_smartObjectFieldPart != null && _smartObjectFieldPart.HideSelectedReturnInText == false)
					{
						string dotOrAnd = ".";
						foreach (Return rt in _smartObjectFieldPart.GetSelectedReturn)
						{
							if (rt != null)
							{
								txt += dotOrAnd + rt.DisplayName.ToString();
							}
							dotOrAnd = " & ";
						}
					}
					return txt;
				}
			}
		}
		#endregion

		#region Description

		public override string Description
		{
			get
			{
				return string.Empty;
			}
		}
		#endregion

		#region Methods
		#region Save

		protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
		{
			base.OnSave(content);
			// Only non-default values are written: IsValueType when true, UserPartType when not
			// User, and DisplayName when non-empty. OnLoad leaves the constructor defaults in
			// place for anything absent.
			if (_isValueType)
				content.SetProperty("IsValueType", _isValueType);
			if (_valueTypePart != null)
				content.SetProperty("ValueTypePartData", _valueTypePart);

			if (_smartObjectFieldPart != null)
				content.SetProperty("SmartObjectPartData", _smartObjectFieldPart);

			if (_userPartType != UserPartTypes.User)
				content.SetProperty("UserPartType", _userPartType.ToString());

			if (!string.IsNullOrEmpty(_displayName))
				content.SetProperty("DisplayName", _displayName);
		}
		#endregion

		#region Load

		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("IsValueType"))
				IsValueType = content.GetPropertyAsBoolean("IsValueType");

			if (content.HasProperty("ValueTypePartData"))
				ValueTypePart = (ValueTypePart)content.GetPropertyAsPersistableObject("ValueTypePartData");

			if (content.HasProperty("SmartObjectPartData"))
				SmartObjectFieldPart = (SmartObjectFieldPart)content.GetPropertyAsPersistableObject("SmartObjectPartData");

			if (content.HasProperty("UserPartType"))
			{
				// The stored enum name is parsed case-insensitively, and an empty string leaves
				// UserPartType unchanged.
				if (!string.IsNullOrEmpty(content.GetPropertyAsString("UserPartType")))
					UserPartType = (UserPartTypes)Enum.Parse(typeof(UserPartTypes), content.GetPropertyAsString("UserPartType"), true);
			}

			if (content.HasProperty("DisplayName"))
				DisplayName = content.GetPropertyAsString("DisplayName");
		}
		#endregion
		#endregion
		#region Clone

		public override T Clone<T>()
		{
			// Copies the same non-default values as OnSave and replaces the copy's inner parts
			// with clones of this instance's inner parts.
			UserFieldPart p = base.Clone<UserFieldPart>();
			if (_isValueType)
				p.IsValueType = _isValueType;
			if (_valueTypePart != null)
				p.ValueTypePart = _valueTypePart.Clone<ValueTypePart>();

			if (_smartObjectFieldPart != null)
				p.SmartObjectFieldPart = _smartObjectFieldPart.Clone<SmartObjectFieldPart>();

			if (_userPartType != UserPartTypes.User)
				p.UserPartType = _userPartType;

			if (!string.IsNullOrEmpty(_displayName))
				p.DisplayName = _displayName;

			return p as T;
		}
		#endregion
		#endregion
	}
}
