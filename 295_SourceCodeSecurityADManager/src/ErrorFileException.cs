using System;

namespace SourceCode.Security.ADManager
{
	/// <summary>
	/// An Exception Class overload to Store Additional
	/// Information about the Error
	/// </summary>
	internal class ErrorFileException : Exception
	{
		/// <summary>
		/// Info strings accumulate in order each time the exception passes through Throw or
		/// AddInfo.
		/// </summary>
		public System.Collections.ArrayList mInfo;

		/// <summary>
		/// Constructor that takes an exception to make 
		/// an InnerException
		/// </summary>
		/// <param name="Ex">The inner exception</param>
        public ErrorFileException( Exception Ex)
            : base("", Ex)
        {
            mInfo = new System.Collections.ArrayList();
        }

		/// <summary>
		/// A static throw method that takes the exception and a message
		/// to create an ErrorFileException
		/// </summary>
		/// <param name="ex">The exception to wrap or extend</param>
		/// <param name="info">Additional information</param>
		public static void Throw(Exception ex, string info)
		{
			ErrorFileException exi=null;
			// An existing ErrorFileException is reused rather than wrapped again, so info from
			// every level lands in one list.
			if(ex is ErrorFileException) exi = (ErrorFileException)ex;
			else exi = new ErrorFileException(ex);
			exi.mInfo.Add(info);
			throw exi;
		}

		/// <summary>
		/// add Information to existing ErrorFileException or convert an Exception
		/// to an ErrorFileException.
		/// </summary>
		/// <param name="ex">The exception to wrap or extend</param>
		/// <param name="info">Additional information</param>
		public static ErrorFileException AddInfo(Exception ex, string info)
		{
			// Same reuse rule as Throw, but the exception is returned so the caller decides when
			// to throw it.
			ErrorFileException exi=null;
            if (ex is ErrorFileException) exi = (ErrorFileException)ex;
            else exi = new ErrorFileException(ex);
			exi.mInfo.Add(info);
			
			return exi;
		}
	} // end class
} // end namespace
