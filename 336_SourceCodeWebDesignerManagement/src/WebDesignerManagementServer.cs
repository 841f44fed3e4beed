using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WebDesigner.Management.Filters;
using SourceCode.WebDesigner.Management.Properties;
using SourceCode.Serialization;
using System.Reflection;
using System.Collections.Generic;
using System;

namespace SourceCode.WebDesigner.Management
{
	/// <summary>
	/// Represents the management end point on AppBuilder server
	/// </summary>
	public class WebDesignerManagementServer : BaseAPI
	{
		/// <summary>
		/// Executes a framework method. Used internally for Web Designer application calls.
		/// </summary>
		/// <param name="methodName">The method name.</param>
		/// <param name="objects">The method parameters.</param>
		/// <returns>A list of objects.</returns>
		public object ExecuteFrameworkMethod(string methodName, params object[] objects)
		{
			// This overload never impersonates the caller.
			return ExecuteFrameworkMethod(methodName, false, objects);
		}

		/// <summary>
		/// Executes a framework method. Used internally for Web Designer application calls.
		/// </summary>
		/// <param name="methodName">The method name.</param>
		/// <param name="impersonateUser"></param>
		/// <param name="objects">The method parameters.</param>
		/// <returns>A list of objects.</returns>
		public object ExecuteFrameworkMethod(string methodName, bool impersonateUser, params object[] objects)
		{
			// All arguments are wrapped into one array of method name, impersonation flag and
			// parameters for the server-side dispatcher.
			return RemoteSessionCall(Settings.Default.ServerQualifiedName, "ExecuteFrameworkMethod", new object[] { methodName, impersonateUser, objects });
		}

		/// <summary>
		/// Checks whether a SmartObject is linked to this process.
		/// </summary>
		/// <param name="smartObjectGuid">The ID of the SmartObject.</param>
		/// <param name="scope">An optional parameter that can be null or empty-string. A non-null, non-empty value is typically used by implementors that want to link SmartObjects that are internal to the process. An example value would be something like "GUID:facf0152-b0c7-418b-8b07-9b89806916ab", or a name that matches a process milestone.</param>
		/// <returns>The majorno.minorno version match. Empty if nothing is found.</returns>
		public string IsSmartObjectLinked(string smartObjectGuid, string scope)
		{
			// The server method name is taken from this method's own name, so renaming this method
			// changes which server method is called.
			MethodBase m = System.Reflection.MethodInfo.GetCurrentMethod();

			object p = ExecuteFrameworkMethod(m.Name, false, new object[] { smartObjectGuid, scope });
			// Any result that is not a string becomes null.
			return p as string;
		}

		/// <summary>
		/// Binds a SmartObject to this process.
		/// </summary>
		/// <param name="smartObjectGuid">The ID of the SmartObject.</param>
		/// <param name="scope">An optional parameter that can be null or empty-string. A non-null, non-empty value is typically used by implementors that want to link SmartObjects that are internal to the process. An example value would be something like "GUID:facf0152-b0c7-418b-8b07-9b89806916ab", or a name that matches a process milestone.</param>
		/// <returns>The majorno.minorno version match. Empty if nothing is found.</returns>
		public string LinkSmartObject(string smartObjectGuid, string scope)
		{
			// The server method name comes from this method's name, the same as in
			// IsSmartObjectLinked.
			MethodBase m = System.Reflection.MethodInfo.GetCurrentMethod();

			object p = ExecuteFrameworkMethod(m.Name, false, new object[] { smartObjectGuid, scope });
			return p as string;
		}

		/// <summary>
		/// Unbinds a SmartObject from this process.
		/// </summary>
		/// <param name="smartObjectGuid">The ID of the SmartObject.</param>
		/// <param name="scope">An optional parameter that can be null or empty-string. A non-null, non-empty value is typically used by implementors that want to link SmartObjects that are internal to the process. An example value would be something like "GUID:facf0152-b0c7-418b-8b07-9b89806916ab", or a name that matches a process milestone.</param>
		/// <returns>The majorno.minorno version of process. Empty if nothing is found.</returns>
		public string UnLinkSmartObject(string smartObjectGuid, string scope)
		{
			// The server method name comes from this method's name, so the casing "UnLink" must
			// match the server.
			MethodBase m = System.Reflection.MethodInfo.GetCurrentMethod();

			object p = ExecuteFrameworkMethod(m.Name, false, new object[] { smartObjectGuid, scope });
			return p as string;
		}
		
