/*
 * Resolves assembly load requests from a table kept per thread. Init registers the handler for the
 * domain. Each thread stores a Hashtable of Assembly objects, keyed by full assembly name, in the
 * "Assemblies" data slot.
 */
using System.Reflection;
using System.Threading;
using System;

internal class K2Assembly
{

	public static void Init()
	{
		Thread.AllocateNamedDataSlot("Assemblies");
		AppDomain curDomain = AppDomain.CurrentDomain;
		curDomain.AssemblyResolve += Resolve;
	}

	public static System.Reflection.Assembly Resolve(object sender, ResolveEventArgs args)
	{
		LocalDataStoreSlot joinslot = Thread.GetNamedDataSlot("Assemblies");
		System.Collections.Hashtable aslist = (System.Collections.Hashtable)Thread.GetData(joinslot);
		if (aslist == null)
			return null;
		// Hashtable returns null for a missing key, so an unknown name falls through to the
		// default load failure, just as a thread with no table does.
		Assembly assembly = (Assembly)aslist[args.Name];
		return assembly;
	}
}
internal class ExportAssembly
{

	public string m_Name;
	public DateTime m_Date;
	public byte[] m_Assembly;
}
