/*
 * Holds one validation finding as read-only state fixed at construction or deserialization. Only
 * SourceOwner is worked out later, on first read, and then cached. The source's ID is copied when
 * the result is made, and hashing and equality use that ID together with the code, type and
 * message.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// One finding of a validation: the item it is about, a code from StandardValidationCodes or
	/// a service's own list, a message and how serious it is.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{DebuggerDisplay}")]
	public class ValidationResult : ISerializable
	{
		private ITypedItem _source;
		private ITypedItem _sourceOwner;
		private uint _sourceId;
		private int _code;
		private string _message;
		private ValidationResultType _type;
		private Exception _exception;

		internal virtual string DebuggerDisplay
		{
			get { return string.Format("{0} {1}: {2} ({3})", _type, _code, _message, _source != null ? _source.Name : "null"); }
		}

		public ValidationResult(ITypedItem source, int code, string message, ValidationResultType type)
		{
			// A source is required because its Id is copied into the result at once.
			if (source == null)
				throw new ArgumentNullException("source");

			_source = source;
			_sourceId = source.Id;
			_code = code;
			_message = message;
			_type = type;
		}

		// The web designer runtime service (part 136) gives its code as a long.
		public ValidationResult(ITypedItem source, long code, string message, ValidationResultType type)
			: this(source, (int)code, message, type)
		{
		}

		/// <summary>
		/// Wraps an exception as an Error with the general code and the exception's message, and
		/// keeps the exception itself.
		/// </summary>
		public ValidationResult(ITypedItem source, Exception exception)
			: this(source, StandardValidationCodes.General, exception.Message, ValidationResultType.Error)
		{
			_exception = exception;
		}

		protected ValidationResult(SerializationInfo info, StreamingContext context)
		{
			// Reads back the keys GetObjectData writes, the type as an int cast back to the enum;
			// the owner is not stored and is found again on first read.
			_source = (ITypedItem)info.GetValue("Source", typeof(ITypedItem));
			_sourceId = info.GetUInt32("SourceId");
			_code = info.GetInt32("Code");
			_message = info.GetString("Message");
			_type = (ValidationResultType)info.GetInt32("Type");
			_exception = (Exception)info.GetValue("Exception", typeof(Exception));
		}

		public ITypedItem Source
		{
			get { return _source; }
		}

		public uint SourceID
		{
			get { return _sourceId; }
		}

		/// <summary>
		/// The source itself when it is a deployable complex type or a variable; otherwise the
		/// closest such item above it, or the topmost item below the model.
		/// </summary>
		public ITypedItem SourceOwner
		{
			get
			{
				// The owner is worked out only once; when none is found the field stays null and
				// the walk is repeated on the next read.
				if (_sourceOwner == null && _source != null)
				{
					var complexSource = _source as ComplexType;
					if ((complexSource != null && complexSource.Flags.Contains(ComplexTypeFlags.Deployable)) || _source is Variable)
						return _sourceOwner = _source;

					var parent = _source.GetParentOfType<TypedItemBase>();
					// Walks up the TypedItemBase parents and stops at the first deployable complex
					// type or variable, at a parent whose own parent is a Model, or at a parent
					// with no such parent above it. For an item inside a non-deployable complex
					// type C under model M, the first parent is C and C's parent is M, so C is the
					// owner.
					while (parent != null && _sourceOwner == null)
					{
						var complexParent = parent as ComplexType;
						var nextParent = parent.GetParentOfType<TypedItemBase>();
						if ((complexParent != null && complexParent.Flags.Contains(ComplexTypeFlags.Deployable)) || parent is Variable
							|| nextParent is Model || nextParent == null)
							_sourceOwner = parent;
						parent = nextParent;
					}
				}
				return _sourceOwner;
			}
		}

		public int Code
		{
			get { return _code; }
		}

		public string Message
		{
			get { return _message; }
		}

		public ValidationResultType Type
		{
			get { return _type; }
		}

		public Exception Exception
		{
			get { return _exception; }
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Source", _source, typeof(ITypedItem));
			info.AddValue("SourceId", _sourceId);
			info.AddValue("Code", _code);
			info.AddValue("Message", _message);
			info.AddValue("Type", (int)_type);
			info.AddValue("Exception", _exception, typeof(Exception));
		}

		public override int GetHashCode()
		{
			// Uses the ID rather than the source object, a subset of what Equals compares, so
			// equal results always hash alike.
			return AdvancedMath.CalculateHashCode(_sourceId, _code, (int)_type, _message);
		}

		public override bool Equals(object obj)
		{
			// Besides the ID, the source itself is compared.
			var other = obj as ValidationResult;
			return other != null
				&& other._sourceId == _sourceId
				&& other._code == _code
				&& other._type == _type
				&& other._message.IsEqual(_message)
				&& other._source.IsEqual(_source);
		}
	}
}