		/// <summary>
		/// Saves the Process Wizard Category Restriction
		/// </summary>
		/// <param name="restricted">True if the Default behavior is to restricted. False if the default behavior is to allow all categories.</param>
		/// <param name="categoryName">The category names mapped to root categories.</param>
		/// <returns>The result returned by the server.</returns>
		public string SaveWizardCategoryRestriction(bool restricted, string categoryName)
		{
			// Here the server method name is a fixed literal, not taken by reflection, and the
			// call does not impersonate.
			string p = ExecuteFrameworkMethod("SaveWizardCategoryRestriction", new object[] { restricted, categoryName }) as string;
			return p;
		}
	   
		/// <summary>
		/// Unlocks a web designer process
		/// </summary>
		/// <param name="id">The ID of the process to unlock.</param>
		/// <returns>
		/// Unlocked process ID.
		/// </returns>
		public string UnlockSharedProcess(int id)
	   {
			// Calls the server method directly instead of through ExecuteFrameworkMethod. A result
			// that is not a string becomes null.
			object process = RemoteSessionCall(Settings.Default.ServerQualifiedName, "UnlockSharedProcess", new object[] { id });
			return process as string;
	   }

		/// <summary>
		/// Deletes a shared process
		/// </summary>
		/// <param name="id">ID of the process to delete.</param>
		/// <returns>Id of the process.</returns>
		public string DeleteProcess(int id)
		{
			object process = RemoteSessionCall(Settings.Default.ServerQualifiedName, "DeleteProcess", new object[] { id });
			return process as string;
		}

		/// <summary>
		/// Gets web designer processes by id.
		/// </summary>
		/// <param name="ids"></param>
		/// <returns>An object with the process information if any match was found. null otherwise.</returns>
		public List<ProcessInfo> GetProcesses(int[] ids)
		{
			// Any result that is not a List<ProcessInfo> comes back as null instead of throwing.
			object process = RemoteSessionCall(Settings.Default.ServerQualifiedName, "GetProcesses", new object[] { ids });
			return process as List<ProcessInfo>;
		}

		/// <summary>
		/// Returns the ProcessInfo elements by name, if they exist.
		/// </summary>
		/// <param name="names"></param>
		/// <returns></returns>
		public List<ProcessInfo> GetProcesses(string[] names)
		{
			object process = RemoteSessionCall(Settings.Default.ServerQualifiedName, "GetProcesses", new object[] { names });
			return process as List<ProcessInfo>;
		}
						
		/// <summary>
		/// Gets web designer processes matching the given criteria.
		/// </summary>
		/// <param name="criteria">Filtering, sorting and paging criteria.</param>
		/// <returns>An object with the process information if any match was found. null otherwise.</returns>
		public List<ProcessInfo> GetProcesses(Criteria criteria)
		{
			// The criteria travel as the archive's serialized buffer, so the server must read the
			// fields in the order Criteria.Save writes them.
			ArchiveX cx = new ArchiveX();
			// Throws NullReferenceException when criteria is null.
			criteria.Save(cx);

			object process = RemoteSessionCall(Settings.Default.ServerQualifiedName, "GetProcesses", new object[] { cx.Buffer });
			return process as List<ProcessInfo>;
		}

		/// <summary>
		/// Gets web designer processes by creator and last modifier.
		/// </summary>
		/// <param name="createdBy">The identity that created the processes.</param>
		/// <param name="modifiedBy">The identity that last modified the processes.</param>
		/// <param name="lastNumberOfModified">The number of last modified processes to return.</param>
		/// <returns>An object with the process information if any match was found. null otherwise.</returns>
		public List<ProcessInfo> GetProcesses(string createdBy, string modifiedBy, Int32 lastNumberOfModified)
		{
			object process = RemoteSessionCall(Settings.Default.ServerQualifiedName, "GetProcesses", new object[] { createdBy, modifiedBy, lastNumberOfModified });
			return process as List<ProcessInfo>;
		}
		

	
	}
}
