using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using SourceCode.Data.Design;
using SourceCode.Data.Properties;
using System.Security.Permissions;

namespace SourceCode.Data.SmartObjectsClient
{
	/// <summary>
	/// Provides a simple way to create and manage the contents of connection strings used by
	/// the <see cref="SOConnection"/> class.
	/// </summary>
	[DefaultProperty("Server")]
	[TypeConverter(typeof(SOConnectionStringBuilder.SOConnectionStringConverter))]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public sealed class SOConnectionStringBuilder : DbConnectionStringBuilder
	{
		#region Constructors
		static SOConnectionStringBuilder()
		{
			// The order must match the Keywords enum, because code indexes this array with
			// (int)Keywords and casts loop counters back to Keywords. For example, Keywords.Port
			// is 2 and _validKeywords[2] is Port. These spellings are also the keys stored in the
			// base.
			_validKeywords = new string[8]
				{
					"AutoAlias",
					"DirectExecution",
					"Port",
					"Server",
					"SmartObjects",
					"SecurityLabelName",
					"UserID",
					"Password"
				};
			// Lookups ignore case, so PORT and port both map to Keywords.Port. The spaced form
			// User ID is not in this table; GetIndex rewrites it first.
			Dictionary<string, Keywords> hash = new Dictionary<string, Keywords>(8, StringComparer.CurrentCultureIgnoreCase);
			hash.Add("autoalias", Keywords.AutoAlias);
			hash.Add("directexecution", Keywords.DirectExecution);
			hash.Add("securitylabelname", Keywords.SecurityLabelName);
			hash.Add("userid", Keywords.UserID);
			hash.Add("password", Keywords.Password);
			hash.Add("server", Keywords.Server);
			hash.Add("port", Keywords.Port);
			hash.Add("smartobjects", Keywords.SmartObjects);
			_keywords = hash;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SOConnectionStringBuilder"/> class.
		/// </summary>
		public SOConnectionStringBuilder()
			: this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SOConnectionStringBuilder"/> class.
		/// </summary>
		/// <param name="connectionString">
		/// The basis for the object's internal connection string that is
		/// associated with this builder.
		/// </param>
		public SOConnectionStringBuilder(string connectionString)
			: base(false)
		{
			// base(false) selects standard connection-string syntax, not ODBC rules. Null or empty
			// input leaves the initial values: DirectExecution true, AutoAlias false, Port 0, and
			// strings null.
			if (!string.IsNullOrEmpty(connectionString))
			{
				// The base ConnectionString setter clears the builder and assigns each parsed pair
				// through this class's indexer, so known keywords land in the typed fields.
				this.ConnectionString = connectionString;
			}
		}
		#endregion

		#region Operator
		/// <summary>
		/// This member overrides <see cref="DbConnectionStringBuilder.Count"/>.
		/// </summary>
		[Browsable(false)]
		public override int Count
		{
			get
			{
				// This is the count of the eight fixed keywords, whether or not they have been
				// set.
				return _validKeywords.Length;
			}
		}


		/// <summary>
		/// This member overrides <see cref="DbConnectionStringBuilder.IsFixedSize"/>.
		/// </summary>
		[Browsable(false)]
		public override bool IsFixedSize
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Gets an <see cref="System.Collections.ICollection"/> containing the keys of the
		/// <see cref="DbConnectionStringBuilder"/>.
		/// </summary>
		[Browsable(false)]
		public override ICollection Keys
		{
			get
			{
				if (null == _customKeywords)
				{
					return new System.Collections.ObjectModel.ReadOnlyCollection<string>(_validKeywords);
				}
				// Fixed keywords come first, in _validKeywords order, followed by the custom keys.
				string[] items = new string[_validKeywords.Length + _customKeywords.Count];
				_validKeywords.CopyTo(items, 0);
				_customKeywords.Keys.CopyTo(items, _validKeywords.Length);
				return new System.Collections.ObjectModel.ReadOnlyCollection<string>(items);
			}
		}


		/// <summary>
		/// Gets an <see cref="ICollection"/> containing the values of the <see cref="DbConnectionStringBuilder"/>.
		/// </summary>
		[Browsable(false)]
		public override ICollection Values
		{
			get
			{
				object[] values = new object[_validKeywords.Length];
				for (int i = 0; i < values.Length; i++)
				{
					// Position i holds keyword i, which matches the order of Keys for the fixed
					// keywords.
					values[i] = GetAt((Keywords)i);
				}
				return new System.Collections.ObjectModel.ReadOnlyCollection<object>(values);
			}
		}


		/// <summary>
		/// This member overrides <see cref="DbConnectionStringBuilder.this[string]"/>.
		/// </summary>
		public override object this[string keyword]
		{
			get
			{
				Keywords index = GetIndex(keyword);
				return GetAt(index);
			}
			set
			{
				if (string.IsNullOrEmpty(keyword))
				{
					throw new ArgumentNullException("keyword");
				}
				// Assigning null removes the keyword instead of storing it.
				if (null != value)
				{
					switch (GetIndex(keyword))
					{
						// Fixed keywords go through the typed properties, which convert the value
						// and update both the field and the base string.
						case Keywords.AutoAlias:
							AutoAlias = ConvertToBoolean(value);
							return;
						case Keywords.DirectExecution:
							DirectExecution = ConvertToBoolean(value);
							return;
						case Keywords.SecurityLabelName:
							SecurityLabelName = ConvertToString(value);
							return;
						case Keywords.UserID:
							UserID = ConvertToString(value);
							return;
						case Keywords.Password:
							Password = ConvertToString(value);
							return;
						case Keywords.Port:
							Port = ConvertToInt32(value);
							return;
						case Keywords.Server:
							Server = ConvertToString(value);
							return;
						case Keywords.SmartObjects:
							SmartObjects = ConvertToString(value);
							return;
						default:
							// For custom keywords, _customKeywords maps each name to its slot in
							// _customValues. GetIndex reports a custom keyword as Keywords.Custom
							// plus its slot, so the first custom key is 8 and the second is 9.
							if (null == _customKeywords)
							{
								_customKeywords = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
							}
							if (null == _customValues)
							{
								_customValues = new List<object>();
							}
							if (_customKeywords.ContainsKey(keyword))
							{
								_customValues[_customKeywords[keyword]] = ConvertToString(value);
							}
							else
							{
								_customValues.Add(value);
								_customKeywords.Add(keyword, _customValues.Count - 1);
							}
							// Storing the pair in the base makes it part of ConnectionString;
							// SetValue trims it.
							SetValue(keyword, ConvertToString(value));
							break;
					}
				}
				else
				{
					Remove(keyword);
				}
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets a value indicating whether SOClient should automatically create an alias
		/// for Unique Identifiers returned by the SmartObject Server in result sets.
		/// </summary>
		/// <value>The value of <see cref="AutoAlias"/>.</value>
		[ResCategory("ADP_LBL_Behaviour")]
		[ResDisplayName("ADP_LBL_AutoAlias")]
		[ResDescription("ADP_LBL_AutoAliasDescription")]
		[RefreshPropertiesAttribute(RefreshProperties.None)]
		[DefaultValue(false)]
		public bool AutoAlias
		{
			get { return _autoAlias; }
			set
			{
				_autoAlias = value;
				SetValue("AutoAlias", value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the <see cref="SOCommand"/> should execute
		/// automatically without SQL processing.
		/// </summary>
		[ResCategory("ADP_LBL_Behaviour")]
		[ResDisplayName("ADP_LBL_DirectExecution")]
		[ResDescription("ADP_LBL_DirectExecutionDescription")]
		[RefreshPropertiesAttribute(RefreshProperties.None)]
		[DefaultValue(true)]
		public bool DirectExecution
		{
			get { return _directExecution; }
			set
			{
				_directExecution = value;
				SetValue("DirectExecution", value);
			}
		}

		/// <summary>
		/// Gets or sets the name of the security label to be used when executing SmartObjects with
		/// security label security.
		/// </summary>
		/// <value>The name of the security label.</value>
		[ResCategory("ADP_LBL_Security")]
		[ResDisplayName("ADP_LBL_SecurityLabelName")]
		[ResDescription("ADP_LBL_DescriptionSecurityLabelName")]
		[RefreshPropertiesAttribute(RefreshProperties.None)]
		public string SecurityLabelName
		{
			get { return _securityLabel; }
			set
			{
				_securityLabel = value;
				SetValue("SecurityLabelName", value);
			}
		}

		/// <summary>
		/// Gets or sets the user name to be used when connecting to a SmartObject Server. When
		/// using Windows Authentication, do not set this property or use the Integrated Secuirty
		/// connection string keyword.
		/// </summary>
		/// <value>The user ID.</value>
		[ResCategory("ADP_LBL_Security")]
		[ResDisplayName("ADP_LBL_UserID")]
		[ResDescription("ADP_LBL_DescriptionUserID")]
		[RefreshPropertiesAttribute(RefreshProperties.None)]
		public string UserID
		{
			get { return _userID; }
			set
			{
				_userID = value;
				SetValue("UserID", value);
			}
		}

		/// <summary>
		/// Gets or sets the password for the UserID.
		/// </summary>
		/// <value>The password.</value>
		[ResCategory("ADP_LBL_Security")]
		[ResDisplayName("ADP_LBL_Password")]
		[ResDescription("ADP_LBL_DescriptionPassword")]
		[RefreshPropertiesAttribute(RefreshProperties.None)]
		[PasswordPropertyText(true)]
		public string Password
		{
			get { return _password; }
			set
			{
				// Null and empty both become an empty string.
				if (string.IsNullOrEmpty(value))
				{
					_password = string.Empty;
				}
				else
				{
					_password = value;
				}
				SetValue("Password", _password);
			}
		}

		/// <summary>
		/// Gets or sets the name of the SmartObject Server that can be used universally by all Smart Objects
		/// </summary>
		/// <value>The name of host.</value>
		/// <remarks>If this value is set, the Server value from each Smart Object will be ignored</remarks>
		[ResCategory("ADP_LBL_Connection")]
		[ResDisplayName("ADP_LBL_Server")]
		[ResDescription("ADP_LBL_DescriptionServer")]
		[RefreshPropertiesAttribute(RefreshProperties.All)]
		public string Server
		{
			get { return _server; }
			set
			{
				_server = value;
				SetValue("Server", value);
			}
		}

		/// <summary>
		/// Gets or sets the port number to connect to on the SmartObject Server.
		/// </summary>
		/// <value>The port.</value>
		[ResCategory("ADP_LBL_Connection")]
		[ResDisplayName("ADP_LBL_Port")]
		[ResDescription("ADP_LBL_DescriptionPort")]
		[RefreshPropertiesAttribute(RefreshProperties.All)]
		[DefaultValue(0)]
		public int Port
		{
			get { return _port; }
			set
			{
				_port = value;
				SetValue("Port", value);
			}
		}

		/// <summary>
		/// Gets or sets the SmartObject name(s) that can be used universally by all commands unless explicitly provided
		/// </summary>
		/// <value>The name of host.</value>
		/// <remarks>If this value is set, the SmartObject value in each SOCommand will be ignored</remarks>
		[ResCategory("ADP_LBL_Connection")]
		[ResDisplayName("ADP_LBL_SmartObjects")]
		[ResDescription("ADP_LBL_DescriptionSmartObjects")]
		[RefreshPropertiesAttribute(RefreshProperties.None)]
		[System.ComponentModel.Editor(typeof(SmartObjectsSelector), typeof(System.Drawing.Design.UITypeEditor))]
		public string SmartObjects
		{
			get { return _smartObjects; }
			set
			{
				_smartObjects = value;
				SetValue("SmartObjects", value);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// This member overrides <see cref="DbConnectionStringBuilder.Clear"/>.
		/// </summary>
		public override void Clear()
		{
			// The base pairs are cleared first. Reset then restores the field defaults without
			// writing back to the base, so afterwards ConnectionString is empty while
			// DirectExecution still reads true.
			base.Clear();
			for (int i = 0; i < _validKeywords.Length; i++)
			{
				Reset((Keywords)i);
			}
			if (null != _customKeywords)
			{
				_customKeywords.Clear();
				_customValues.Clear();
			}
		}


		/// <summary>
		/// This member overrides <see cref="DbConnectionStringBuilder.ContainsKey"/>.
		/// </summary>
		public override bool ContainsKey(string keyword)
		{
			if (string.IsNullOrEmpty(keyword))
			{
				throw new ArgumentNullException("keyword");
			}
			// A fixed keyword counts as present even if it was never set.
			if (null != _customKeywords && _customKeywords.ContainsKey(keyword))
			{
				return true;
			}
			return _keywords.ContainsKey(keyword);
		}


		/// <summary>
		/// This member overrides <see cref="DbConnectionStringBuilder.Remove"/>.
		/// </summary>
		public override bool Remove(string keyword)
		{
			if (string.IsNullOrEmpty(keyword))
			{
				throw new ArgumentNullException("keyword");
			}
			Keywords index;
			if (_keywords.TryGetValue(keyword, out index))
			{
				// The base stores fixed keywords under the spelling in _validKeywords, so port is
				// removed as Port. The field is reset only when the base held the key.
				if (base.Remove(_validKeywords[(int)index]))
				{
					Reset(index);
					return true;
				}
			}
			else if (null != _customKeywords)
			{
				if (_customKeywords.ContainsKey(keyword))
				{
					// The slot is emptied but kept, so the slots recorded for the other custom
					// keys stay valid.
					Reset(Keywords.Custom + _customKeywords[keyword]);
					base.Remove(keyword);
					return _customKeywords.Remove(keyword);
				}
			}
			return false;
		}


		/// <summary>
		/// This member overrides <see cref="DbConnectionStringBuilder.EquivalentTo"/>.
		/// </summary>
		public override bool EquivalentTo(DbConnectionStringBuilder connectionStringBuilder)
		{
			if (null == connectionStringBuilder)
			{
				throw new ArgumentNullException("connectionStringBuilder");
			}
			if ((GetType() != connectionStringBuilder.GetType()) || (Keys.Count != connectionStringBuilder.Keys.Count))
			{
				return false;
			}

			foreach (string key in Keys)
			{
				// This compares through the indexers, so fixed keywords compare typed values such
				// as true or 5000, not their text.
				if (!object.Equals(connectionStringBuilder[key], this[key]))
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// This member overrides <see cref="DbConnectionStringBuilder.ShouldSerialize"/>.
		/// </summary>
		public override bool ShouldSerialize(string keyword)
		{
			if (string.IsNullOrEmpty(keyword))
			{
				throw new ArgumentNullException("keyword");
			}
			Keywords index;
			if (_keywords.TryGetValue(keyword, out index))
			{
				// As in Remove, the base is queried under the canonical spelling.
				return base.ShouldSerialize(_validKeywords[(int)index]);
			}
			// A custom keyword is serialized only if it is known here and also held by the base.
			return ((null != _customKeywords) && _customKeywords.ContainsKey(keyword) && base.ShouldSerialize(keyword));
		}


		/// <summary>
		/// This member overrides <see cref="DbConnectionStringBuilder.TryGetValue"/>.
		/// </summary>
		public override bool TryGetValue(string keyword, out object value)
		{
			if (string.IsNullOrEmpty(keyword))
			{
				throw new ArgumentNullException("keyword");
			}
			Keywords index;
			if (_keywords.TryGetValue(keyword, out index))
			{
				// Fixed keywords always succeed and return the current field even if it was never
				// set, such as true for DirectExecution.
				value = GetAt(index);
				return true;
			}
			if (null != _customKeywords)
			{
				if (_customKeywords.ContainsKey(keyword))
				{
					value = _customValues[_customKeywords[keyword]];
					return true;
				}
			}
			value = null;
			return false;
		}
		#endregion

		#region Private
		/// <summary>
		/// This method returns the PropertyDescriptor collection filtering based on Attribute array passed in.
		/// </summary>
		/// <param name="propertyDescriptors">The property descriptors.</param>
		protected override void GetProperties(System.Collections.Hashtable propertyDescriptors)
		{
			// Passing true skips this builder's own custom type descriptor, which would otherwise
			// call back into GetProperties.
			foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(this, true))
			{
				string name = p.Name;
				// Descriptors already in the table are kept.
				if (!propertyDescriptors.ContainsKey(name))
				{
					Attribute[] attributes = GetAttributesFromCollection(p.Attributes);
					Keywords index = GetIndex(name);
					PropertyDescriptor property;
					switch (index)
					{
						case Keywords.AutoAlias:
						case Keywords.DirectExecution:
						case Keywords.SecurityLabelName:
						case Keywords.UserID:
						case Keywords.Password:
							property = new SOConnectionStringDescriptor(name, p.ComponentType, p.PropertyType, p.IsReadOnly, false, attributes);
							propertyDescriptors[name] = property;
							continue;
						case Keywords.Server:
						case Keywords.Port:
						case Keywords.SmartObjects:
							property = new SOConnectionStringDescriptor(name, p.ComponentType, p.PropertyType, p.IsReadOnly, true, attributes);
							propertyDescriptors[name] = property;
							continue;
						// Properties that are not one of the eight keywords get no descriptor.
						default:
							continue;
					}
				}
			}
		}

		/// <summary>
		/// This exposes the protected base method inside the assembly so that cached descriptors
		/// can be rebuilt.
		/// </summary>
		internal new void ClearPropertyDescriptors()
		{
			base.ClearPropertyDescriptors();
		}

		/// <summary>
		/// This converter lets designer serialization turn a builder into code that calls the
		/// string constructor.
		/// </summary>
		internal sealed class SOConnectionStringConverter : ExpandableObjectConverter
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="SOConnectionStringConverter"/> class.
			/// </summary>
			public SOConnectionStringConverter()
			{
			}

			/// <summary>
			/// This member overrides <see cref="TypeConverter.CanConvertTo(ITypeDescriptorContext, Type)"/>.
			/// </summary>
			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				// A null context throws here.
				if (null == context)
				{
					throw new ArgumentNullException("context");
				}
				if (null == destinationType)
				{
					throw new ArgumentNullException("destinationType");
				}
				if (typeof(InstanceDescriptor) == destinationType)
				{
					return true;
				}
				return base.CanConvertTo(context, destinationType);
			}

			/// <summary>
			/// This member overrides <see cref="TypeConverter.ConvertTo(ITypeDescriptorContext, CultureInfo, Object, Type)"/>.
			/// </summary>
			public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
			{
				if (null == destinationType)
				{
					throw new ArgumentNullException("destinationType");
				}
				if ((typeof(InstanceDescriptor) == destinationType))
				{
					SOConnectionStringBuilder options = (value as SOConnectionStringBuilder);
					if (null != options)
					{
						return ConvertToInstanceDescriptor(options);
					}
				}
				return base.ConvertTo(context, culture, value, destinationType);
			}

			private static InstanceDescriptor ConvertToInstanceDescriptor(SOConnectionStringBuilder options)
			{
				Type[] constructor = new Type[] { typeof(string) };
				object[] arguments = new object[] { options.ConnectionString };
				// The generated code passes the full ConnectionString, so every keyword that has
				// been set is emitted, including Password.
				return new InstanceDescriptor(typeof(SOConnectionStringBuilder).GetConstructor(constructor), arguments);
			}
		}

		private static Attribute[] GetAttributesFromCollection(AttributeCollection collection)
		{
			if (null == collection || 0 == collection.Count)
			{
				// This returns an empty array instead of null, so descriptors always receive an
				// array.
				return new Attribute[0];
			}
			Attribute[] array = new Attribute[collection.Count];
			collection.CopyTo(array, 0);
			return array;
		}

		private object GetAt(Keywords index)
		{
			switch (index)
			{
				case Keywords.AutoAlias:
					return AutoAlias;
				case Keywords.DirectExecution:
					return DirectExecution;
				case Keywords.SecurityLabelName:
					return SecurityLabelName;
				case Keywords.UserID:
					return UserID;
				case Keywords.Password:
					return Password;
				case Keywords.Port:
					return Port;
				case Keywords.Server:
					return Server;
				case Keywords.SmartObjects:
					return SmartObjects;
				default:
					if (null != _customValues)
					{
						// The custom slot is the enum value minus Custom, so 10 maps to slot 2.
						int i = (int)index - (int)Keywords.Custom;
						if (i >= 0 && i < _customValues.Count)
						{
							return _customValues[(int)i];
						}
					}
					return null;
			}
		}

		private void Reset(Keywords index)
		{
			switch (index)
			{
				case Keywords.AutoAlias:
					// These defaults match the DefaultValue attributes: false here, true for
					// DirectExecution, and 0 for Port.
					_autoAlias = false;
					break;
				case Keywords.DirectExecution:
					_directExecution = true;
					break;
				case Keywords.SecurityLabelName:
					// Strings reset to empty, whereas a new builder starts them at null. After
					// Clear, Server reads as empty.
					_securityLabel = string.Empty;
					break;
				case Keywords.UserID:
					_userID = string.Empty;
					break;
				case Keywords.Password:
					_password = string.Empty;
					break;
				case Keywords.Port:
					_port = 0;
					break;
				case Keywords.Server:
					_server = string.Empty;
					break;
				case Keywords.SmartObjects:
					_smartObjects = string.Empty;
					break;
				default:
					if (null != _customValues)
					{
						int i = (int)index - (int)Keywords.Custom;
						_customValues[i] = null;
					}
					break;
			}
		}

		private void SetValue(string keyword, string value)
		{
			// A null value removes the keyword from the base.
			if (null == value)
			{
				base.Remove(keyword);
				return;
			}
			base[keyword] = value.Trim();
		}

		private void SetValue(string keyword, int value)
		{
			// A null provider means the number format of the current culture is used.
			base[keyword] = value.ToString((IFormatProvider)null);
		}

		private void SetValue(string keyword, bool value)
		{
			// Boolean ignores the provider and writes True or False.
			base[keyword] = value.ToString(null);
		}

		private Keywords GetIndex(string keyword)
		{
			if (string.IsNullOrEmpty(keyword))
			{
				throw new ArgumentNullException("keyword");
			}
			// This accepts the spaced form, so User ID and user id both reach Keywords.UserID.
			if (keyword.ToLower() == "user id")
			{
				keyword = "userid";
			}
			Keywords index;
			if (_keywords.TryGetValue(keyword, out index))
			{
				return index;
			}
			if (null != _customKeywords)
			{
				if (_customKeywords.ContainsKey(keyword))
				{
					return Keywords.Custom + _customKeywords[keyword];
				}
			}
			// Unknown is -1, which lies outside both the fixed range and the custom range.
			return Keywords.Unknown;
		}

		private static string ConvertToString(object value)
		{
			string newValue = string.Empty;
			try
			{
				// Values that are not IConvertible become NotSupportedException.
				newValue = ((IConvertible)value).ToString(CultureInfo.CurrentCulture);
			}
			catch (InvalidCastException)
			{
				throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_ConvertError, typeof(string)));
			}
			return newValue;
		}

		private static Int32 ConvertToInt32(object value)
		{
			Int32 newValue = 0;
			try
			{
				// The text 5000 gives 5000. The text abc throws FormatException, which is not
				// caught here.
				newValue = ((IConvertible)value).ToInt32(CultureInfo.CurrentCulture);
			}
			catch (InvalidCastException)
			{
				throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_ConvertError, typeof(Int32)));
			}
			return newValue;
		}

		private static bool ConvertToBoolean(object value)
		{
			bool newValue = false;
			try
			{
				// True or false in any case converts. Text such as yes or 1 throws
				// FormatException, which is not caught here.
				newValue = ((IConvertible)value).ToBoolean(CultureInfo.CurrentCulture);
			}
			catch (InvalidCastException)
			{
				throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_ConvertError, typeof(bool)));
			}
			return newValue;
		}

		/// <summary>
		/// Values 0 to 7 are positions in _validKeywords. Custom plus n names custom slot n.
		/// </summary>
		private enum Keywords
		{
			Unknown = -1,
			AutoAlias = 0,
			DirectExecution = 1,
			Port = 2,
			Server = 3,
			SmartObjects = 4,
			SecurityLabelName = 5,
			UserID = 6,
			Password = 7,
			Custom = 8,
		};
		#endregion

		#region Fields
		private bool _autoAlias;
		/// <summary>
		/// This starts as true to match DefaultValue(true) and Reset.
		/// </summary>
		private bool _directExecution = true;
		private string _password;
		private string _securityLabel;
		private string _userID;
		private int _port;
		private string _server;
		private string _smartObjects;

		/// <summary>
		/// Both collections stay null until the first custom keyword arrives. Each dictionary value
		/// is an index into _customValues.
		/// </summary>
		private Dictionary<string, int> _customKeywords;
		private System.Collections.Generic.List<object> _customValues;
		private static readonly string[] _validKeywords;
		private static readonly Dictionary<string, Keywords> _keywords;
		#endregion
	}
}
