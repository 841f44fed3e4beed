using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// The findings of a validation, in the order they were made.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Count = {Count}")]
	public class ValidationResults : IValidationResults
	{
		private readonly List<ValidationResult> _results = new List<ValidationResult>();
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
			var count = info.GetInt32("Count");
			for (int i = 0; i < count; i++)
				_results.Add((ValidationResult)info.GetValue(i.ToString(), typeof(ValidationResult)));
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

		private IEnumerable<ValidationResult> OfType(ValidationResultType type)
		{
			lock (_results)
				return _results.Where(x => x.Type == type).ToList();
		}

		public ValidationResult this[int index]
		{
			get
			{
				lock (_results)
					return _results[index];
			}
		}

		public int Count
		{
			get { return _results.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public void Add(ValidationResult item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			lock (_results)
				_results.Add(item);
		}

		public void Clear()
		{
			lock (_results)
				_results.Clear();
		}

		public bool Contains(ValidationResult item)
		{
			lock (_results)
				return _results.Contains(item);
		}

		public void CopyTo(ValidationResult[] array, int arrayIndex)
		{
			lock (_results)
				_results.CopyTo(array, arrayIndex);
		}

		public bool Remove(ValidationResult item)
		{
			lock (_results)
				return _results.Remove(item);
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
			lock (_results)
			{
				writer.Write(_results.Count);
				foreach (var result in _results)
					writer.SerializeToWriter(result);
			}
			writer.Flush();
		}

		/// <summary>
		/// Adds the results that Save wrote to the ones held.
		/// </summary>
		public void Load(Stream stream)
		{
			var reader = new BinaryReader(stream);
			var count = reader.ReadInt32();
			lock (_results)
			{
				for (int i = 0; i < count; i++)
					_results.Add(reader.DeserializeFromReader<ValidationResult>());
			}
		}

		public IEnumerator<ValidationResult> GetEnumerator()
		{
			lock (_results)
				return _results.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			lock (_results)
			{
				info.AddValue("Count", _results.Count);
				for (int i = 0; i < _results.Count; i++)
					info.AddValue(i.ToString(), _results[i], typeof(ValidationResult));
			}
		}
	}
}
