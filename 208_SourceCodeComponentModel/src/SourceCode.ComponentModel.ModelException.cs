/*
 * An exception that carries the ModelReference of the model it concerns, and keeps that reference
 * across serialization by writing it under the "ModelRef" key in GetObjectData and reading the
 * same key back in the private serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
	[Serializable]
	public sealed class ModelException : Exception
	{
		public ModelException()
		{
		}

		/// <summary>
		/// Every constructor that takes a reference rejects null, so only the parameterless one
		/// leaves ModelReference null.
		/// </summary>
		public ModelException(ModelReference modelRef)
		{
			if (modelRef == null)
				throw new ArgumentNullException("modelRef");

			this.ModelReference = modelRef;
		}

		public ModelException(ModelReference modelRef, string message)
			: base(message)
		{
			if (modelRef == null)
				throw new ArgumentNullException("modelRef");

			this.ModelReference = modelRef;
		}

		public ModelException(ModelReference modelRef, string message, Exception innerException)
			: base(message, innerException)
		{
			if (modelRef == null)
				throw new ArgumentNullException("modelRef");

			this.ModelReference = modelRef;
		}

		private ModelException(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			this.ModelReference = (ModelReference)info.GetValue("ModelRef", typeof(ModelReference));
		}

		public ModelReference ModelReference { get; private set; }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ModelRef", this.ModelReference);
		}
	}
}
