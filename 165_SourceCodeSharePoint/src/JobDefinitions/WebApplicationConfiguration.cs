/*
 * A one-time timer job that adds or removes two SafeControl entries in the web.config of each IIS
 * zone of a web application. AddSafeControls or RemoveSafeControls first deletes any job of the
 * same name on that web application. It then creates a job with the remove flag set and schedules
 * it to run once now. When the timer service runs it, Execute edits each zone's file as raw XML
 * and saves only if something changed. A failure in one zone is logged and the remaining zones
 * still run.
 */
using System;
using System.Configuration;
using System.Xml;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint.JobDefinitions
{
	public class WebApplicationConfiguration : SPJobDefinition
	{
		#region Constructors and Methods

		/// <summary>
		/// The timer service rebuilds persisted jobs through this parameterless constructor.
		/// </summary>
		public WebApplicationConfiguration()
		{
		}

		/// <summary>
		/// uniqueID serves as the job name given to the base and as the persisted id used in the
		/// title. The job is bound to no server and takes no lock.
		/// </summary>
		public WebApplicationConfiguration(SPWebApplication webApp, string uniqueID, bool remove)
			:base(uniqueID, webApp, null, SPJobLockType.None)
		{
			_uniqueId = uniqueID;
			_remove = remove;
		}

		#endregion

		#region Public Properties

		// We need to persist the unique id given through the constructor.
		[Persisted]
		private string _uniqueId = String.Empty;

		/// <summary>
		/// Decides in Execute whether entries are removed or added. It is persisted so the run sees
		/// the value set when the job was scheduled.
		/// </summary>
		[Persisted]
		private bool _remove = false;

		#endregion

		#region Methods

		#region Execute Job Definition

		public override void Execute(Guid targetInstanceId)
		{
			// With no IIS settings there is no zone, and so no web.config to edit.
			if (this.WebApplication.IisSettings.Count.Equals(0))
			{
				throw new Exception("There is a problem retrieving the current web application's IIS settings which could indicate a problem with the web application. Please contact your SharePoint Farm Administrator");
			}

			foreach (SPUrlZone zone in this.WebApplication.IisSettings.Keys)
			{
				System.Configuration.Configuration webConfig = WebConfigModification.GetWebConfiguration(this.WebApplication, zone);

				try
				{
					string path = webConfig.FilePath;

					if (_remove)
					{
						RemoveApplicationPagesSafeControl(path);
					}
					else
					{
						ApplyApplicationPagesSafeControl(path);
					}
				}
				catch (Exception exInner)
				{
					// The error is caught per zone, so one failing web.config does not stop the
					// other zones.
					using (Logger logger = new Logger())
						logger.LogError(LogSourceTypes.K2SharePoint, "Error in CALRELIO Web Application Configuration - WebConfigModification: " + exInner.Message);
				}
				finally
				{
					webConfig = null;
				}
			}
		}

		#endregion
		#region Modify web.config
		/// <summary>
		/// Each namespace is handled by its own call, so the file is loaded and possibly saved
		/// twice.
		/// </summary>
		private void ApplyApplicationPagesSafeControl(string path)
		{
			ApplyApplicationPagesSafeControlWithNameSpace(path, "SourceCode.SharePoint.ApplicationPages");
			ApplyApplicationPagesSafeControlWithNameSpace(path, "SourceCode.SharePoint.ApplicationPages.WebControls");
		}

		private void ApplyApplicationPagesSafeControlWithNameSpace(string path, string nameSpace)
		{
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, external resources referenced by the file are not fetched while
			// loading.
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(path);

			XmlNode currentNode = null;
			// Matches only an entry with this exact assembly, namespace, wildcard type name and
			// Safe='True'. An existing entry that differs in any of these is not found, so a
			// second entry is appended.
			string safeControlExists = @"/configuration/SharePoint/SafeControls/SafeControl[@Assembly='SourceCode.SharePoint.ApplicationPages, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d']" +
				 @"[@Namespace='" + nameSpace + @"'][@TypeName='*'][@Safe='True']";
			XmlNode safeControlNode = xmlDocument.SelectSingleNode(safeControlExists);
			bool update = false;

			if (safeControlNode == null)
			{
				// Add Safe Control
				currentNode = xmlDocument.SelectSingleNode(@"/configuration/SharePoint/SafeControls");

				XmlElement newElement = xmlDocument.CreateElement("SafeControl");

				newElement.SetAttribute("Assembly", "SourceCode.SharePoint.ApplicationPages, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d");
				newElement.SetAttribute("Namespace", nameSpace);
				newElement.SetAttribute("TypeName", "*");
				newElement.SetAttribute("Safe", "True");

				currentNode.AppendChild(newElement);
				update = true;
			}

			// If web.config needs to be updated then save.
			if (update)
			{
				xmlDocument.Save(path);
			}
			xmlDocument = null;
		}

		/// <summary>
		/// Removes only entries that match all four attributes, for both namespaces in one load. It
		/// saves once, and only if at least one entry was removed.
		/// </summary>
		private void RemoveApplicationPagesSafeControl(string path)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(path);

			XmlNode currentNode = null;
			
			bool update = false;
			foreach (string nameSpace in new string[] { "SourceCode.SharePoint.ApplicationPages", "SourceCode.SharePoint.ApplicationPages.WebControls" })
			{
				string safeControlExists = @"/configuration/SharePoint/SafeControls/SafeControl[@Assembly='SourceCode.SharePoint.ApplicationPages, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d']" +
					 @"[@Namespace='" + nameSpace + @"'][@TypeName='*'][@Safe='True']";
				XmlNode safeControlNode = xmlDocument.SelectSingleNode(safeControlExists);

				if (safeControlNode != null)
				{
					// Remove Safe Control
					currentNode = xmlDocument.SelectSingleNode(@"/configuration/SharePoint/SafeControls");
					currentNode.RemoveChild(safeControlNode);
					update = true;
				}
			}

			// If web.config needs to be updated then save.
			if (update)
			{
				xmlDocument.Save(path);
			}
			xmlDocument = null;
		}
		#endregion
		#region Submit Job

		/// <summary>
		/// Schedules one run at the current local time and puts the unique id in the title. Update
		/// persists the job so the timer service can pick it up.
		/// </summary>
		private void SubmitJob()
		{
			this.Schedule = new SPOneTimeSchedule(DateTime.Now);

			this.Title = "CALRELIO Web Application Configuration - Update web config (" + _uniqueId + ")";

			this.Update();
		}

		#endregion

		#region Static Methods - Public

		/// <summary>
		/// Deleting a job of the same name first leaves only the new job pending, whether the
		/// earlier one was an add or a remove job.
		/// </summary>
		public static void AddSafeControls(SPWebApplication spWebApp, string jobName)
		{
			//delete existing jobs
			DeleteExistingJob(spWebApp, jobName);

			WebApplicationConfiguration hostedInstance = new WebApplicationConfiguration(spWebApp, jobName, false);
			hostedInstance.SubmitJob();
		}

		public static void RemoveSafeControls(SPWebApplication spWebApp, string jobName)
		{
			//delete existing jobs
			DeleteExistingJob(spWebApp, jobName);

			WebApplicationConfiguration hostedInstance = new WebApplicationConfiguration(spWebApp, jobName, true);
			hostedInstance.SubmitJob();
		}
		#endregion

		#region Static Methods - Private

		/// <summary>
		/// Job names match ignoring case, and a job is deleted only when it belongs to this same
		/// web application.
		/// </summary>
		private static void DeleteExistingJob(SPWebApplication spWebApp, string jobName)
		{
			foreach (SPJobDefinition job in spWebApp.JobDefinitions)
			{
				if (job.Name.Equals(jobName, StringComparison.InvariantCultureIgnoreCase))
				{
					if (spWebApp.Id.Equals(job.WebApplication.Id))
					{
						job.Delete();
					}
				}
			}
		}

		#endregion

		#endregion
	}
}
