namespace SourceCode.Forms.Runtime.Logger
{
	/// <summary>
	/// Attempts to mark the start of and end of an Form "Scope" of logging. 
	/// Writes a verbose message marking the start of the scope.
	/// Disposing the object will write a verbose message indicating that the scope has finished.
	/// It's implemented as a using(){} block which will automate calling the Dispose Method.
	/// </summary>
	internal class FormLoggingScope : LoggingScope
	{
		/// <summary>
		/// Every scope created this way is logged with the Form item type.
		/// </summary>
		public FormLoggingScope() : base(LoggingItemType.Form)
		{
			// blank constructor needed so that the logger correctly defaults the number of 
			// stack frames to skip before coming up with a meaningful message
		}		
	}
}
