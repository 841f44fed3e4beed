/*
 * Keeps validation results in a Collection whose item overrides lock the inner list, so changes
 * and the reads below run one at a time on that list. The error, warning and message views and
 * their counts all go through OfType, which copies the matching items under that lock. Save and
 * Load use a count-then-items binary layout, and GetObjectData and the protected constructor store
 * the same shape under the keys "Count", "0", "1" and so on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// The findings of a validation, in the order they were made. A collection, so a holder can
	/// follow each change through the overridable item methods.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Count = {Count}")]
	public class ValidationResults : Collection<ValidationResult>, IValidationResults
	{
		[NonSerialized]
		private IModelContainer _container;

		public ValidationResults(IModelContainer container)
		{
			if (container == null)
				throw new ArgumentNullException("container");
			_container = container;
		}

		protected ValidationResults(SerializationInfo info, StreamingContext context)
		{
			// Reads back what GetObjectData wrote: a count of 3 means keys "0", "1" and "2". Items
			// are added to the inner list directly, so InsertItem and its null check are skipped.
			var count = info.GetInt32("Count");
			for (int i = 0; i < count; i++)
				Items.Add((ValidationResult)info.GetValue(i.ToString(), typeof(ValidationResult)));
		}

		public int ErrorCount
		{
			get { return Errors.Count(); }
		}

		public int MessageCount
		{
			get { return Messages.Count(); }
		}

		public int WarningCount
		{
			get { return Warnings.Count(); }
		}

		public bool HasErrors
		{
			get { return Errors.Any(); }
		}

		public bool HasMessages
		{
			get { return Messages.Any(); }
		}

		public bool HasWarnings
		{
			get { return Warnings.Any(); }
		}

		public IEnumerable<ValidationResult> Errors
		{
			get { return OfType(ValidationResultType.Error); }
		}

		public IEnumerable<ValidationResult> Messages
		{
			get { return OfType(ValidationResultType.Information); }
		}

		public IEnumerable<ValidationResult> Warnings
		{
			get { return OfType(ValidationResultType.Warning); }
		}

		/// <summary>
		/// Each call scans and copies every item, so reading ErrorCount and then Errors takes two
		/// separate snapshots that can differ if another thread changes the collection in between.
		/// </summary>
		private IEnumerable<ValidationResult> OfType(ValidationResultType type)
		{
			lock (Items)
				return Items.Where(x => x.Type == type).ToList();
		}

		public void AddRange(IEnumerable<ValidationResult> results)
		{
			// Each result goes through Add and InsertItem, so a null entry throws partway and
			// leaves the earlier ones added.
			foreach (var result in results)
				Add(result);
		}

		protected override void InsertItem(int index, ValidationResult item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			lock (Items)
				base.InsertItem(index, item);
		}

		protected override void SetItem(int index, ValidationResult item)
		{
			lock (Items)
				base.SetItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			lock (Items)
				base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			lock (Items)
				base.ClearItems();
		}

		public void RemoveItem(ValidationResult item)
		{
			Remove(item);
		}

		/// <summary>
		/// Writes the count and then each result.
		/// </summary>
		public void Save(Stream stream)
		{
			var writer = new BinaryWriter(stream);
			lock (Items)
			{
				writer.Write(Items.Count);
				foreach (var result in Items)
					writer.SerializeToWriter(result);
			}
			// The writer is flushed but not disposed, so the stream stays open for the caller.
			writer.Flush();
		}

		/// <summary>
		/// Adds the results that Save wrote to the ones held.
		/// </summary>
		public void Load(Stream stream)
		{
			var reader = new BinaryReader(stream);
			var count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
				Add(reader.DeserializeFromReader<ValidationResult>());
		}

		/// <summary>
		/// Hands out an enumerator over a copy taken under the lock, so the collection can change
		/// while a caller is iterating without breaking that iteration.
		/// </summary>
		public new IEnumerator<ValidationResult> GetEnumerator()
		{
			lock (Items)
				return Items.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			lock (Items)
			{
				info.AddValue("Count", Items.Count);
				for (int i = 0; i < Items.Count; i++)
					info.AddValue(i.ToString(), Items[i], typeof(ValidationResult));
			}
		}
	}
}
