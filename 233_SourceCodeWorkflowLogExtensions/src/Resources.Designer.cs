using System.Globalization;
using System.Resources;

namespace SourceCode.Workflow.LogExtensions
{
	/// <summary>
	/// The plugin's texts, from Resources.resx.
	/// </summary>
	internal class Resources
	{
		private static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("SourceCode.Workflow.LogExtensions.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static CultureInfo Culture { get; set; }

		internal static string ExceptionNoDisplayName
		{
			get { return ResourceManager.GetString("ExceptionNoDisplayName", Culture); }
		}

		internal static string ExceptionNoName
		{
			get { return ResourceManager.GetString("ExceptionNoName", Culture); }
		}

		internal static string ExceptionSettingsElementInvalid
		{
			get { return ResourceManager.GetString("ExceptionSettingsElementInvalid", Culture); }
		}

		internal static string ExceptionMethodElementInvalid
		{
			get { return ResourceManager.GetString("ExceptionMethodElementInvalid", Culture); }
		}

		internal static string ExceptionMethodNameElementInvalid
		{
			get { return ResourceManager.GetString("ExceptionMethodNameElementInvalid", Culture); }
		}

		internal static string ExceptionInvalidPropertyElement
		{
			get { return ResourceManager.GetString("ExceptionInvalidPropertyElement", Culture); }
		}
	}
}
