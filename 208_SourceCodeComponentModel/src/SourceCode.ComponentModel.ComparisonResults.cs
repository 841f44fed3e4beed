using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using SourceCode.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// A collection of comparison results, comparison result state equality and reference equality can be used
	/// while getting the results into this.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{DebuggerDisplay}")]
	public class ComparisonResults : IComparisonResults, ISerializable
	{
		/// <summary>
		/// The three counters cover only results whose Type is Error, Warning or Information. They
		/// are kept up to date by AdjustCount rather than recounted from _results, which is why the
		/// Has* properties can read them without locking.
		/// </summary>
		private int _warningCount;
		private int _errorCount; 
		private int _messageCount;
		private Dictionary<uint, ComparisonResult> _results;
		/// <summary>
		/// Maps an owner's SourceId to the SourceIds of the results it owns. An owner's own
		/// SourceId is never put in its own set.
		/// </summary>
		private Dictionary<uint, HashSet<uint>> _sourceOwnerResults;
		/// <summary>
		/// Set only by the public constructor. Every result added through Add, Union or the indexer
		/// is pointed at this container.
		/// </summary>
		private IModelContainer _container;

		internal virtual string DebuggerDisplay
		{
			get { return String.Format("Count = {0}", _results.Count); }
		}

		/// <summary>
		/// Property change noititification event
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Initializes a new instance of the ComparisonResults.
		/// </summary>
		protected ComparisonResults(SerializationInfo info, StreamingContext context)
			: this()
		{
			// Each result was stored under its SourceId as decimal text. Entries whose names do
			// not parse as a uint are skipped.
			foreach (var entry in info)
			{
				uint sourceId;
				if (UInt32.TryParse(entry.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out sourceId))
				{
					var result = (ComparisonResult)entry.Value;
					_results.Add(sourceId, result);
					AdjustCount(false, result);
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the ComparisionResults.
		/// </summary>
		private ComparisonResults()
		{
			_results = new Dictionary<uint, ComparisonResult>();
			_sourceOwnerResults = new Dictionary<uint, HashSet<uint>>();
		}

		/// <summary>
		/// Initializes a new instance of the ComparisonResults.
		/// </summary>
		/// <param name="container">The container associated with this instance of ComparisonResults.</param>
		public ComparisonResults(IModelContainer container)
			: this()
		{
			// An instance built here always has a container; the deserializing constructor leaves
			// it null.
			if (container == null)
				throw new ArgumentNullException("container");

			_container = container;
		}


		/// <summary>
		/// Tells if there is conflict of a specific message type based on unresolved conflicts only.  
		/// </summary>
		/// <param name="messsageType">The type of message to search for.</param>
		/// <returns>True if messages of this type exist; otherwise, false</returns>
		public bool HasConflictsOf(ValidationResultType messsageType)
		{
			lock (_results)
			{ 
				return _results.Values.Where(x => 
					x.Type == messsageType && 
					x.Status == ComparisonResultStatus.Conflict).Any();
			}
		}

		/// <summary>
		/// Tells if there is conflict of a specific message type based a specific resolution.  
		/// </summary>
		/// <param name="messsageType">The type of message to search for.</param>
		/// <param name="resolution">The resolution that should be used in the search.</param>
		/// <returns>True if messages of this type exist; otherwise, false</returns>
		public bool HasConflictsOf(ValidationResultType messsageType, ConflictResolution resolution)
		{
			lock (_results)
			{
				// Unlike the overload above, a result with status None also counts, provided its
				// resolution matches.
				return _results.Values.Where(x =>
					x.Type == messsageType &&
					(x.Status == ComparisonResultStatus.Conflict || x.Status == ComparisonResultStatus.None) &&
					x.Resolution == resolution).Any();
			}
		}

		/// <summary>
		/// Tells if there is conflict of a specific message type based on unresolved conflicts only.  
		/// </summary>
		/// <param name="type">The message type to search for.</param>
		public bool HasConflictsOf(ConflictType type)
		{
			lock (_results)
			{
				// Matches on conflict type alone, whatever the status.
				return _results.Values.Where(x => x.ConflictType == type).Any();
			}
		}

		/// <summary>
		/// Tells if there is conflict of a specific message type based on unresolved conflicts only.  
		/// </summary>
		/// <param name="type">The message type to search for.</param>
		/// <param name="status">The comparision status to search for.</param>
		public bool HasConflictsOf(ConflictType type, ComparisonResultStatus status)
		{
			lock (_results)
			{
				return _results.Values.Where(x => x.Status == status && x.ConflictType == type).Any();
			}
		}

		/// <summary>
		/// Indicates if there are instances of ComparisonResult that are ValidationResultType.Error.
		/// </summary>
		/// <value>True if there are one or more instances of ComparisonResult that are ValidationResultType.Error;
		/// otherwise, false.</value>
		public bool HasErrors
		{
			get { return _errorCount > 0; }
		}

		/// <summary>
		/// Indicates if there are instances of ComparisonResult that are ValidationResultType.Warning.
		/// </summary>
		/// <value>True if there are one or more instances of ComparisonResult that are ValidationResultType.Warning;
		/// otherwise, false.</value>
		public bool HasWarnings
		{
			get { return _warningCount > 0; }
		}

		/// <summary>
		/// Indicates if there are instances of ComparisonResult that are ValidationResultType.Information.
		/// </summary>
		/// <value>True if there are one or more instances of ComparisonResult that are ValidationResultType.Information;
		/// otherwise, false.</value>
		public bool HasMessages
		{
			get { return _messageCount > 0; }
		}

		/// <summary>
		/// The number of instances of ComparisonResult that are ValidationResultType.Warning.
		/// </summary>
		public int WarningCount
		{
			get
			{ return _warningCount; }
			private set
			{
				// PropertyChanged is raised only when the value actually changes, so a subtract
				// followed by an add of the same type raises two events.
				if (_warningCount != value)
				{
					_warningCount = value;
					OnPropertyChanged(new PropertyChangedEventArgs("WarningCount"));
				}
			}
		}

		/// <summary>
		/// The number of instances of ComparisonResult that are ValidationResultType.Error.
		/// </summary>
		public int ErrorCount
		{
			get
			{ return _errorCount; }
			private set
			{
				if (_errorCount != value)
				{
					_errorCount = value;
					OnPropertyChanged(new PropertyChangedEventArgs("ErrorCount"));
				}
			}
		}

		/// <summary>
		/// The number of instances of ComparisonResult that are ValidationResultType.Information.
		/// </summary>
		public int MessageCount { 
			get
			{ return _messageCount; }
			private set
			{
				if (_messageCount != value)
				{
					_messageCount = value;
					OnPropertyChanged(new PropertyChangedEventArgs("MessageCount"));
				}
			}
		}

		/// <summary>
		/// An enumerable collection of instances of the ComparisonResult class that are validation results of 
		/// type Error.
		/// </summary>
		public IEnumerable<ComparisonResult> Errors
		{
			get
			{
				lock (_results)
				{
					return _results.Values.Where(x => x.Type == ValidationResultType.Error);
				}
			}
		}

		/// <summary>
		/// An enumerable collection of instances of the ComparisonResult class that are validation results of 
		/// type Warning.
		/// </summary>
		public IEnumerable<ComparisonResult> Warnings
		{
			get
			{
				lock (_results)
				{
					return _results.Values.Where(x => x.Type == ValidationResultType.Warning);
				}
			}
		}

		/// <summary>
		/// An enumerable collection of instances of the ComparisonResult class that are validation results of 
		/// type Information.
		/// </summary>
		public IEnumerable<ComparisonResult> Messages
		{
			get
			{
				lock (_results)
				{ 
					return _results.Values.Where(x => x.Type == ValidationResultType.Information); 
				}
			}
		}

		/// <summary>
		/// Method for invoking the property change event handler.
		/// </summary>
		private void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			if (PropertyChanged != null) PropertyChanged(this, args);
		}

		/// <summary>
		/// Method for adding up the occurences of instances of ComparisonResult that are validation results
		/// of type Error, Warning, and Information.
		/// </summary>
		/// <param name="item">The item to be adjusted in the Dictionary.</param>
		internal void AdjustCount(bool subtract, ComparisonResult item)
		{
			// A null item, or a Type other than the three counted ones, leaves every counter
			// unchanged.
			if(item != null)
			{
				switch(item.Type)
				{
					case ValidationResultType.Information:
						if(subtract)
							MessageCount--;
						else
							MessageCount++;
						break;
					case ValidationResultType.Warning:
						if(subtract)
							WarningCount--;
						else
							WarningCount++;
						break;
					case ValidationResultType.Error:
						if(subtract)
							ErrorCount --;
						else
							ErrorCount ++;
						break;
					default:
						break;
				}
			}
		}


		/// <summary>
		/// Each result is written under its SourceId as the entry name, which is the form the
		/// deserializing constructor parses back.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationInfoBuilder.Build(info, x =>
			{
				foreach (var pair in _results)
				{
					x.AddValue(pair.Key.ToString(), pair.Value);
				}
			});
		}

		/// <summary>
		/// Merges the specified result.
		/// </summary>
		/// <param name="result">The result.</param>
		internal void Union(ComparisonResult result)
		{
			lock (_results)
			{
				ComparisonResult existing = this[result.SourceId];
				if (existing != null)
				{
					// The existing result is uncounted before the merge and counted again after
					// it, because Union may change its Type. For example, Warning merged into
					// Error becomes WarningCount - 1 and ErrorCount + 1.
					AdjustCount(true, existing);
					existing.Union(result);
					existing.Container = _container;
					AdjustCount(false, existing);
				}
				else
					this.Add(result);
			}
		}

		/// <summary>
		/// Merges the specified new results.
		/// </summary>
		/// <param name="newResults">The new results.</param>
		/// <param name="removeMissingRefs">if set to <c>true</c> [remove missing refs].</param>
		internal void Union(ComparisonResults newResults, bool removeMissingRefs)
		{
			lock (_results)
			{
				// if we are doing a rescan with a specific item or items selected, we need to remove missing references
				// because some might have been fixed at this point.  This is why it is important that we do a rescan after
				// we deploy.
				if (removeMissingRefs)
				{
					// The keys are copied with ToList before removal, because a dictionary cannot
					// be changed while it is being enumerated.
					foreach (var sourceId in _results.Where(x => x.Value.ConflictType == ConflictType.MissingReference).Select(x => x.Key).ToList())
						Remove(_results[sourceId]);
				}

				foreach (ComparisonResult result in newResults)
				{
					// A SourceId already present is merged into the existing result; otherwise the
					// new result is added as is.
					if (_results.ContainsKey(result.SourceId))
						Union(result);
					else
						Add(result);
				}
			}
		}

		/// <summary>
		/// Merges the specified new results.
		/// </summary>
		/// <param name="newResults">The new results.</param>
		internal void Union(ComparisonResults newResults)
		{
			Union(newResults, true);
		}

		public override int GetHashCode()
		{
			return AdvancedMath.CalculateHashCode(_results);
		}

		/// <summary>
		/// Indicates whether the current ComparisonResults value is equal to the other ComparisonResults object.
		/// </summary>
		/// <param name="obj">An ComparisonResults object.</param>
		/// <returns>true if the current ComparisonResults is equal to the other ComparisonResults; otherwise, false.
		/// </returns>
		public override bool Equals(Object obj)
		{
			lock (_results)
			{
				ComparisonResults other = obj as ComparisonResults;
				if (other != null)
				{
					// With equal counts and no key of this set missing from the other, both key
					// sets are identical, so the indexer lookup below cannot fail.
					if (_results.Count != other._results.Count)
						return false;
					if ((from x in _results.Keys 
						 select x).Except(from x in other._results.Keys 
										  select x).Any())
						return false;
					foreach (KeyValuePair<uint, ComparisonResult> result in _results)
						if (!result.Value.Equals(other._results[result.Key]))
							return false;
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Gets the element with the specified source ID.
		/// </summary>
		/// <param name="sourceId">ID of the element to get.</param>
		/// <returns>The <see cref="SourceCode.ComponentModel.ComparisonResult"/>.</returns>
		public ComparisonResult this[uint sourceId]
		{
			get 
			{
				lock (_results)
				{
					ComparisonResult result;
					if (_results.TryGetValue(sourceId, out result))
						return result;
					return null;
				}
			}
			set 
			{
				// Assigning null is ignored, so it neither clears nor replaces an entry.
				if (value != null)
				{
					lock (_results)
					{
						if (this._results.ContainsKey(sourceId))
						{
							// The old value is uncounted before it is replaced, so the counters
							// reflect only the stored results.
							AdjustCount(true, this._results[sourceId]);
							this._results[sourceId] = value;
						}
						else
							this._results.Add(sourceId, value);

						AdjustCount(false, value);
						value.Container = _container;
					}
				}
			}
		}

		public void Add(ComparisonResult result)
		{
			lock (_results)
			{
				// A result with SourceId 0 is never stored.
				if (result.SourceId == 0) return;

				// If the SourceId already exists, the first result is kept and the new one is
				// dropped; use Union to merge instead.
				if (_results.ContainsKey(result.SourceId))
					return;

				_results.Add(result.SourceId, result);
				result.Container = _container;
				AdjustCount(false, result);

				ITypedItem sourceOwner = result.SourceOwner;
				if (sourceOwner != null)
				{
					// The owner's set is created even when the result is its own owner, so such an
					// owner maps to an empty set until other results are added.
					if (!_sourceOwnerResults.ContainsKey(sourceOwner.Id))
						_sourceOwnerResults[sourceOwner.Id] = new HashSet<uint>();

					if (sourceOwner.Id != result.SourceId)
						_sourceOwnerResults[sourceOwner.Id].Add(result.SourceId);
				}
			}
		}

		public void Clear()
		{
			_results.Clear();
			lock (_results)
			{
				_results.Clear();
				_sourceOwnerResults.Clear();
				_warningCount = 0;
				_errorCount = 0;
				_messageCount = 0;
			}
		}

		public bool Contains(ComparisonResult item)
		{
			lock (_results)
			{
				return _results.ContainsValue(item);
			}
		}

		public void CopyTo(ComparisonResult[] array, int arrayIndex)
		{
			_results.Values.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return _results.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(ComparisonResult item)
		{
			lock (_results)
			{
				// The counters are adjusted from the item passed in, not from the stored instance
				// with the same SourceId.
				if (_results.ContainsKey(item.SourceId))
				{
					AdjustCount(true, item);
					item.Container = null;

					ITypedItem sourceOwner = item.SourceOwner;
					if (sourceOwner != null)
					{
						if (_sourceOwnerResults.ContainsKey(sourceOwner.Id))
							_sourceOwnerResults[sourceOwner.Id].Remove(item.SourceId);
					}

					// This also drops the set this item held as an owner, so GetRelated on its id
					// returns an empty sequence.
					_sourceOwnerResults.Remove(item.SourceId);
					return _results.Remove(item.SourceId);
				}
			}
			return false;
		}

		public IEnumerator<ComparisonResult> GetEnumerator()
		{
			return _results.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Obtain a list of comparison results for a specific node.
		/// </summary>
		/// <param name="sourceOwnerID">ID of owner node.</param>
		/// <returns>An <see cref="IEnumerable<ComparisonResult>"/> containing ComparisonResults for all sourceOwners.</returns>
		public IEnumerable<ComparisonResult> GetRelated(uint sourceOwnerID)
		{
			lock (this)
			{
				HashSet<uint> set;
				// An owner with no recorded results yields an empty sequence, never null.
				if (_sourceOwnerResults.TryGetValue(sourceOwnerID, out set))
					return set.Select(x => this[x]);

				return Enumerable.Empty<ComparisonResult>();
			}
		}
	}
}
