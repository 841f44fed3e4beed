/*
 * Edits .NET Framework machine.config files during install. On a 64-bit process,
 * UpdateMachineConfig copies one DbProviderFactories entry from the file returned for the false
 * flag into the one returned for true, for the Net40 pair and, if a further config file exists,
 * the Net40Full pair. Then, on any architecture, it strips the sourcecode.configuration element
 * and its configSections declaration. The four fields carry loaded documents from
 * FixMachineConfig64 into CopyNode.
 */
namespace SourceCode.Install.Package.Actions.K2
{
	using System;
	using System.Collections.Generic;
	using System.Web;
	using System.Xml;

	using SourceCode.Install.SQL;
	using SourceCode.Install.VariableStore;
	using SourceCode.Install.Windows;
	using SourceCode.Install.Package.Targets;

	using SourceCode.Install.Logging;
	using System.Threading;
	using SourceCode.Install.Package.Actions;
	using SourceCode.Authorization.Interfaces;
	using SourceCode.Install.IO;
	using System.Management.Automation;
	using SourceCode.Authorization.Client;

	public class EnsureMachineConfigEntries : SimpleAction
	{
		/// <summary>
		/// The s fields are the copy source and the t fields the target; they are only loaded while
		/// FixMachineConfig64 runs, and CopyNode relies on that.
		/// </summary>
		XmlNode sRoot;
		XmlNode tRoot;
		XmlDocument sDoc = new XmlDocument();
		XmlDocument tDoc = new XmlDocument();

		public override bool Execute()
		{
			this.UpdateMachineConfig(IntPtr.Size == 8);
			return true;
		}

		private static void CleanupMachineConfig()
		{
			var files = new List<string>
			{
				DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.Net40, false),
				DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.Net40Full, false)
			};

			// The files for the true flag are added only in a 64-bit process, so a 32-bit run
			// cleans two files and a 64-bit run four.
			if (IntPtr.Size == 8)
			{
				files.Add(DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.Net40, true));
				files.Add(DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.Net40Full, true));
			}

			CleanupMachineConfig(files);
		}

		private static void CleanupMachineConfig(List<string> files)
		{
			foreach (var file in files)
			{
				var doc = new XmlDocument();
				doc.Load(file);
				var success = false;
				try
				{
					var config = doc.SelectSingleNode("/configuration/sourcecode.configuration");

					if (config != null)
					{
						config.ParentNode.RemoveChild(config);
					}

					var section = doc.SelectSingleNode("/configuration/configSections/section[@name='sourcecode.configuration']");

					if (section != null)
					{
						section.ParentNode.RemoveChild(section);
					}

					doc.Save(file);
					success = true;
				}
				catch (Exception ex)
				{
					Log.Write("Exception caught while trying to remove entries in the machine config. File: {0}. Exception: {1}", file, ex.Message);
				}
				// success stays false when selection, removal or saving threw, so that file gets a
				// warning and the loop continues with the next file.
				if (!success)
				{
					Log.WriteWarning(@"Some nodes in Machine.Config may not have been removed. File: {0}", file);
				}
			}
		}

		private void CopyNode(string childNode, string parentNode)
		{
			Log.WriteIndent("Copy Node Start");

			Log.Write("parentNode:{0}", parentNode);
			Log.Write("childNode:{0}", childNode);

			var copyElm = sRoot.SelectSingleNode(childNode);
			if (copyElm != null)
			{
				// An existing copy in the target is removed first, so repeated runs replace the
				// entry instead of adding a duplicate.
				var delElm = tRoot.SelectSingleNode(childNode);
				if (delElm != null)
				{
					delElm.ParentNode.RemoveChild(delElm);
				}

				var tElm = tRoot.SelectSingleNode(parentNode);
				// ImportNode with deep set to true copies the node and its children into tDoc,
				// which is needed before appending a node from another document. If parentNode is
				// absent from the target, AppendChild on null throws and FixMachineConfig64
				// catches it.
				var newNode = tDoc.ImportNode(copyElm, true);
				Log.Write("Imported node: {0}", newNode.InnerXml);
				tElm.AppendChild(newNode);
			}
			else
			{
				Log.Write("Child Node not found.");
			}

			Log.WriteUnindent("Copy Node End");
		}

		private bool FixMachineConfig64(string frameworkSource, string frameworkTarget)
		{
			Log.WriteIndent("Start Fix Machine Config 64");

			Log.Write("Source: {0}, Target: {1}", frameworkSource, frameworkTarget);

			var result = true;

			try
			{
				// The finally block nulls both documents, so every call after the first creates
				// fresh ones here.
				if (sDoc == null || tDoc == null)
				{
					sDoc = new XmlDocument();
					tDoc = new XmlDocument();
				}

				sDoc.Load(frameworkSource);
				tDoc.Load(frameworkTarget);

				sRoot = sDoc.DocumentElement;
				tRoot = tDoc.DocumentElement;

				CopyNode("/configuration/system.data/DbProviderFactories/add[@name='K2 SmartObjects Data Provider']", "/configuration/system.data/DbProviderFactories");

				// Saving is tried up to three times with a five-second wait between tries; the
				// first success breaks out, and if all three fail the loop ends without setting
				// result to false.
				for (var counter = 0; counter < 3; counter++)
				{
					try
					{
						tDoc.Save(frameworkTarget);

						Log.Write("64 and 32 bit machine.config synchronised successfully.");
						break;
					}
					catch
					{
						Log.Write("Could not write changes to the machine.config. Retrying in 5 seconds.");

						Thread.Sleep(5000);
					}
				}
			}
			catch (Exception e)
			{
				result = false;
				Log.WriteWarning("Could not write changes to the 64 bit machine.config. " + e.Message);
				Log.WriteWarning(e.StackTrace);
				Log.Write("Synchronise the 32 and 64 bit machine.configs manually.");
			}
			finally
			{
				sRoot = null;
				tRoot = null;
				sDoc = null;
				tDoc = null;
			}

			Log.WriteUnindent("End Fix Machine Config 64");

			return result;
		}

		private void UpdateMachineConfig(bool is64bit)
		{
			if (is64bit)
			{
				var source = DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.Net40, false);
				var target = DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.Net40, true);

				FixMachineConfig64(source, target);

				// Whether this file exists under SYSTEMROOT decides if the Net40Full pair is
				// synced as well.
				var dotnet4x64 = System.IO.Path.Combine(VariableStore.Store.GetVariable("[SYSTEMROOT]"), @"Microsoft.NET\Framework\v4.0.30319\CONFIG\machine.config");

				if (System.IO.File.Exists(dotnet4x64))
				{
					Log.Write("Updating .Net 4 x64 machine.config.");

					var source2 = DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.Net40Full, false);
					var target2 = DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.Net40Full, true);

					FixMachineConfig64(source2, target2);
				}
			}

			//Do this regardless of the architecture
			CleanupMachineConfig();
		}

		public override bool Populate(Target target)
		{
			return true;
		}
	}
}
