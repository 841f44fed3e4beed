using System;
using System.DirectoryServices;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <summary>
	/// Active Directory look-ups of the account tasks.
	/// </summary>
	public static class AdTools
	{
		/// <summary>
		/// The LDAP path of the user running the checklist, or null when the domain cannot be read.
		/// </summary>
		public static string GetLdapPathForCurrentUser()
		{
			try
			{
				using (var searcher = new DirectorySearcher(string.Format("(&(objectCategory=person)(sAMAccountName={0}))", Environment.UserName)))
				{
					SearchResult result = searcher.FindOne();
					return result?.Path;
				}
			}
			catch (Exception ex)
			{
				SC_Trace.Write("Could not find the current user in the directory: {0}", ex.Message);
				return null;
			}
		}
	}
}
