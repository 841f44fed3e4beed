namespace SourceCode.ServiceObjectModel.Server.Runtime.Service
{
	/// <summary>
	/// Class to encapsulate the Information for the SourceCode.ServiceObjectModel.Server.Server as a Service or an Application
	/// </summary>
	public class Information
	{
		/// <summary>
		/// These are public static fields, not constants, so any code can change them at run time.
		/// </summary>
		public static string ServiceName			= "CALRELIO connect Server";
		public static string ServiceDescription		= "CALRELIO connect Server Service provides remoting connection to Backend Systems.";
		public static string MessageBoxHeader		= "CALRELIO connect Server";
	}
}
