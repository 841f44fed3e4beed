/*
 * Opens the XML resource embedded in this assembly under a fixed manifest name.
 * GetManifestResourceStream returns null if no resource has that name.
 */
#region Namespaces

using System.IO;
using System.Reflection;

#endregion

namespace SourceCode.SmartObjects.Management
{
	public class SmartObjectCriteria
	{
		public static Stream GetManifestResourceStream()
		{
			return Assembly.GetExecutingAssembly().GetManifestResourceStream(GetAssemblyName());
		}

		public static string GetAssemblyName()
		{
			return "SourceCode.SmartObjects.Management.SmartObjectFields.Xml.SmatObjectFilters.xml";
		}
	}
}
