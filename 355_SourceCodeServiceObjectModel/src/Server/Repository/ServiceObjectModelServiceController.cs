/*
 * Queries, starts, stops and restarts the Windows service named by Information.ServiceName, on the
 * local machine when the machine name is null and on the named host otherwise. Each method builds
 * a fresh ServiceController, acts only when the current status allows, and then waits for the
 * target status. The wait is in seconds and comes either from Registry.ServiceTimeout or from the
 * caller. Restart with a cluster check asks the coordinator layer for the cluster's servers and
 * restarts each of them in turn.
 */
using System;
using System.ServiceProcess;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Server.Runtime;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SourceCode.ServiceObjectModel.Server.DataStorage;

namespace SourceCode.ServiceObjectModel.Server.Repository
{
	/// <summary>
	/// Service Controller
	/// </summary>
	public class ServiceObjectModelServiceController
	{
		public ServiceObjectModelServiceController()
		{
		
		}
		/// <summary>
		/// Is started
		/// </summary>
		/// <param name="MachineName">Machine name</param>
		/// <returns>is started</returns>
		public static bool IsStarted(string MachineName)
		{
			ServiceController sc;
			if(MachineName==null)
				sc=new ServiceController (Runtime.Service.Information.ServiceName);
			else
				sc=new ServiceController (Runtime.Service.Information.ServiceName,MachineName);

			// StartPending also counts as started, so a service that is still coming up reports
			// true.
			return sc.Status.Equals(ServiceControllerStatus.Running) || sc.Status.Equals(ServiceControllerStatus.StartPending);
		}
		/// <summary>
		/// Stop
		/// </summary>
		/// <param name="MachineName">Machine name</param>
		public static void Stop(string MachineName)
		{
			// The value is read as seconds; WaitForStatus throws if Stopped is not reached within
			// it.
			double timeout = Core.Configuration.Registry.ServiceTimeout();
			ServiceController sc;
			// With a null machine name this targets Information.ServiceName on the local
			// machine.
			if(MachineName==null)
				sc=new ServiceController (Runtime.Service.Information.ServiceName);
			else
				sc=new ServiceController (Runtime.Service.Information.ServiceName, MachineName);
			// Paused or already stopped services are left as they are, so calling Stop then does
			// nothing.
			if(sc.Status.Equals(ServiceControllerStatus.Running) || sc.Status.Equals(ServiceControllerStatus.StartPending))
			{
				sc.Stop();
				sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(timeout));
			}
			sc.Refresh();
		}
		/// <summary>
		/// Start
		/// </summary>
		/// <param name="MachineName">Machine name</param>
		
		public static void Start(string MachineName)
		{
			double timeout = Core.Configuration.Registry.ServiceTimeout();
			ServiceController sc;
			if(MachineName==null)
				sc=new ServiceController (Runtime.Service.Information.ServiceName);
			else
				sc=new ServiceController (Runtime.Service.Information.ServiceName,MachineName);
			// A running or paused service is left alone.
			if(sc.Status.Equals(ServiceControllerStatus.Stopped) || sc.Status.Equals(ServiceControllerStatus.StopPending))
			{
				sc.Start();
				sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(timeout));
			}
			sc.Refresh();
		}
		/// <summary>
		/// Allows for a custom wait time
		/// </summary>
		public static void Start(string MachineName, int WaitTime)
		{
			ServiceController sc;
			if(MachineName==null)
				sc=new ServiceController (Runtime.Service.Information.ServiceName);
			else
				sc=new ServiceController (Runtime.Service.Information.ServiceName,MachineName);
			if(sc.Status.Equals(ServiceControllerStatus.Stopped) || sc.Status.Equals(ServiceControllerStatus.StopPending))
			{
				sc.Start();
				sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(WaitTime));
			}
			sc.Refresh();
		}
		
		/// <summary>
		/// Restart
		/// </summary>
		/// <param name="MachineName">Machine name</param>
		public static void Restart(string MachineName)
		{
			// Stop waits for Stopped first, so Start then sees Stopped and issues the start; if
			// the stop wait throws, Start is never reached.
			ServiceObjectModelServiceController.Stop(MachineName);
			ServiceObjectModelServiceController.Start(MachineName);
		}

		public static void Restart(string MachineName, bool CheckCluster)
		{
			if(CheckCluster)
			{
				ServiceObjectModelCoordinatorLayer l = new ServiceObjectModelCoordinatorLayer();
				try
				{
					l.Open();
					ServiceObjectModelIntegratorCollection col = l.GetClusterServiceObjectModelServers();
					// A non-null entry means the host belongs to the cluster, and then every
					// member is restarted, not only the named one.
					if(col[MachineName]!= null)
					{
						//ok we know the box, now check the cluster
						foreach(ServiceObjectModelIntegrator i in col)
						{
							if(i != null)
							{
								// Each host has its own try block so that one failing node does
								// not stop the rest; errors go only to debug output.
								try
								{
									ServiceObjectModelServiceController.Stop(i.HostName);
									ServiceObjectModelServiceController.Start(i.HostName);
								}
								catch(Exception ex)
								{
									System.Diagnostics.Debug.WriteLine(ex.Message);
								}
							}
						}
					}
					else
					{
						// A host that is not in the cluster list gets the same single-machine
						// restart as when CheckCluster is false.
						ServiceObjectModelServiceController.Stop(MachineName);
						ServiceObjectModelServiceController.Start(MachineName);
					}
				}
				finally
				{
					// Close runs even when Open or a cluster-wide restart throws.
					l.Close();
				}
			}
			else
			{
				ServiceObjectModelServiceController.Stop(MachineName);
				ServiceObjectModelServiceController.Start(MachineName);
			}
		}

		/// <summary>
		/// Get status
		/// </summary>
		/// <param name="MachineName">Machine name</param>
		/// <returns>service controller status</returns>
		public static ServiceControllerStatus GetStatus(string MachineName)
		{
			// An empty name returns Stopped without querying anything, while null queries the
			// local machine.
			if(MachineName!="")
			{
				ServiceController sc;
				if(MachineName==null)
					sc=new ServiceController (Runtime.Service.Information.ServiceName);
				else
					sc=new ServiceController (Runtime.Service.Information.ServiceName,MachineName);
				return sc.Status;
			}
			return ServiceControllerStatus.Stopped;
		}
	}
}
