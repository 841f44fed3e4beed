using System;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
	/// <summary>
	/// A single data field
	/// </summary>
	public class DataField : System.MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Until this is true, Value and GetValueAsString read the value from the database.
		/// </summary>
		internal bool m_Loaded; // Has the value been loaded on-demand
		internal bool m_Serialized; // Has this field been serialized to db
		internal bool m_Modified; // Has this field been modified since last serialization
		internal bool m_OnDemand; // Is this an on-demand field

		internal int m_ID;
		internal DataType m_Type;
		internal string m_Name;
		internal object m_Value;

		internal ProcessInstance m_ProcInst;
		internal FieldAuditTrail m_FieldAuditTrail;
		internal DataFields m_Container;
		internal DataFieldDefinition m_Definition;

        /// <overloads>Name</overloads>
        /// <summary>
        /// Name of the data field
        /// </summary>
		public string Name
		{
			get{ return this.m_Name; }
		}

        /// <overloads>Value</overloads>
        /// <summary>
        /// Value of the data field
        /// </summary>
		public object Value
		{
			get
			{
				this.CheckLoaded();
				return this.m_Value;
			}
			set
			{
				this.CheckLoaded();

				// Set value according to type
				DataField dfLink = null;
				switch (this.m_Type)
				{
					case DataType.TypeBoolean:
					{
						bool b = System.Convert.ToBoolean(value);
						// The Boolean, DateTime, Double, Int and Long cases cast the current value
						// with an unboxing cast. This throws if m_Value holds null or a different
						// boxed type.
						if (b != (bool) this.m_Value)
						{
							this.m_Value = b;
							this.AddAudit();
						}
						break;
					}
					case DataType.TypeDateTime:
					{
						DateTime dt = System.Convert.ToDateTime(value);
						if (dt != (DateTime) this.m_Value)
						{
							this.m_Value = dt;
							this.AddAudit();
						}
						break;
					}
					case DataType.TypeDecimal:
					{
						decimal d1 = System.Convert.ToDecimal(value);
						try 
						{
							// The old value is compared by reparsing its text. If reparsing
							// overflows, the new value is always stored and audited.
							decimal d2 = decimal.Parse(this.m_Value.ToString());
							if (d1 != d2)
							{
								this.m_Value = d1;
								this.AddAudit();
							}
						} 
						catch(OverflowException)
						{
							this.m_Value = d1;
							this.AddAudit();
						}
						break;
					}
					case DataType.TypeDouble:
					{
						double propValue = System.Convert.ToDouble(value);
						if (propValue != (double) this.m_Value)
						{
							this.m_Value = propValue;
							this.AddAudit();
						}
						break;
					}
					case DataType.TypeInt:
					{
						int tmp = System.Convert.ToInt32(value);
						if (tmp != (int) this.m_Value)
						{
							this.m_Value = tmp;
							this.AddAudit();
						}
						break;
					}
					case DataType.TypeLong:
					{
						long tmp =  System.Convert.ToInt64(value);
						if (tmp != (long) this.m_Value)
						{
							this.m_Value = tmp;
							this.AddAudit();
						}
						break;
					}
					case DataType.TypeString:
					{
						string tmp =  System.Convert.ToString(value);
                        // This is a case-sensitive, culture-aware compare. Null and an empty
                        // string count as different.
                        if (string.Compare(tmp, this.m_Value as string) != 0)
						{
							this.m_Value = tmp;
							this.AddAudit();
						}
						break;
					}
					case DataType.TypeBinary:
					{
						byte[] tmp = value as byte[];
						if(K2Bytes.Compare(tmp, this.m_Value as byte[]) != 0)
						{
							this.m_Value = tmp;
							this.AddAudit();
						}
						break;
					}
				}

				// The field is marked modified even when the value did not change and no audit
				// entry was written.
				this.SetModified();

				// Keep a linked field synchronized
				DataFields df = (DataFields) this.m_Container;
				if(df != null)
				{
					dfLink = null;

					DataFields link = df.m_LinkedFields;
					// The linked field of the same name is updated only when its type matches and
					// its value differs.
					if((link != null) &&
					   (link.m_Items.TryGetValue(this.m_Name, out dfLink)) &&
					   (this.m_Type == dfLink.m_Type) &&
					   (!dfLink.m_Loaded || !object.Equals(this.m_Value, dfLink.m_Value)))
					{
						dfLink.m_Value = this.m_Value;
						dfLink.m_Loaded = true;
						dfLink.AddAudit();
						dfLink.SetModified();
					}
				}

			}
		}

        /// <summary>
        /// Meta-data of the data field
        /// </summary>
		public string MetaData
		{
			get{ return this.m_Definition.m_MetaData; }
		}

        /// <summary>
        /// Category of the data field
        /// </summary>
		public string Category
		{
			get{ return this.m_Definition.m_Category; }
		}

        /// <summary>
        /// Denotes if the data field can be viewed in the Process Viewer.
        /// </summary>
        public bool Hidden
		{
			get{ return this.m_Definition.m_Hidden; }
		}

        /// <summary>
        /// Gets the type of the field.
        /// </summary>
        public DataType FieldType
        {
            get { return this.m_Type; }
        }

        /// <summary>
        /// Suppress standard lifetime and return null unless leases are used
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            // Without leases, remote clients keep the object alive until Dispose disconnects it.
            if (K2Server.m_MakeUseOfLeases)
                return base.InitializeLifetimeService();
            else
                return null;
        }

		internal DataField(ProcessInstance pi)
		{
			this.m_Loaded     = false;
			this.m_Serialized = false;
			this.m_Modified   = false;
			this.m_OnDemand   = false;

			this.m_ID         = 0;
			this.m_Type       = DataType.TypeString;
			this.m_Name       = String.Empty;
			this.m_Value      = null;

			this.m_ProcInst        = pi;
			this.m_FieldAuditTrail = new FieldAuditTrail (pi);
			this.m_Container       = null;
			this.m_Definition     = null;
		}

		#region IDisposable Members

		private void DisposeCore ()
		{
			// close the association with the outer object
			if (this.m_ProcInst != null)
				this.m_ProcInst = null;

			FieldAuditTrail famod = m_FieldAuditTrail;
			if (famod != null)
			{
				famod.Dispose();
				this.m_FieldAuditTrail = null;
			}

			if (this.m_Container != null)
				this.m_Container = null;

			if (this.m_Definition != null)
				this.m_Definition = null;

			// Disconnect remoting
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
		}

		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			this.DisposeCore();
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		internal void AddAudit()
		{
			// Binary values are audited as Base64 and null values as an empty string.
			if (this.m_Definition.m_Audit)
			{
				// Get value
				object val;
				string str = string.Empty;

				if (this.m_Type == DataType.TypeBinary)
				{
					val = this.m_Value;
					if (val != null)
						str = Convert.ToBase64String(val as byte[]);
				}
				else
				{
					val = this.m_Value;
					if (val != null)
						str = val.ToString();
				}

				this.m_FieldAuditTrail.Add(str);
			}
		}

		internal void SetSaved()
		{
			this.m_Serialized = true;
			this.m_Modified   = false;
		}

		/// <summary>
		/// The container is flagged too, so it knows it has something to save.
		/// </summary>
		internal void SetModified()
		{
			this.m_Modified = true;

			DataFields df = this.m_Container;
			if((df != null) &&
			   (!df.m_Modified))
				df.m_Modified = true;
		}

		/// <summary>
		/// The value is written only for fields that are not on-demand. Load must read the same
		/// flag before it decides whether to read a value.
		/// </summary>
		internal void Save(ArchiveX ar)
		{
			ar.AddInt32(this.m_ID);
			ar.AddString(this.m_Name);
			ar.AddByte((byte) this.m_Type);
			ar.AddBool(this.m_OnDemand);
			if (!this.m_OnDemand)
			{
				SaveValueToArchive(ar, this.m_Type, this.m_Value);
			}
		}

		// Save base type value at the end of an archive
		internal static void SaveValueToArchive(ArchiveX ar, DataType type, object value)
		{
			switch (type)
			{
				case DataType.TypeBoolean:
					ar.AddBool((bool)value);
					break;
				case DataType.TypeDateTime:
					ar.AddDateTime((DateTime)value);
					break;
				case DataType.TypeDecimal:
					ar.AddDecimal((decimal)value);
					break;
				case DataType.TypeDouble:
					ar.AddDouble((double)value);
					break;
				case DataType.TypeInt:
					ar.AddInt32((int)value);
					break;
				case DataType.TypeLong:
					ar.AddInt64((long)value);
					break;
				case DataType.TypeString:
					// Convert.ToString writes an empty string for a null value.
					ar.AddString(Convert.ToString(value));
					break;
				case DataType.TypeBinary:
					ar.AddByteArray(value as byte[]);
					break;
			}
		}

		internal void Load(ArchiveX ar)
		{
			this.m_ID         = ar.GetInt32();
			this.m_Name       = ar.GetString();
			this.m_Type       = (DataType) ar.GetByte();

			// Archives before version 1 carry no on-demand flag, so the default from the
			// constructor, false, stays.
			if (ar.Version >= 1)
				this.m_OnDemand = ar.GetBool();

			// Load value?
			if (!this.m_OnDemand)
			{
				this.m_Value = LoadValueFromArchive(ar, this.m_Type);
				this.m_Loaded = true;
			}
			else
				this.m_Loaded = false;

			// Following versions no longer store IsImported and Refs at the end
			if (ar.Version <= 4)
			{
				ar.GetString();
				ar.GetBool();
			}

			this.m_Serialized = true;
			this.m_Modified   = false;
		}

		// Load base type value from end of an archive
		internal static object LoadValueFromArchive(ArchiveX ar, DataType type)
		{
			switch (type)
			{
				case DataType.TypeBoolean:
					return ar.GetBool();
				case DataType.TypeDateTime:
					return ar.GetDateTime();
				case DataType.TypeDecimal:
					return ar.GetDecimal();
				case DataType.TypeDouble:
					return ar.GetDouble();
				case DataType.TypeInt:
					return ar.GetInt32();
				case DataType.TypeLong:
					return ar.GetInt64();
				case DataType.TypeString:
					return (object) ar.GetString();
				case DataType.TypeBinary:
					return ar.GetByteArray();
				default:
					return null;
			}
		}

		internal void CheckLoaded()
		{
			if (!this.m_Loaded)
			{
				// Needs the process instance to still be set, so it fails after Dispose.
				this.m_Value = LoadValueOnDemand(this.m_ProcInst.m_ID, this.m_ID, this.m_Type);
				this.m_Loaded = true;
			}
		}

		// Fetch base type value from DB
		internal static object LoadValueOnDemand(int pid, int id, DataType type)
		{
			// String fields are stored in their own column. Every other type is stored as bytes
			// and decoded by its type.
			if (type == DataType.TypeString)
			{
				return K2SqlShared.LoadStringFieldOnDemand(pid, id);
			}
			else
			{
				byte[] value = K2SqlShared.LoadBinaryFieldOnDemand(pid, id);
				switch (type)
				{
					case DataType.TypeBoolean:
						return K2Bytes.GetBool(value);
					case DataType.TypeDateTime:
						return K2Bytes.GetDateTime(value);
					case DataType.TypeDecimal:
						return K2Bytes.GetDecimal(value);
					case DataType.TypeDouble:
						return K2Bytes.GetDouble(value);
					case DataType.TypeInt:
						return K2Bytes.GetInt32(value);
					case DataType.TypeLong:
						return K2Bytes.GetInt64(value);
					case DataType.TypeBinary:
						return value;
					default:
						return null;
				}
			}
		}

		// Convert base type value to byte-array
		internal static byte[] GetBytes(DataType type, object value)
		{
			switch (type)
			{
				case DataType.TypeBoolean:
					return K2Bytes.GetBytes((bool)value);
				case DataType.TypeDateTime:
					return K2Bytes.GetBytes((DateTime)value);
				case DataType.TypeDecimal:
					return K2Bytes.GetBytes((decimal)value);
				case DataType.TypeDouble:
					return K2Bytes.GetBytes((double)value);
				case DataType.TypeInt:
					return K2Bytes.GetBytes((int)value);
				case DataType.TypeLong:
					return K2Bytes.GetBytes((long)value);
				case DataType.TypeString:
					// Strings have no byte form. GetOnDemandString supplies them instead.
					return null;
				case DataType.TypeBinary:
					return value as byte[];
				default:
					return null;
			}
		}

		internal byte[] GetOnDemandBytes()
		{
			if (this.m_Type == DataType.TypeString)
				return null;

			return this.GetValueAsBytes();
		}

		internal string GetOnDemandString()
		{
			if(this.m_Type == DataType.TypeString)
				return Convert.ToString(this.m_Value);

			return null;
		}

		internal byte[] GetValueAsBytes()
		{
			return GetBytes(this.m_Type, this.m_Value);
		}

		internal string GetValueAsString()
		{
			this.CheckLoaded();

			object obj = this.m_Value;
			if(obj == null)
			{
				return String.Empty;
			}

			if(this.m_Type == DataType.TypeBinary)
			{
				return System.Convert.ToBase64String((byte[])obj);
			}

			return System.Convert.ToString(obj);
		}

        /// <summary>
        /// Like the Value setter, but it always assigns the value, adds no audit entry, and also
        /// skips the audit on the linked field.
        /// </summary>
        internal void SetValueOnly(object val)
        {
			DataField dfLink = null;

            switch (this.m_Type)
            {
                case DataType.TypeBoolean:
                    this.m_Value = System.Convert.ToBoolean(val);
                    break;

                case DataType.TypeDateTime:
                    DateTime dt = System.Convert.ToDateTime(val);
                    this.m_Value = dt;
                    break;

                case DataType.TypeDecimal:
                    decimal d = System.Convert.ToDecimal(val);
                    this.m_Value = d;
                    break;

                case DataType.TypeDouble:
                    this.m_Value = System.Convert.ToDouble(val);
                    break;

                case DataType.TypeInt:
                    this.m_Value = System.Convert.ToInt32(val);
                    break;

                case DataType.TypeLong:
                    this.m_Value = System.Convert.ToInt64(val);
                    break;

                case DataType.TypeString:
                    this.m_Value = System.Convert.ToString(val);
                    break;

                case DataType.TypeBinary:
                    this.m_Value = val as byte[];
                    break;
            }

			this.SetModified();

			// Keep a linked field synchronized
			DataFields df = (DataFields) this.m_Container;
			if(df != null)
			{
				dfLink = null;

				DataFields link = df.m_LinkedFields;
				if((link != null) &&
				   (link.m_Items.TryGetValue(this.m_Name, out dfLink)) &&
				   (this.m_Type == dfLink.m_Type) &&
				   (!dfLink.m_Loaded || !object.Equals(this.m_Value, dfLink.m_Value)))
				{
					dfLink.m_Value = this.m_Value;
					dfLink.m_Loaded = true;
					dfLink.SetModified();
				}
			}
		}
	}

	// Definiton of a data field
	public class DataFieldDefinition : System.MarshalByRefObject,IDisposable
	{
        /// <summary>
        /// Name of the data field
        /// </summary>
        public string Name
        {
            get { return this.m_Name; }
        }

        /// <summary>
        /// Value of the data field
        /// </summary>
		public object Value
		{
			get{ return this.m_Value; }
		}

        /// <summary>
        /// Meta-data of the data field
        /// </summary>
		public string MetaData
		{
			get{ return this.m_MetaData; }
		}

        /// <summary>
        /// Category of the data field
        /// </summary>
		public string Category
		{
			get{ return this.m_Category; }
		}

        /// <summary>
        /// Denotes if the data field can be viewed in the Process Viewer.
        /// </summary>
        public bool Hidden
		{
			get{ return this.m_Hidden; }
		}

        /// <summary>
        /// Gets the type of the field.
        /// </summary>
        public DataType FieldType
        {
            get { return this.m_Type; }
        }

        /// <summary>
        /// Override the lifetime managment to never timeout unless leases are used.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
                return base.InitializeLifetimeService();
            else
                return null;
        }


		internal bool m_Hidden   = false; // Is this field visible in the procviewer
		internal bool m_KeepLog  = true;  // Is this field loged with updates
		internal bool m_OnDemand = true;  // Is this field loaded on demand
		internal bool m_Audit    = true;  // Do we put this field in the audit trail
		internal string m_Name   = String.Empty;
		internal object m_Value  = null;
		internal string m_MetaData = String.Empty;
		internal string m_Category = String.Empty;
		internal DataType m_Type = DataType.TypeString;

		internal DataFieldDefinition()
		{ }

		#region IDisposable Members

		private void DisposeCore ()
		{
			// Disconnect remoting
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
		}

		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			this.DisposeCore();
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		/// <summary>
		/// Sets the default value from the text the process definition stores: the value's
		/// ToString in the current culture, empty for the type's own default. Binary defaults are
		/// not stored.
		/// </summary>
		internal void LoadValueFromString(string value)
		{
			switch (this.m_Type)
			{
				case DataType.TypeString:
					this.m_Value = value;
					return;
				case DataType.TypeBinary:
					this.m_Value = null;
					return;
			}
			Type type;
			switch (this.m_Type)
			{
				case DataType.TypeBoolean: type = typeof(bool); break;
				case DataType.TypeDateTime: type = typeof(DateTime); break;
				case DataType.TypeDecimal: type = typeof(decimal); break;
				case DataType.TypeDouble: type = typeof(double); break;
				case DataType.TypeInt: type = typeof(int); break;
				default: type = typeof(long); break;
			}
			this.m_Value = string.IsNullOrEmpty(value) ? Activator.CreateInstance(type) : Convert.ChangeType(value, type, System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Binary values are copied so callers cannot change the definition's default. Other types
		/// are returned as the same reference.
		/// </summary>
		internal object CopyValue()
		{
			if(this.m_Type == DataType.TypeBinary)
			{
				byte[] val = this.m_Value as byte[];
				if(val != null)
				{
					byte[] ret = new byte[val.Length];
					val.CopyTo(ret, 0);
					return ret;
				}

				return null;
			}

			return this.m_Value;
		}
	}
}
