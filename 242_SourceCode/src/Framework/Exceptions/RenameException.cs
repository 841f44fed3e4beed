using System;

namespace SourceCode.Framework.Exceptions
{
	/// <summary>
	/// Represents errors that are thrown when a link service renames an item.
	/// </summary>
	public class RenameException : Exception
	{
		#region Methods

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the 
		/// <see cref="SourceCode.Framework.Exceptions.RenameException"/> 
		/// class.
		/// </summary>
		/// <param name="message">
		/// Exception message.
		/// </param>
		/// <remarks>
		/// Developers should plan to utilize this class when implementing link services.
		/// </remarks>
		public RenameException(string message) : base(message){}

		#endregion

		#endregion
	}
}
