using System;

namespace SourceCode.Configuration.Checklist.Model
{
	/// <summary>
	/// Summary description for ExcludeTaskException.
	/// </summary>
	public class ExcludeTaskException : Exception
	{
        /// <summary>
        /// Carries no message or data; only the type is meaningful.
        /// </summary>
        public ExcludeTaskException() : base()
		{
		}
	}
}
