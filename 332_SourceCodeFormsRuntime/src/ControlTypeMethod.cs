/*
 * Describes the methods a control type exposes and the parameters each method takes, loaded from
 * database rows and written to an archive. ControlTypeMethod.Read attaches each method to its
 * owning control type and also returns all of them in one flat collection.
 * ControlTypeMethodParameter.Read needs that flat collection to find each parameter's method by
 * ID. Save writes the fixed fields, then a flag and, when present, the parameter list.
 */
using System;
using System.Data;
using Serialization = SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class ControlTypeMethod
	{
		private ControlTypeMethodParameterCollection _parameters;


		internal ControlTypeMethod()
		{
		}

		#region Properties

		/// <summary>
		/// The identifier of the ControlTypeMethod
		/// </summary>
		internal Guid Guid { get; set; }

		/// <summary>
		/// The name of the method
		/// </summary>
		internal string Name { get; set; }

		/// <summary>
		/// The friendly name of the method
		/// </summary>
		internal string DisplayName { get; set; }

		/// <summary>
		/// The description of the method
		/// </summary>
		internal string Description { get; set; }

		/// <summary>
		/// The type of data returned by the method
		/// </summary>
		internal MethodReturnType ReturnType { get; set; }

		/// <summary>
		/// The parameters which the method supports
		/// </summary>
		internal ControlTypeMethodParameterCollection Parameters
		{ get { if(_parameters == null) { _parameters = new ControlTypeMethodParameterCollection(); } return _parameters; } }

		#endregion

		#region Serialization

		internal void Save(Serialization.ArchiveX ax)
		{
			ax.AddGuid(this.Guid);
			ax.AddString(this.Name);
			ax.AddString(this.DisplayName);
			ax.AddString(this.Description);
			ax.AddInt32((int)this.ReturnType);
			// An empty parameter list is written as a single false, the same as when Parameters
			// was never read.
			if(_parameters != null && _parameters.Count > 0)
			{
				ax.AddBool(true);
				_parameters.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}
		}

		/// <summary>
		/// Expects parents already loaded by ControlType.Read. Each method ends up in two keyed
		/// collections, its control type's Methods and the returned list, so a duplicate method ID
		/// throws on either Add.
		/// </summary>
		internal static ControlTypeMethodCollection Read(ControlTypeCollection parents, IDataReader reader)
		{
			if(reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			int rGuid = reader.GetOrdinal("ID");
			int rControlTypeID = reader.GetOrdinal("ControlTypeID");
			int rName = reader.GetOrdinal("Name");
			int rDisplayName = reader.GetOrdinal("DisplayName");
			int rDescription = reader.GetOrdinal("Description");
			int rReturnType = reader.GetOrdinal("ReturnTypeID");
			ControlTypeMethodCollection items = new ControlTypeMethodCollection();
			// Kept across rows, so a null ControlTypeID reuses the previous row's owner. An ID
			// with no matching control type makes the parents indexer throw.
			Guid controlTypeID = Guid.Empty;
			while(reader.Read())
			{
				ControlTypeMethod item = new ControlTypeMethod();
				if(!reader.IsDBNull(rGuid))
				{
					item.Guid = reader.GetGuid(rGuid);
				}
				if(!reader.IsDBNull(rControlTypeID))
				{
					controlTypeID = reader.GetGuid(rControlTypeID);
				}
				if(!reader.IsDBNull(rName))
				{
					item.Name = reader.GetString(rName);
				}
				if(!reader.IsDBNull(rDisplayName))
				{
					item.DisplayName = reader.GetString(rDisplayName);
				}
				if(!reader.IsDBNull(rDescription))
				{
					item.Description = reader.GetString(rDescription);
				}
				if(!reader.IsDBNull(rReturnType))
				{
					item.ReturnType = (MethodReturnType)reader.GetInt32(rReturnType);
				}
				parents[controlTypeID].Methods.Add(item);
				items.Add(item);
			}
			return items;
		}

		#endregion
	}

	/// <summary>
	/// This is a plain Collection, not a keyed one. Parameters keep the order in which they were
	/// added, and duplicates are allowed.
	/// </summary>
	internal sealed class ControlTypeMethodParameterCollection : System.Collections.ObjectModel.Collection<ControlTypeMethodParameter>
	{
		internal ControlTypeMethodParameterCollection()
		{
		}

		internal void Save(Serialization.ArchiveX ax)
		{
			if(ax == null)
			{
				throw new ArgumentNullException("ax");
			}
			ax.AddInt32(this.Count);
			foreach(ControlTypeMethodParameter controlTypeMethodParamter in this.Items)
			{
				controlTypeMethodParamter.Save(ax);
			}
		}
	}

	internal sealed class ControlTypeMethodParameter
	{
		internal ControlTypeMethodParameter() { }

		#region Properties

		internal Guid Guid { get; set; }

		internal string Name { get; set; }

		internal string DisplayName { get; set; }

		internal string Description { get; set; }

		internal bool IsRequired { get; set; }

		internal ParameterDataType DataType { get; set; }
		#endregion

		#region Serialization

		internal void Save(Serialization.ArchiveX ax)
		{
			ax.AddGuid(this.Guid);
			ax.AddString(this.Name);
			ax.AddString(this.DisplayName);
			ax.AddString(this.Description);
			ax.AddBool(this.IsRequired);
			ax.AddInt32((int)this.DataType);
		}

		/// <summary>
		/// parents should be the collection returned by ControlTypeMethod.Read so that each
		/// MethodID can be found, and an unknown ID throws from the keyed indexer. Each parameter
		/// is added both to its method and to the returned list.
		/// </summary>
		internal static ControlTypeMethodParameterCollection Read(ControlTypeMethodCollection parents, IDataReader reader)
		{
			if(reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			int rGuid = reader.GetOrdinal("ID");
			int rMethodID = reader.GetOrdinal("MethodID");
			int rName = reader.GetOrdinal("Name");
			int rDisplayName = reader.GetOrdinal("DisplayName");
			int rDescription = reader.GetOrdinal("Description");
			int rIsRequired = reader.GetOrdinal("IsRequired");
			int rDataType = reader.GetOrdinal("DataTypeID");
			ControlTypeMethodParameterCollection items = new ControlTypeMethodParameterCollection();
			// As in the method reader, a null MethodID keeps the previous row's value, and a null
			// on the first row leaves Guid.Empty.
			Guid methodID = Guid.Empty;
			while(reader.Read())
			{
				ControlTypeMethodParameter item = new ControlTypeMethodParameter();
				if(!reader.IsDBNull(rGuid))
				{
					item.Guid = reader.GetGuid(rGuid);
				}
				if(!reader.IsDBNull(rMethodID))
				{
					methodID = reader.GetGuid(rMethodID);
				}
				if(!reader.IsDBNull(rName))
				{
					item.Name = reader.GetString(rName);
				}
				if(!reader.IsDBNull(rDisplayName))
				{
					item.DisplayName = reader.GetString(rDisplayName);
				}
				if(!reader.IsDBNull(rDescription))
				{
					item.Description = reader.GetString(rDescription);
				}
				if(!reader.IsDBNull(rIsRequired))
				{
					item.IsRequired = reader.GetBoolean(rIsRequired);
				}
				if(!reader.IsDBNull(rDataType))
				{
					item.DataType = (ParameterDataType)reader.GetInt32(rDataType);
				}
				parents[methodID].Parameters.Add(item);
				items.Add(item);
			}
			return items;
		}

		#endregion
	}
}
