/*
 * Process-wide statics: a ResourceManager over this assembly's "KO.K2Server" resources, and a
 * shared list.
 */
using System.Collections;
using System.Resources;
using System.Reflection;

class Global
{
    public static ResourceManager m_RM = new ResourceManager("KO.K2Server", Assembly.GetExecutingAssembly());
    public static ArrayList m_UniqueIPCProcessInstances = new ArrayList();
}
