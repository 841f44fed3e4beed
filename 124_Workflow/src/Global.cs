/*
 * Holds one shared resource manager over the executing assembly's embedded resources.
 */
using System.Reflection;
using System.Resources;

internal class Global
{
	public static ResourceManager m_RM = new ResourceManager("K2Client.K2Client", Assembly.GetExecutingAssembly());
}
