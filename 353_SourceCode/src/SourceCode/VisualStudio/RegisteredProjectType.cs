using System;
using System.IO;
using Microsoft.Win32;

namespace SourceCode.VisualStudio
{
	/// <summary>
	/// A project type as Visual Studio registers it under its registry root's Projects key, with the folders that hold
	/// its project and item templates.
	/// </summary>
	internal class RegisteredProjectType
	{
		private RegisteredProjectType(string projectTemplatesDir, string projectItemTemplatesDir, string wizardTemplatesDir)
		{
			ProjectTemplatesDir = projectTemplatesDir ?? string.Empty;
			ProjectItemTemplatesDir = projectItemTemplatesDir ?? string.Empty;
			WizardTemplatesDirValue = wizardTemplatesDir ?? string.Empty;
		}

		public string ProjectTemplatesDir { get; }

		public string ProjectItemTemplatesDir { get; }

		public string WizardTemplatesDirValue { get; }

		/// <summary>
		/// The first of the project types that the IDE has registered; a type that is not registered has empty folders.
		/// </summary>
		public static RegisteredProjectType CreateRegisteredProjectType(EnvDTE.DTE dte, Guid[] projectTypes)
		{
			foreach (Guid projectType in projectTypes)
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(dte.RegistryRoot + @"\Projects\" + projectType.ToString("B")))
				{
					if (key != null)
						return new RegisteredProjectType(key.GetValue("ProjectTemplatesDir") as string,
							key.GetValue("ItemTemplatesDir") as string, key.GetValue("WizardTemplatesDir") as string);
				}
			}
			return new RegisteredProjectType(null, null, null);
		}

		/// <summary>
		/// The full path of a template file found in the project (or item) templates folder or below it, or null.
		/// </summary>
		public string GetVsTemplateFile(string templateFile, bool isProjectTemplate)
		{
			string dir = isProjectTemplate ? ProjectTemplatesDir : ProjectItemTemplatesDir;
			if (dir.Length == 0 || !Directory.Exists(dir))
				return null;
			string[] found = Directory.GetFiles(dir, templateFile, SearchOption.AllDirectories);
			return found.Length > 0 ? found[0] : null;
		}
	}
}
