using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// Exception thrown when a duplicated item exists and an operation is performed
	/// that prevents this exception.
	/// </summary>
	public class DuplicateNameException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateNameException"/> class.
		/// </summary>
		public DuplicateNameException() : this(Resources.ErrorDuplicateNameExists)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateNameException"/> class.
		/// </summary>
		/// <param name="message">Message of the exception.</param>
		public DuplicateNameException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DuplicateNameException"/> class.
		/// </summary>
		/// <param name="message">Message of the exception.</param>
		/// <param name="innerException">Innerexception of the exception.</param>
		public DuplicateNameException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
