/*
 * Compares each database of the installation's data structure with the newest version named in the
 * setup's configuration scripts, gathers database errors from the install trace, and shows a pass
 * or failure. OnValidate works out the expected version through GetDesiredVersion, which depends
 * on DataStructure. It then reads the stored version of each database and calls ParseLog. The
 * findings are held in the public DatabaseErrors and WrongVersionDatabases collections, which
 * MyResult reads when drawing its view. Any exception during validation yields a failure result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using System.Xml;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Classes.ProductConfig;
using SourceCode.Install.Common;
using System.IO;

namespace SourceCode.Configuration.Checklist.Tasks
{
	[Task(Name = "DatabaseHealth", Type = TaskType.AutomaticValidateOnly)]
	public class DatabaseHealth : Task
	{
		#region Result

		private sealed class MyResult : Result
		{
			/// <summary>
			/// Base always gets true; the outcome is carried by IsSuccess and IsFailure.
			/// </summary>
			public MyResult(Task parent, bool success)
				: base(parent, true)
			{
				IsSuccess = success;
				IsFailure = !success;
				CanRepair = false;
				CanRepairAll = false;

				Initialize();
			}


			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);
				DatabaseHealth dh = (DatabaseHealth)Parent;
				// In ToolOnly mode the findings come from an earlier install trace, so the
				// creation time of that trace file is shown to date them.
				if (Instances.ToolOnly)
				{
					FileInfo fi = new FileInfo(SC_Trace.FindLastTrace(Instances.SC_Product.SetupDir));
					view.CreateText("Results are based on install done on: " + fi.CreationTime).ForeColor = Color.Blue;
				}

				if (dh.WrongVersionDatabases.Count > 0 || dh.DatabaseErrors.Count > 0)
				{
					view.CreateText(Resources.Line1Fail).ForeColor = Color.OrangeRed;
					view.CreateText(string.Empty);
					if (dh.WrongVersionDatabases.Count > 0)
					{
						view.CreateText("The following databases do not match the expected version:").IsBold = true; ;
						foreach (KeyValuePair<string, Version> database in dh.WrongVersionDatabases)
						{
							view.CreateText("- " + database.Key + ": " + database.Value);
						}

						view.CreateText("Expected database version: " + dh.ExcpectedVersion);
						view.CreateText(string.Empty);
					}

					if (dh.DatabaseErrors.Count > 0)
					{
						view.CreateText("The following database errors were detected:").IsBold = true; ;
						foreach (string dbError in dh.DatabaseErrors)
						{
							view.CreateText("- " + dbError);
						}

						view.CreateText(string.Empty);
					}

					view.CreateText("An error occurred during the database configuration process. Please contact K2 support.").ForeColor = Color.Red;

				}
				else
				{
					view.CreateText(Resources.Line1Pass).ForeColor = Color.Green;
					view.CreateText("No database errors or version discrepancies detected.");
				}
			}
		}
		#endregion

		#region Member Variables
		/// <summary>
		/// Filled lazily by DataStructure, which runs its lookup only while this equals
		/// StructureType.Unknown.
		/// </summary>
		StructureType _dataStructure;
		/// <summary>
		/// Public so MyResult can read them; OnValidate replaces both with new empty instances at
		/// the start of each run.
		/// </summary>
		public System.Collections.Generic.List<string> DatabaseErrors = new System.Collections.Generic.List<string>();
		public System.Collections.Generic.Dictionary<string, Version> WrongVersionDatabases = new Dictionary<string, Version>();
		#endregion
		#region Properties
		public StructureType DataStructure
		{
			get
			{
				// Reads the host server's Guid setting and takes the structure type of the first
				// data structure holding a database whose DbGuid or AltGuid matches it, ignoring
				// case. Any exception is swallowed and the field stays Unknown, so the next read
				// queries again.
				if (_dataStructure == StructureType.Unknown)
				{
					try
					{
						//Get config DB host server GUID
						string hostServerGuid = DBQuery.RunQuery(
							"SELECT Value FROM [HostServer].[HostServerSetting] WHERE Name='Guid'",
							Instances.ConfigVariables["[HOSTSERVERCONNECTIONSTRING]"],
							true).FirstResult;
						foreach (CfgDataStructure cfgStructure in Instances.SC_Product.DataModel.DataStructures)
						{
							// Set on a match so the outer loop also stops at the first matching
							// structure.
							bool allDbsChecked = false;
							foreach (CfgDatabaseInfo db in cfgStructure.Databases)
							{
								if (db.DbGuid.Equals(hostServerGuid, StringComparison.OrdinalIgnoreCase) || db.AltGuid.Equals(hostServerGuid, StringComparison.OrdinalIgnoreCase))
								{
									_dataStructure = cfgStructure.StructureType;
									allDbsChecked = true;
									break;
								}
							}
							if (allDbsChecked)
							{
								break;
							}
						}
					}
					catch (Exception)
					{
					}
				}
				// Applied on every read. A CALRELIO structure is reported as Lite unless the
				// license type is Runtime.
				if (!Instances.SC_Product.LicenseType.Equals(Helper.GetStringValue(LicenseType.Runtime)) && _dataStructure == StructureType.K2)
				{
					// After this change the field equals neither Unknown nor K2, so later reads
					// return Lite without a new query.
					_dataStructure = StructureType.Lite;
				}
				return _dataStructure;
			}
		}
		#endregion

		/// <summary>
		/// Scans the top-level folders of Configuration\Scripts and uses the one with the largest
		/// positive integer name: with folders 3, 12 and Backup it loads 12\Script.12.config. With
		/// no numeric folder the path becomes Script.0.config relative to the working directory,
		/// and any load error reaches the caller as an exception.
		/// </summary>
		public Version GetDesiredVersion(string installDir)
		{
			int highestRollbackDir = 0;
			String highestRollbackFile = String.Empty;

			foreach (string rollbackDir in Directory.GetDirectories(Path.Combine(installDir, "Configuration\\Scripts"), "*", SearchOption.TopDirectoryOnly))
			{
				// Strips the parent path and any leftover backslash to leave the bare folder name.
				string dir = rollbackDir.Replace(Path.GetDirectoryName(rollbackDir), string.Empty).Trim('\\');
				int dirNum = -1;
				if (int.TryParse(dir, out dirNum) && dirNum > highestRollbackDir)
				{
					highestRollbackFile = rollbackDir;
					highestRollbackDir = dirNum;
				}
			}

			XmlDocument configScript = new XmlDocument();
			configScript.Load(Path.Combine(highestRollbackFile, "Script." + highestRollbackDir + ".config"));
			Version desiredVersion = new Version(0, 0, 0, 0);
			// Visits every release under the structure whose type attribute equals the
			// DataStructure name and keeps the highest version seen.
			foreach (XmlNode releaseNode in configScript.SelectNodes("//structure[@type='" + this.DataStructure + "']//release"))
			{
				Version dbVersion = new Version(0, 0, 0, 0);
				if (releaseNode.Attributes["completeVersion"] != null)
				{
					dbVersion = new Version(releaseNode.Attributes["completeVersion"].Value);
				}
				else if (releaseNode.Attributes["version"].Value != "100.0.0.0")
				{
					dbVersion = new Version(releaseNode.Attributes["version"].Value);
				}
				if (dbVersion > desiredVersion)
				{
					desiredVersion = dbVersion;
				}	
			}

			return desiredVersion;
		}

		public System.Version ExcpectedVersion = null;

		protected override void OnRepair()
		{
			SC_Trace.Write("No repair for DatabaseHealth");
		}

		protected override void OnValidate()
		{
			SC_Trace.Write("Start Validate DatabaseHealth");
			try
			{
				DatabaseErrors = new List<string>();
				WrongVersionDatabases = new Dictionary<string, Version>();
				ExcpectedVersion = GetDesiredVersion(Instances.SC_Product.SetupDir);
				SC_Trace.Write("Expected version: {0}", ExcpectedVersion);
				if (Instances.SC_Product.LicenseType.Equals(Helper.GetStringValue(LicenseType.SmartForms)))
				{	// SmartForms validation ignores build numer
					ExcpectedVersion = new Version(ExcpectedVersion.Major, ExcpectedVersion.Minor, ExcpectedVersion.Build, 0);
				}
				foreach (CfgDatabaseInfo db in Instances.SC_Product.DataModel.DataStructures[this.DataStructure].Databases)
				{
					string dbConnetionstring = Instances.ConfigVariables[db.MainConnection.ConnectionStringToken];
					SC_Trace.Write("Checking DB", db.Name);
					string versionVariable = "VERSION";
					if (Instances.SC_Product.LicenseType.Equals(Helper.GetStringValue(LicenseType.SmartForms)))
					{
						versionVariable = "SF_VERSION";
					}
					// The stored value must parse as a Version; a missing or malformed value
					// throws and turns the whole check into a failure.
					Version dbVersion = new Version(DBQuery.RunQuery(
						string.Format("SELECT Value FROM _Setting WHERE Name='{0}'", versionVariable),
						dbConnetionstring,
						true)
						.FirstResult);
					SC_Trace.Write("Found version: {0}", dbVersion.ToString());
					// Only lower versions are recorded; a database newer than expected passes.
					if (dbVersion < ExcpectedVersion)
					{
						WrongVersionDatabases.Add(db.Name, dbVersion);
						SC_Trace.Write("Added wrong version");
					}
				}
				ParseLog();
				new MyResult(this, DatabaseErrors.Count == 0 && WrongVersionDatabases.Count == 0);
			}
			catch (Exception ex)
			{
				SC_Trace.Write("Could not validate properly: {0}", ex.ToString());
				new MyResult(this, false);
			}

			SC_Trace.WriteUnindent("End Validate DatabaseHealth");
		}

		/// <summary>
		/// In ToolOnly mode the last trace file in the setup folder is parsed first, so the logged
		/// errors come from that install. Only SQL exceptions and missing script files are kept;
		/// other logged errors are ignored.
		/// </summary>
		private void ParseLog()
		{
			if (Instances.ToolOnly)
			{
				SC_Trace.ParseTrace(SC_Trace.FindLastTrace(Instances.SC_Product.SetupDir));
			}

			if (SC_Trace.HasLoggedError)
			{
				foreach (string error in SC_Trace.LoggedErrors)
				{
					if(error.Contains("SqlException.Number"))
					{
						// 12 is the length of " Exception: ", so only the text after that marker
						// is kept.
						DatabaseErrors.Add(error.Substring(error.IndexOf(" Exception: ")+ 12).Trim());
					}
					else if (error.Contains("Script file not found:"))
					{
						// Cuts the message at a fixed offset from the " Logged Error: : " marker
						// and trims the rest.
						DatabaseErrors.Add(error.Substring(error.IndexOf(" Logged Error: : ")+ 14).Trim());
					}
				}
			}
		}
	}	
}
