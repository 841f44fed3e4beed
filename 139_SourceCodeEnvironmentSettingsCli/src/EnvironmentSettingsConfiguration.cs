/*
 * Builds and caches the local application data folder as LocalApplicationData, then company, then
 * product, taking both names from the executing assembly's attributes.
 */
namespace SourceCode.EnvironmentSettings.Client
{
	using System.IO;
	using System.Reflection;

	public class EnvironmentSettingsConfiguration
	{
		static string _localApplicationDataPath;

		public static string LocalApplicationDataPath
		{
			get
			{
				// Computed on first read and kept in a static field for later reads.
				if (string.IsNullOrEmpty(_localApplicationDataPath))
				{
					_localApplicationDataPath = GetLocalApplicationDataPath();
				}
				return _localApplicationDataPath;
			}
		}

		static string GetLocalApplicationDataPath()
		{
			// A missing company or product attribute leaves an empty string, and Path.Combine with
			// an empty part returns the other part unchanged, so that level is dropped from the
			// path.
			string company = string.Empty;
			string product = string.Empty;
			object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
			if (attributes.Length > 0)
			{
				AssemblyCompanyAttribute attribute = (AssemblyCompanyAttribute)attributes[0];
				if (attribute != null)
				{
					company = attribute.Company;
				}
			}

			attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
			if (attributes.Length > 0)
			{
				AssemblyProductAttribute attribute = (AssemblyProductAttribute)attributes[0];
				if (attribute != null)
				{
					product = attribute.Product;
				}
			}

			return Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), company), product);
		}
	}
}
