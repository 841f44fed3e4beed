using System;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
	/// <summary>
	/// Raised when an attempt to access an open solution property value.
	/// </summary>
	public class SolutionOpenException : Exception  
	{
		/// <summary>
		/// Held separately because the base constructor receives an empty message and Message is
		/// overridden to return this text.
		/// </summary>
		string _message = String.Empty;
		/// <summary>
		/// Constructor for exception
		/// </summary>
		/// <param name="innerException">in general loading exception that triggered this exception</param>
		internal SolutionOpenException(Exception innerException)
			:base(string.Empty, innerException)
		{
			// Without an inner exception the message says Open was never called; otherwise it
			// quotes the open failure's message.
			if (innerException==null)
				_message = "The solution has not been opened, please call the Open method prior accessing its properties.";
			else
				_message = string.Format("The solution has not been opened. The following error occurred on opening: {0}", InnerException.Message);
		}
		/// <summary>
		/// Message override for exception - gets the same text as the innerexception plus a preamble.
		/// </summary>
		public override string Message
		{
			get
			{
				return _message;
			}
		}
	}
}
