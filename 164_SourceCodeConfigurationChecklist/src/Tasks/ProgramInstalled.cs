/*
 * Checks whether a program identified by configured name parts is installed, with its settings
 * read from task XML. OnLoad copies the element's attributes into properties; OnValidate splits
 * the name parts on spaces, asks InstallChecker, and records the answer in MyResult. MyResult then
 * shows an information note, a pass, or a warning with download help. Repair only runs validation
 * again.
 */
using System;

using System.Xml;

using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;

using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common;

using SourceCode.Configuration.Checklist.Properties;
using System.Drawing;
using System.ServiceProcess;
using System.Windows.Forms;

namespace SourceCode.Configuration.Checklist.Tasks
{
	[Task(Name = "ProgramInstalled", Type = TaskType.AutomaticValidateOnly)]
	internal class ProgramInstalled : Task
	{
		#region MyResult

		public class MyResult : Result
		{
			/// <summary>
			/// An information task sets only IsInformation and does not look at success; otherwise
			/// a missing program gives a warning rather than a failure.
			/// </summary>
			public MyResult(Task parent, bool success)
				: base(parent, true) //always run this one, else we need to recode some parts
			{

				//if this task should not be failures, we'll obviously cause some trouble here.
				if (((ProgramInstalled)Parent).IsInformationTask)
				{
					IsInformation = true;
				}
				else
				{
					IsWarning = !success;
					IsSuccess = success;
				}
				CanRepair = false;
				CanRepairAll = false;

				Initialize();
			}

			public override void GenerateView(IDataView view)
			{
				ProgramInstalled checkProduct = (ProgramInstalled)Parent;
				base.GenerateView(view);

				//we don't want to allow installers in the configuration tool
				CanRepair = false;
				if (IsInformation)
				{
					view.CreateText(Resources.Line1Information).ForeColor = Color.Blue;
					view.CreateText(string.Format(TaskResources.ProgramInstalled_Information, checkProduct.Information));
					// The download note and link appear only when their attributes were given; the
					// link needs both URL and text.
					if (!string.IsNullOrEmpty(checkProduct.DownloadNote))
					{
						view.CreateText(string.Format(TaskResources.ProgramInstalled_Download, checkProduct.DownloadNote));
					}
					if (!string.IsNullOrEmpty(checkProduct.DownloadURL) && !string.IsNullOrEmpty(checkProduct.DownloadURLText))
					{
						view.CreateLink(string.Format(TaskResources.ProgramInstalled_DownloadLink, checkProduct.DownloadURL),
							 string.Format(TaskResources.ProgramInstalled_DownloadLinkText, checkProduct.DownloadURLText));
					}
				}
				else if (IsSuccess)
				{
					view.CreateText(Resources.Line1Pass).ForeColor = Color.Green;
					view.CreateText(string.Format(TaskResources.ProgramInstalled_Success, checkProduct.NameParts));
				}
				else
				{
					// Every note and the link are written here even when empty, since
					// string.Format renders a null argument as an empty string.
					view.CreateText(Resources.Line1Fail).ForeColor = Color.Red;
					view.CreateText(string.Format(TaskResources.ProgramInstalled_Failure, checkProduct.NameParts));
					view.CreateText(string.Format(TaskResources.ProgramInstalled_FailureNote, checkProduct.FailureNote));
					view.CreateText(string.Format(TaskResources.ProgramInstalled_Download, checkProduct.DownloadNote));
					view.CreateLink(string.Format(TaskResources.ProgramInstalled_DownloadLink, checkProduct.DownloadURL),
						 string.Format(TaskResources.ProgramInstalled_DownloadLinkText, checkProduct.DownloadURLText));
				}
			}
		}

		#endregion

		#region Field Properties

		public string NameParts { get; private set; }
		public string OSVersion { get; private set; }
		public string FailureNote { get; private set; }
		public string DownloadURL { get; set; }
		public string DownloadURLText { get; set; }
		public string DownloadNote { get; private set; }
		public bool IsInformationTask { get; private set; }
		public string Information { get; private set; }

		#endregion

		protected override void OnValidate()
		{
			SC_Trace.WriteIndent("Start program installed valid with nameparts: {0}.", NameParts);
			bool success = false;
			try
			{

				// "SQL Server Native" becomes three parts; if the nameparts attribute was absent,
				// Split throws on null and the catch records a negative result.
				success = InstallChecker.IsProductInstalledfromNamePart(NameParts.Split(' '), false, false);
				SC_Trace.Write("Product with nameparts '{0}' is installed: '{1}'.", NameParts, success.ToString());
				new MyResult(this, success);

			}
			catch (Exception ex)
			{
				SC_Trace.Write("Error occurred trying to see if product '{0}' is installed.", NameParts);
				SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
				new MyResult(this, false);

			}
			SC_Trace.WriteUnindent("Done validating if prog");
		}

		protected override void OnRepair()
		{
			// No installer is run; repair just repeats the check.
			Validate();
		}

		/// <summary>
		/// Each attribute is optional; a missing one leaves its property as it was, null on first
		/// load.
		/// </summary>
		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);


			XmlAttribute xNameParts = element.SelectSingleNode("@nameparts") as XmlAttribute;
			if (xNameParts != null)
			{
				NameParts = xNameParts.Value;
			}

			XmlAttribute x = element.SelectSingleNode("@failurenote") as XmlAttribute;
			if (x != null)
			{
				FailureNote = x.Value;
			}
			XmlAttribute downloadx = element.SelectSingleNode("@downloadnote") as XmlAttribute;
			if (downloadx != null)
			{
				DownloadNote = downloadx.Value;
			}
			XmlAttribute downloadlink = element.SelectSingleNode("@downloadlink") as XmlAttribute;
			if (downloadlink != null)
			{
				DownloadURL = downloadlink.Value;
			}
			XmlAttribute linktextx = element.SelectSingleNode("@downloadlinktext") as XmlAttribute;
			if (linktextx != null)
			{
				DownloadURLText = linktextx.Value;
			}
			XmlAttribute isInfoTask = element.SelectSingleNode("@isInfoTask") as XmlAttribute;
			if (isInfoTask != null)
			{
				try
				{
					// Convert.ToBoolean takes true or false in any case with surrounding spaces;
					// any other text throws and is read as false.
					IsInformationTask = Convert.ToBoolean(isInfoTask.Value);
				}
				catch
				{
					IsInformationTask = false;
				}
			}

			XmlAttribute informationx = element.SelectSingleNode("@information") as XmlAttribute;
			if (informationx != null)
			{
				Information = informationx.Value;
			}



		}
	}
}
