/*
 * Describes one kind of form control, loads these from database rows, shares them through a static
 * two-key cache and writes them to an ArchiveX stream. Read builds a ControlTypeCollection from
 * one result set. ReadEvents, ReadImplementations and ReadControlTypeFiles then attach child rows
 * from further result sets to those items by Guid. The files step can only reach implementations
 * that are already attached. Save walks the same object graph in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Serialization = SourceCode.Serialization;
using SourceCode.Forms.Runtime.Styling;
using System.Resources;

namespace SourceCode.Forms.Runtime
{
	/// <summary>
	/// Holds one control type's identity, category, flags, display data and the names of the
	/// methods that handle each operation. Its child collections for events, methods,
	/// implementations and parsed properties are created lazily.
	/// </summary>
	internal sealed class ControlType
	{
		/// <summary>
		/// These backing fields stay null until their property is first read, so Save can tell an
		/// untouched collection from a filled one without creating it.
		/// </summary>
		private List<string> _events;
		private ControlTypeMethodCollection _methods;
		private ControlTypeImplementationCollection _implementations;
		private ControlTypePropertyCollection _controlTypeProperties;


		internal ControlType() { }


		#region Properties

		internal System.Guid Guid { get; set; }

		internal string Name { get; set; }

		internal ControlTypeCategory Category { get; set; }

		internal ControlTypeFlags Flags { get; set; }

		internal string DisplayName { get; set; }

		internal string Group { get; set; }

		internal StyleCollection Styles { get; set; }

		internal string Properties { get; set; }

		internal string ExecuteMethod { get; set; }

		internal string GetValueMethod { get; set; }

		internal string GetDefaultValueMethod { get; set; }

		internal string GetItemsMethod { get; set; }

		internal string SetValueMethod { get; set; }

		internal string SetItemsMethod { get; set; }

		internal string SettingItemsMethod { get; set; }

		internal string GetPropertyMethod { get; set; }

		internal string SetPropertyMethod { get; set; }

		internal string SetRulesMethod { get; set; }

		internal string ValidationMethod { get; set; }

		internal string SaveStateMethod { get; set; }

		internal string LoadStateMethod { get; set; }

		internal List<string> Events
		{ get { if(_events == null) { _events = new List<string>(); } return _events; } }

		internal ControlTypeMethodCollection Methods
		{ get { if(_methods == null) { _methods = new ControlTypeMethodCollection(); } return _methods; } }

		internal ControlTypeImplementationCollection Implementations
		{ get { if(_implementations == null) { _implementations = new ControlTypeImplementationCollection(); } return _implementations; } }

		internal ControlTypePropertyCollection ControlTypeProperties
		{
			get
			{
				// The collection is parsed only once. The first read builds it from the raw
				// Properties XML, and later changes to Properties do not reach a collection that
				// is already built. A null or empty Properties gives an empty collection.
				if(_controlTypeProperties == null)
				{
					_controlTypeProperties = new ControlTypePropertyCollection();

					if(!String.IsNullOrEmpty(this.Properties))
						_controlTypeProperties.FromXml(this.Properties);
				}
				return _controlTypeProperties;
			}
		}

		#endregion


		#region Caching

		/// <summary>
		/// Static and shared by all callers, keyed by Guid with the name as the alternate key. It
		/// must be assigned before either Get overload is used.
		/// </summary>
		internal static Cache<Guid, String, ControlType> Cache { get; set; }

		/// <summary>
		/// The cache's Guid indexer returns null when the Guid is absent. It also returns null when
		/// the cache has expired and expired reads are not allowed. Either case ends in
		/// ArgumentException here.
		/// </summary>
		internal static ControlType Get(Guid guid)
		{
			ThrowHelper.CheckCacheInitialized<Guid, String, ControlType>(typeof(ControlType).FullName + ".Cache", Cache);
			ControlType item = Cache[guid];
			if(item == null)
			{
				throw new ArgumentException(SR.GetString("ErrorControlTypeNotFound", guid));
			}
			return item;
		}

		/// <summary>
		/// A string argument selects the cache's alternate-key indexer, so this looks a type up by
		/// name using whatever comparer the cache was built with. A miss throws ArgumentException,
		/// as in the Guid overload.
		/// </summary>
		internal static ControlType Get(String name)
		{
			ThrowHelper.CheckCacheInitialized<Guid, String, ControlType>(typeof(ControlType).FullName + ".Cache", Cache);
			ControlType item = Cache[name];
			if(item == null)
			{
				throw new ArgumentException(SR.GetString("ErrorControlTypeNotFound", name));
			}
			return item;
		}

		#endregion

		#region Serialization

		/// <summary>
		/// The write order here defines the format, so a reader must consume the same values in the
		/// same order. Styles, events, methods and implementations are each preceded by a bool that
		/// says whether their data follows.
		/// </summary>
		internal void Save(Serialization.ArchiveX ax)
		{
			ax.AddGuid(this.Guid);
			ax.AddInt32((int)this.Category);
			ax.AddInt32((int)this.Flags);
			ax.AddString(this.Name);
			ax.AddString(this.DisplayName);
			ax.AddString(this.Group);
			ax.AddString(this.Properties);
			ax.AddBool(this.Styles != null);
			if(this.Styles != null)
			{
				this.Styles.Save(ax);
			}
			ax.AddString(this.ExecuteMethod);
			ax.AddString(this.GetValueMethod);
			ax.AddString(this.GetDefaultValueMethod);
			ax.AddString(this.GetItemsMethod);
			ax.AddString(this.SetValueMethod);
			ax.AddString(this.SetItemsMethod);
			ax.AddString(this.SettingItemsMethod);
			ax.AddString(this.GetPropertyMethod);
			ax.AddString(this.SetPropertyMethod);
			ax.AddString(this.SetRulesMethod);
			ax.AddString(this.ValidationMethod);
			ax.AddString(this.SaveStateMethod);
			ax.AddString(this.LoadStateMethod);
			// An empty event list is written the same as a null one, as a single false. Otherwise
			// the layout is true, the count, then each name; for example, two events give true, 2,
			// name, name.
			if(_events != null && _events.Count > 0)
			{
				ax.AddBool(true);
				ax.AddInt32(_events.Count);
				foreach(string @event in _events)
				{
					ax.AddString(@event);
				}
			}
			else
			{
				ax.AddBool(false);
			}
			// Methods and implementations write their own count inside their Save, so only the
			// presence flag is written here.
			if(_methods != null && _methods.Count > 0)
			{
				ax.AddBool(true);
				this._methods.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}
			if(_implementations != null && _implementations.Count > 0)
			{
				ax.AddBool(true);
				_implementations.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}
		}

		/// <summary>
		/// Produces one ControlType per row with no child data attached. Column ordinals are
		/// resolved once before the loop, so a missing column fails before any row is read.
		/// </summary>
		internal static ControlTypeCollection Read(IDataReader reader)
		{
			if(reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			int rGuid = reader.GetOrdinal("ID");
			int rCategory = reader.GetOrdinal("CategoryID");
			int rFlags = reader.GetOrdinal("Flags");
			int rName = reader.GetOrdinal("Name");
			int rDisplayName = reader.GetOrdinal("DisplayName");
			int rGroup = reader.GetOrdinal("Group");
			int rStyles = reader.GetOrdinal("Styles");
			int rProperties = reader.GetOrdinal("Properties");
			int rExecuteMethod = reader.GetOrdinal("ExecuteMethod");
			int rGetValueMethod = reader.GetOrdinal("GetValueMethod");
			int rGetDefaultValueMethod = reader.GetOrdinal("GetDefaultValueMethod");
			int rGetItemsMethod = reader.GetOrdinal("GetItemsMethod");
			int rSetValueMethod = reader.GetOrdinal("SetValueMethod");
			int rSetItemsMethod = reader.GetOrdinal("SetItemsMethod");
			int rSettingItemsMethod = reader.GetOrdinal("SettingItemsMethod");
			int rGetPropertyMethod = reader.GetOrdinal("GetPropertyMethod");
			int rSetPropertyMethod = reader.GetOrdinal("SetPropertyMethod");
			int rSetRulesMethod = reader.GetOrdinal("SetRulesMethod");
			int rValidationMethod = reader.GetOrdinal("ValidationMethod");
			int rSaveStateMethod = reader.GetOrdinal("SaveStateMethod");
			int rLoadStateMethod = reader.GetOrdinal("LoadStateMethod");
			ControlTypeCollection items = new ControlTypeCollection();
			// Every column is optional per row. A database null leaves the property at its
			// default, such as Guid.Empty, null or the zero enum value.
			while(reader.Read())
			{
				ControlType item = new ControlType();
				if(!reader.IsDBNull(rGuid))
				{
					item.Guid = reader.GetGuid(rGuid);
				}
				if(!reader.IsDBNull(rCategory))
				{
					item.Category = (ControlTypeCategory)reader.GetInt32(rCategory);
				}
				if(!reader.IsDBNull(rFlags))
				{
					item.Flags = (ControlTypeFlags)reader.GetInt32(rFlags);
				}
				if(!reader.IsDBNull(rName))
				{
					item.Name = reader.GetString(rName);
				}
				if(!reader.IsDBNull(rDisplayName))
				{
					item.DisplayName = reader.GetString(rDisplayName);
				}
				if(!reader.IsDBNull(rGroup))
				{
					item.Group = reader.GetString(rGroup);
				}
				if(!reader.IsDBNull(rStyles))
				{
					item.Styles = StyleCollection.FromXml(reader.GetString(rStyles));
				}
				if(!reader.IsDBNull(rProperties))
				{
					item.Properties = reader.GetString(rProperties);
				}
				if(!reader.IsDBNull(rExecuteMethod))
				{
					item.ExecuteMethod = reader.GetString(rExecuteMethod);
				}
				if(!reader.IsDBNull(rGetValueMethod))
				{
					item.GetValueMethod = reader.GetString(rGetValueMethod);
				}
				if(!reader.IsDBNull(rGetDefaultValueMethod))
				{
					item.GetDefaultValueMethod = reader.GetString(rGetDefaultValueMethod);
				}
				if(!reader.IsDBNull(rGetItemsMethod))
				{
					item.GetItemsMethod = reader.GetString(rGetItemsMethod);
				}
				if(!reader.IsDBNull(rSetValueMethod))
				{
					item.SetValueMethod = reader.GetString(rSetValueMethod);
				}
				if(!reader.IsDBNull(rSetItemsMethod))
				{
					item.SetItemsMethod = reader.GetString(rSetItemsMethod);
				}
				if(!reader.IsDBNull(rSettingItemsMethod))
				{
					item.SettingItemsMethod = reader.GetString(rSettingItemsMethod);
				}
				if(!reader.IsDBNull(rGetPropertyMethod))
				{
					item.GetPropertyMethod = reader.GetString(rGetPropertyMethod);
				}
				if(!reader.IsDBNull(rSetPropertyMethod))
				{
					item.SetPropertyMethod = reader.GetString(rSetPropertyMethod);
				}
				if(!reader.IsDBNull(rSetRulesMethod))
				{
					item.SetRulesMethod = reader.GetString(rSetRulesMethod);
				}
				if(!reader.IsDBNull(rValidationMethod))
				{
					item.ValidationMethod = reader.GetString(rValidationMethod);
				}
				if(!reader.IsDBNull(rSaveStateMethod))
				{
					item.SaveStateMethod = reader.GetString(rSaveStateMethod);
				}
				if(!reader.IsDBNull(rLoadStateMethod))
				{
					item.LoadStateMethod = reader.GetString(rLoadStateMethod);
				}
				// The collection is keyed by Guid, so two rows with the same ID make this Add
				// throw.
				items.Add(item);
			}
			return items;
		}

		/// <summary>
		/// Expects items already filled by Read. Each row appends one event name to the matching
		/// control type, and a ControlTypeID with no match makes the indexer throw.
		/// </summary>
		internal static void ReadEvents(ControlTypeCollection items, IDataReader reader)
		{
			ThrowHelper.CheckNull("items", items);
			ThrowHelper.CheckNull("reader", reader);

			int rControlTypeID = reader.GetOrdinal("ControlTypeID");
			int rName = reader.GetOrdinal("Name");
			// These are declared outside the loop, so a null column keeps the previous row's
			// value. A null on the first row leaves Guid.Empty or null.
			Guid controlTypeID = Guid.Empty;
			string name = null;
			while(reader.Read())
			{
				if(!reader.IsDBNull(rControlTypeID))
				{
					controlTypeID = reader.GetGuid(rControlTypeID);
				}
				if(!reader.IsDBNull(rName))
				{
					name = reader.GetString(rName);
				}
				items[controlTypeID].Events.Add(name);
			}
		}

		/// <summary>
		/// Builds one ControlTypeImplementation per row and adds it to its owning control type.
		/// Rows pointing at a control type not in items are read and dropped. IsSystem is not read
		/// and stays false.
		/// </summary>
		internal static void ReadImplementations(ControlTypeCollection items, IDataReader reader)
		{
			ThrowHelper.CheckNull("items", items);
			ThrowHelper.CheckNull("reader", reader);

			int rGuid = reader.GetOrdinal("ID");
			int rControlTypeID = reader.GetOrdinal("ControlTypeID");
			int rFullName = reader.GetOrdinal("FullName");
			int rPlatform = reader.GetOrdinal("Platform");
			Guid guid = Guid.Empty;
			Guid controlTypeID = Guid.Empty;
			string fullName = null;
			string platform = null;
			while(reader.Read())
			{
				if(!reader.IsDBNull(rGuid))
				{
					guid = reader.GetGuid(rGuid);
				}
				if(!reader.IsDBNull(rControlTypeID))
				{
					controlTypeID = reader.GetGuid(rControlTypeID);
				}
				if(!reader.IsDBNull(rFullName))
				{
					fullName = reader.GetString(rFullName);
				}
				if(!reader.IsDBNull(rPlatform))
				{
					platform = reader.GetString(rPlatform);
				}
				ControlTypeImplementation implementation = new ControlTypeImplementation();
				implementation.FullName = fullName;
				implementation.Guid = guid;
				implementation.Platform = platform;
				// This check makes unknown owners be skipped instead of throwing. A second
				// implementation with the same ID under one type still throws on Add.
				if(items.Contains(controlTypeID))
				{
					items[controlTypeID].Implementations.Add(implementation);
				}
			}
		}

		/// <summary>
		/// Must run after ReadImplementations, because files are matched only against
		/// implementations already attached to items. Null columns carry over from the previous row
		/// here too.
		/// </summary>
		internal static void ReadControlTypeFiles(ControlTypeCollection items, IDataReader reader)
		{
			ThrowHelper.CheckNull("items", items);
			ThrowHelper.CheckNull("reader", reader);

			int rGuid = reader.GetOrdinal("ID");
			int rImplementationID = reader.GetOrdinal("ImplementationID");
			int rFileID = reader.GetOrdinal("FileID");
			int rOrder = reader.GetOrdinal("Order");
			Guid guid = Guid.Empty;
			Guid implementationID = Guid.Empty;
			Guid fileID = Guid.Empty;
			int order = 0;
			while(reader.Read())
			{
				if(!reader.IsDBNull(rGuid))
				{
					guid = reader.GetGuid(rGuid);
				}
				if(!reader.IsDBNull(rImplementationID))
				{
					implementationID = reader.GetGuid(rImplementationID);
				}
				if(!reader.IsDBNull(rFileID))
				{
					fileID = reader.GetGuid(rFileID);
				}
				if(!reader.IsDBNull(rOrder))
				{
					order = reader.GetInt32(rOrder);
				}
				ControlTypeFile controlTypeFile = new ControlTypeFile();
				controlTypeFile.FileGuid = fileID;
				controlTypeFile.Guid = guid;
				controlTypeFile.Order = order;
				// Every control type is scanned for each row. The same file object is added to
				// every type holding an implementation with this ID, and a row that matches none
				// is dropped.
				foreach(ControlType item in items)
				{
					if(item.Implementations.Contains(implementationID))
					{
						item.Implementations[implementationID].Files.Add(controlTypeFile);
					}
				}
			}
		}

		#endregion
	}
}
