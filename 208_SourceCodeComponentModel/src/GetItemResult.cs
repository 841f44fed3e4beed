namespace SourceCode.ComponentModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	

	/// <summary>
	/// Encapsulated result from the <see cref="IModelService.GetItem"/> operation.
	/// </summary>
	[Serializable()]
	public class GetItemResult : ISerializable, ICloneable
	{
		/// <summary>
		/// Initializes a new instance of <see cref="GetItemResult"/>
		/// </summary>
		public GetItemResult()
		{
			// The list is created here so every constructor, including the deserializing one,
			// starts with a non-null collection.
			OutputMessages = new List<ValidationResult>();
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="GetItemResult"/>
		/// </summary>
		public GetItemResult(TypedItemBase result)
			: this() 
		{
			Result = result;
		}

		/// <summary>
		/// Initializes a new instance of <see cref="GetItemResult"/>
		/// </summary>
		public GetItemResult(TypedItemBase result, IList<ValidationResult> validationResults)
			: this(result)
		{
			// Copies the supplied messages into this instance's own list, so later changes to the
			// caller's list are not seen here; a null list is not accepted by AddRange.
			OutputMessages.AddRange(validationResults);
		}

		/// <summary>
		/// Initializes a new instance of <see cref="GetItemResult"/>
		/// </summary>
		protected GetItemResult(SerializationInfo info, StreamingContext context) : this()
		{
			Result = (TypedItemBase)info.GetValue("Result", typeof(TypedItemBase));
			// Replaces the list created by this() with the deserialized one; the key names must
			// match those written in GetObjectData.
			OutputMessages = (List< SourceCode.ComponentModel.ValidationResult >)info.GetValue("OutputMessages", typeof( List< SourceCode.ComponentModel.ValidationResult >));
		}

		/// <summary>
		/// Gets or sets the result of the GetItem operation.
		/// </summary>
		public TypedItemBase Result { get; set; }
		/// <summary>
		/// Contains messages to indicate validation errors and warnings.
		/// </summary>
		public List<ValidationResult> OutputMessages { get; private set; }

		#region ISerializable Members

		/// <summary>
		/// Populates the <see cref="SerializationInfo"/> instance
		/// </summary>
		/// <param name="info"><see cref="SerializationInfo"/> instance.</param>
		/// <param name="context"><see cref="StreamingContext"/> path to the item.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Result", Result, typeof(TypedItemBase));
			info.AddValue("OutputMessages", OutputMessages, typeof(List<ValidationResult>));
		}

		#endregion

		#region object overrides

		/// <summary>
		/// Returns a value that indicates whether the specified object 
		/// instance is equal to the current <see cref="GetItemResult"/>.
		/// </summary>
		/// <returns>
		/// True if the specified object instance is equal to the current 
		/// <see cref="GetItemResult"/>; otherwise false.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Both sides are compared through IsEqual, so equality covers the result item and
			// every output message, not object identity.
			return obj is GetItemResult
				&& ((GetItemResult)obj).Result.IsEqual(this.Result)
				&& ((GetItemResult)obj).OutputMessages.IsEqual(this.OutputMessages);
		}

		/// <summary>
		/// Returns a hash code for this object.
		/// </summary>
		public override int GetHashCode()
		{
			return AdvancedMath.CalculateHashCode
			(
				this.Result,
				this.OutputMessages
			);
		}
		#endregion

		#region ICloneable Members

		object ICloneable.Clone()
		{
			// The clone gets a new result item, but the message objects are the same instances,
			// added to a new list by the two-argument constructor.
			return new GetItemResult
				(
				Result.CreateClone(),
				OutputMessages
				);
		}

		#endregion
	}

} // End.. Namespace
