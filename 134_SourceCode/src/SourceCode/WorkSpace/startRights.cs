/*
 * Opens a workflow client Connection to a server named in application settings and returns it open
 * to the caller.
 */
using System;
using System.Web;

namespace SourceCode.Workspace
{
	public class startRights
	{
		public static SourceCode.Workflow.Client.Connection getConnection(bool ConStringRequired)
		{
			SourceCode.Workflow.Client.Connection connection = new SourceCode.Workflow.Client.Connection();

			try 
			{
				// When ConStringRequired is false, only the ExportServerName setting goes to Open.
				// Otherwise the ExportServer setting is paired with the WorkflowServer connection
				// string. A missing key throws, and the exception is rethrown unchanged.
				if(! ConStringRequired)
				{
					connection.Open(System.Configuration.ConfigurationManager.AppSettings["ExportServerName"].ToString());
				}
				else
				{
					connection.Open(System.Configuration.ConfigurationManager.AppSettings["ExportServer"].ToString(),
						                        System.Configuration.ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString.ToString());
				}

				return connection;
			}
			catch( Exception)
			{
				throw;
			}
			finally
			{
				if (connection != null)
				{
					connection = null;
				}
			}
		}
	}
}
