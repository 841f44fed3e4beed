using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// The return type of <see cref="IModel.FindItems"/> that can be passed back and forth between client and server.
	/// </summary>
	[Serializable]
	public class FindItemsResult : ISerializable
	{	
		/// <summary>
		/// Duplicates are judged by TypedItemRefBase.Equals and GetHashCode, so equal references
		/// are stored only once.
		/// </summary>
		private HashSet<TypedItemRefBase> _result;

		/// <summary>
		/// Initializes a new instance of the FindItemsResult.
		/// </summary>
		public FindItemsResult()
		{
			_result = new HashSet<TypedItemRefBase>();
		}

		/// <summary>
		/// Initializes a new instance of the FindItemsResult.
		/// </summary>
		public FindItemsResult(IEnumerable<TypedItemRefBase> result)
		{
			// A null sequence makes the HashSet constructor throw ArgumentNullException.
			_result = new HashSet<TypedItemRefBase>(result);
		}

		/// <summary>
		/// Initializes a new instance of the FindItemsResult.
		/// </summary>
		protected FindItemsResult(SerializationInfo info, StreamingContext context)
			: this()
		{
			// This replaces the empty set created by this() with the deserialized one.
			_result = (HashSet<TypedItemRefBase>)info.GetValue("Result", typeof(HashSet<TypedItemRefBase>));
		}

		/// <summary>
		/// The items that were found.
		/// </summary>
		public IEnumerable<TypedItemRefBase> Result
		{
			get { return _result; }
		}

		/// <summary>
		/// Retrieve the object data from the FindItem Result
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The set is stored under "Result" typed as HashSet, which is the key and type the
			// deserializing constructor reads.
			info.AddValue("Result", Result, typeof(HashSet<TypedItemRefBase>));
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>. </param>
		public override bool Equals(object obj)
		{
			FindItemsResult oi = obj as FindItemsResult;
			return oi != null && SystemExtensions.IsEqual(oi.Result, Result);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			return AdvancedMath.CalculateHashCode(_result);
		}

		/// <summary>
		/// Merge the result of a find into the current one.
		/// </summary>
		public void Merge(FindItemsResult result)
		{
			// Items already present are skipped by the set, so merging the same result twice adds
			// nothing.
			foreach (var item in result.Result)
			{
				_result.Add(item);
			}
		}
	}
}
