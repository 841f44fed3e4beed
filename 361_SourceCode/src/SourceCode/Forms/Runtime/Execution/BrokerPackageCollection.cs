/*
 * Parses a JSON definition, either a single package object or an array of them, into BrokerPackage
 * entries. It also keeps one static cache of parsed collections keyed by the definition string.
 * Get returns a cached instance if one exists, and on a miss it parses a new collection without
 * storing it, so Set must be called to add it. Because Get hands out the cached instance itself,
 * Clone provides a separate copy with each package cloned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Caching;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
	internal class BrokerPackageCollection : Collection<BrokerPackage>
	{
		#region Cache

		/// <summary>
		/// The cache is shared by all threads and is named after this type's full name. Every
		/// access goes through a lock on this instance.
		/// </summary>
		static readonly Cache<string, BrokerPackageCollection> _cache = new Cache<string, BrokerPackageCollection>(typeof(BrokerPackageCollection).FullName + ".Cache", 300);

		#endregion

		#region Constructors

		public BrokerPackageCollection()
		{
		}
		internal BrokerPackageCollection(IList<BrokerPackage> list) : base(list)
		{
		}
		internal BrokerPackageCollection(string definition)
		{
			FromJson(definition);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Stops at the first package whose Item is a BrokerSmartObject. An empty collection
		/// returns false.
		/// </summary>
		internal bool HasSmartObjects
		{
			get
			{
				foreach(var item in this)
					if(item.Item is BrokerSmartObject)
						return true;

				return false;
			}
		}

		internal bool HasProcesses
		{
			get
			{
				foreach(var item in this)
					if(item.Item is BrokerProcess)
						return true;

				return false;
			}
		}


		#endregion

		#region Methods
		private void FromJson(string definition)
		{
			#region Validate

			// A null or empty definition throws before any reader is created.
			if(string.IsNullOrEmpty(definition))
				throw new ArgumentException("definition");

			#endregion

			// Read positions the reader on the first token. If there is no token, the collection
			// stays empty.
			using(var reader = new JsonReader(definition))
				if (reader.Read())
					ReadJson(reader);
		}
		private void ReadJson(JsonReader reader)
		{
			#region Validate

			if(reader == null)
				throw new ArgumentNullException("reader");

			#endregion

			// A first token that is neither an array start nor an object start, such as a bare
			// string, adds nothing.
			if(reader.JsonType == JsonReaderTypes.StartArray)
			{
				reader.ReadStartArray();

				while(reader.JsonType != JsonReaderTypes.EndArray)
				{
					var obj = new BrokerPackage(reader);
					Add(obj);
				}

				reader.ReadEndArray();
			}
			else if(reader.JsonType == JsonReaderTypes.StartObject)
			{
				var obj = new BrokerPackage(reader);
				Add(obj);
			}
		}

		#endregion

		#region ICloneable

		internal BrokerPackageCollection Clone()
		{
			var list = new List<BrokerPackage>(Count);
			foreach(var item in this)
				list.Add(item.Clone());

			return new BrokerPackageCollection(list);
		}

		#endregion

		#region Cache Methods

		internal static BrokerPackageCollection Get(string definition, out bool wasCached)
		{
			BrokerPackageCollection packages;

			// Only the lookup runs under the lock, and parsing on a miss happens outside it. Two
			// callers can therefore both parse the same definition, and the later Set simply
			// replaces the earlier entry.
			lock(_cache)
				wasCached = _cache.TryGetValue(definition, out packages);

			if(!wasCached)
				packages = new BrokerPackageCollection(definition);

			return packages;
		}
		internal static void Set(string definition, BrokerPackageCollection packages)
		{
			// The indexer replaces any entry already stored for the same definition.
			lock(_cache)
				_cache[definition] = packages;
		}

		#endregion
	}
}
