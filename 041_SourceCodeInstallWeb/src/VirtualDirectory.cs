using System;
using Microsoft.Web.Administration;
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Web
{
	/// <summary>
	/// This class provides mehtods for managing the virtual directories.
	/// </summary>
	public static class VirtualDirectory
	{
		/// <summary>
		/// Creates a vitual directory with the provided identifier in the specified site at the specified virtual path.
		/// </summary>
		/// <param name="appVirtualPath">The application virtual path.</param>
		/// <param name="vDirName">The virtual directory identifier.</param>
		/// <param name="physicalpath">The physicalpath to point the virtual directory to.</param>
		/// <returns></returns>
		public static bool Create(string appVirtualPath, string vDirName, string physicalpath)
		{
			// The directory path gets a leading "/", while the application name below has it
			// removed.
			vDirName = Helper.FixVirtualPath(vDirName);
			// The application name takes the form "Site/" for a root application or "Site/app" for
			// a nested one, e.g. "/Default Web Site" gives "Default Web Site/".
			appVirtualPath = Helper.FixVirtualPath(appVirtualPath).TrimStart('/');

			// A name that has only one segment keeps or gains a trailing "/", which marks the
			// site's root application; any deeper name loses its trailing "/".
			appVirtualPath = appVirtualPath.Split('/').Length > 1 ? appVirtualPath.TrimEnd('/') : (appVirtualPath.EndsWith("/") ? appVirtualPath : appVirtualPath + "/");


			return ProcessWrapper.ExecuteSimpleAppCmd(string.Format("add vdir /app.name:\"{0}\" /path:\"{1}\" /physicalPath:\"{2}\"", appVirtualPath, vDirName, physicalpath));
		}

		/// <summary>
		/// Determines whether the specified web virtual directory exists.
		/// </summary>
		/// <param name="siteName">The site identifier.</param>
		/// <param name="vDirVirtualPath">The virtual path of the web virtual directory to check for existence.</param>
		/// <param name="appVirtualPath">The virtual path of the application to check.</param>
		/// <returns>
		///   <c>true</c> if the specified web virtual directory exists; otherwise, <c>false</c>.
		/// </returns>
		[AvailableAsVariable("VirtualDirectoryExists")]
		public static bool Exists(string siteName, string vDirVirtualPath, string appVirtualPath = "/")
		{
			vDirVirtualPath = Helper.FixVirtualPath(vDirVirtualPath);
			appVirtualPath = Helper.FixVirtualPath(appVirtualPath);

			using (var serverManager = new ServerManager())
			{
				// A missing site or application gives false instead of throwing.
				return serverManager.Sites[siteName]?.Applications[appVirtualPath]?.VirtualDirectories[vDirVirtualPath] != null;
			}
		}

		/// <summary>
		/// Sets the path of the specified web virtual directory.
		/// </summary>
		/// <param name="siteName">The site identifier.</param>
		/// <param name="appVirtualPath">The application virtual path.</param>
		/// <param name="vDirVirtualPath">The web virtual directory.</param>
		/// <param name="physicalPath">The new path.</param>
		/// <returns></returns>
		public static bool SetPath(string siteName, string appVirtualPath, string vDirVirtualPath, string physicalPath)
		{
			Log.Write("Start");

			var rtn = false;
			
			try
			{
				appVirtualPath = Helper.FixVirtualPath(appVirtualPath);
				vDirVirtualPath = Helper.FixVirtualPath(vDirVirtualPath);

				// Changes are committed only when the directory exists; otherwise false is
				// returned and nothing is written.
				using (var serverManager = new ServerManager())
				{
					var vDir = serverManager.Sites[siteName]?.Applications[appVirtualPath]?.VirtualDirectories[vDirVirtualPath];
					if (vDir != null)
				    {
				        vDir.PhysicalPath = physicalPath;
				        serverManager.CommitChanges();
				        rtn = true;
				    }
				}
            }
			catch (Exception ex)
			{
			    Log.Write(string.Format("Could not set path. Exception: {0}: {1}", ex.GetType().Name, ex.Message));
			}

		    return rtn;
		}

		/// <summary>
		/// Gets the path of the specified virtual (web) directory.
		/// </summary>
		/// <param name="siteName">The site identifier.</param>
		/// <param name="appVirtualPath">The application virtual path.</param>
		/// <param name="vDirVirtualPath">The virtual path of the Internet Information Services (IIS) 7.0 virtual directory.</param>
		/// <returns>Returns a string representing the physical path to the directory.</returns>
		public static string GetPhysicalPath(string siteName, string appVirtualPath, string vDirVirtualPath = "/")
		{
			Log.Write(string.Format("Get physical path for: {0}{1}{2}", siteName, appVirtualPath, vDirVirtualPath));

			var path = string.Empty;

			try
			{
				// Paths are normalised so they match the keys that the applications and virtual
				// directories are stored under.
				appVirtualPath = Helper.FixVirtualPath(appVirtualPath);
				vDirVirtualPath = Helper.FixVirtualPath(vDirVirtualPath);

				using (var serverManager = new ServerManager())
				{
					// A missing site, application or directory leaves the empty string as the
					// result.
					var vDir = serverManager.Sites[siteName]?.Applications[appVirtualPath]?.VirtualDirectories[vDirVirtualPath];
					if (vDir != null)
					{
						path = vDir.PhysicalPath;
					}
				}
			}
			catch (Exception ex)
			{
			    Log.Write(string.Format("Could not get path. Exception: {0}: {1}", ex.GetType().Name, ex.Message));
			}

		    Log.Write(string.Format("Done. Returned: {0}", path));
		    return path;
		}		
	}
}
