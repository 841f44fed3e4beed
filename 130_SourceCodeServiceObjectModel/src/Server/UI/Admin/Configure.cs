/*
 * Static entry points for the admin UI: one upgrades the database when the installed version is
 * behind, one obtains a server integrator and falls back to the server settings dialog when none
 * is available, and the rest open modal settings dialogs and pass back their results. Every method
 * that uses a coordinator layer opens it, queries it and closes it again before returning, so no
 * connection outlives a call.
 */
namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using SourceCode.ServiceObjectModel.Core.Configuration;
	using SourceCode.ServiceObjectModel.Core.Reporting;
	using SourceCode.ServiceObjectModel.Server.DataStorage;
	using EventLog = SourceCode.ServiceObjectModel.Core.Reporting.EventLog;

    public class Configure
		{
			/// <summary>
			/// Acts only when the installed database version is lower than the version the
			/// framework expects. It then asks for the server integrator, runs the updater
			/// executable from the component repository folder and records the expected version
			/// only when the updater exits with code 0. A nonzero exit code throws, but the outer
			/// catch writes that and any other exception to the event log, so callers never see a
			/// failure. If no integrator is returned, nothing is updated.
			/// </summary>
			public static void CheckForUpdates()
			{
				if (Framework.GetInstalledDatabaseVersion() < Framework.GetDatabaseVersion())
				{
					ServiceObjectModelCoordinatorLayer _CoordinatorLayer = new ServiceObjectModelCoordinatorLayer();
					try
					{
						_CoordinatorLayer.Open();
						try
						{
							ServiceObjectModelIntegrator _ServerIntegrator = _CoordinatorLayer.GetServiceObjectModelServer(true);

							if (_ServerIntegrator != null)
							{
								Process _Process = Process.Start(Path.Combine(Registry.ComponentRepository(), "SourceCode.ServiceObjectModel.ServiceObjectModelUpdater.exe"));
								// Blocking here is what makes ExitCode readable and keeps the
								// version from being recorded before the updater has finished.
								_Process.WaitForExit();

								if (_Process.ExitCode == 0)
								{
									_ServerIntegrator.FrameworkConfig.SetCurrentVersion(Framework.GetDatabaseVersion().ToString());
								}
								else
								{
									throw new Exception("Database update cancelled, because of critical errors!");
								}
							}
						}
						finally
						{
							// Runs before the outer catch logs, so the coordinator layer is closed
							// even when the update fails.
							_CoordinatorLayer.Close();
							_CoordinatorLayer = null;
						}

					}
					catch(Exception ex)
					{
						EventLog.WriteEvent(ex.Message);
					}
				}
			}

			public Configure()
			{
			}
			/// <summary>
			/// If the integrator comes back null or the first attempt throws, the layer is closed,
			/// the server settings dialog is shown so the user can configure a server, and one more
			/// attempt is made. A second null is returned as null. An exception thrown during the
			/// retry inside the catch reaches the caller after the finally block closes the layer.
			/// </summary>
			public static ServiceObjectModelIntegrator GetiNetServer()
			{
				ServiceObjectModelIntegrator _ServerIntegrator = null;
				ServiceObjectModelCoordinatorLayer _CoordinatorLayer = new ServiceObjectModelCoordinatorLayer();
				try
				{
					_CoordinatorLayer.Open();
					_ServerIntegrator = _CoordinatorLayer.GetServiceObjectModelServer(true);

					if (_ServerIntegrator == null)
					{
						_CoordinatorLayer.Close();

						AdministrateServer();
						_CoordinatorLayer.Open();
						_ServerIntegrator = _CoordinatorLayer.GetServiceObjectModelServer(true);
					}
				}
				catch
				{
					_CoordinatorLayer.Close();

					AdministrateServer();
					_CoordinatorLayer.Open();
					_ServerIntegrator = _CoordinatorLayer.GetServiceObjectModelServer(true);
				}
				finally
				{
					_CoordinatorLayer.Close();
				}
		
				return _ServerIntegrator;
			}

			/// <summary>
			/// Any exception from the dialog is swallowed without logging.
			/// </summary>
			public static void AdministrateServer()
			{
				try
				{
					SourceCode.ServiceObjectModel.Server.UI.Admin.frmiNetIntegratorServer f = new SourceCode.ServiceObjectModel.Server.UI.Admin.frmiNetIntegratorServer();
					f.ShowDialog();
				}
				catch{}
			}
			/// <summary>
			/// Unlike AdministrateServer, a failure here is written to the event log.
			/// </summary>
			public static void AdministrateSmartObjectService()
			{

                try
                {
                    UI.Admin.frmBPSettings f = new UI.Admin.frmBPSettings();
                    f.ShowDialog();
                }
                catch (Exception ex)
                {
                    EventLog.WriteEvent(ex.Message);
                }
			}
			public static void AdministrateSmartObjectSettings()
				{

					try
					{
						UI.Admin.frmSOSettings f = new UI.Admin.frmSOSettings();
						f.ShowDialog();
					}
					catch (Exception ex)
					{
						EventLog.WriteEvent(ex.Message);
					}
				}

			/// <summary>
			/// Opens the destination explorer with no integrator and with returning a destination
			/// turned off. The result is whatever modified flag the dialog sets.
			/// </summary>
			public static bool AdministrateDestinations()
			{
                UI.Admin.frmDestinationExplorer f = new UI.Admin.frmDestinationExplorer();
							
				f.iNetIntegrator = null;
				f.AllowGetDestination = false;
                f.ShowDialog();
			
				return f.bModified;
			}

            /// <summary>
            /// Preselects intDestinationId and returns the selected id only when the dialog closes
            /// with OK and returning is allowed. For example, OK with bAllowReturnDestination false
            /// returns 0, and Cancel always returns 0.
            /// </summary>
            public static int AdministrateDestinations(ServiceObjectModelIntegrator iNetIntegrator, bool bAllowReturnDestination, int intDestinationId)
            {
                UI.Admin.frmDestinationExplorer f = new UI.Admin.frmDestinationExplorer();

                f.iNetIntegrator = iNetIntegrator;
                f.AllowGetDestination = bAllowReturnDestination;
                f.SelectedDestinationId = intDestinationId;
                if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (bAllowReturnDestination)
                    {
                        return Convert.ToInt32(f.SelectedDestinationId);
                    }
                    else
                        return 0;
                }
                return 0;
            }
		}
}
