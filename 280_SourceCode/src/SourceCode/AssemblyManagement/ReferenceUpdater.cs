using System;
using System.IO;
using System.Linq;
using Mono.Cecil;

namespace SourceCode.AssemblyManagement
{
	/// <summary>
	/// Points an assembly's reference to another assembly at that assembly's current version and
	/// public key token, so process assemblies built against an older server load against this
	/// one.
	/// </summary>
	internal class ReferenceUpdater
	{
		private readonly string m_Path;

		internal ReferenceUpdater(string path)
		{
			m_Path = path;
		}

		/// <summary>
		/// The rewritten assembly, or null when it does not reference the assembly or already
		/// references this version and token.
		/// </summary>
		internal byte[] UpdateAssemblyReference(string assemblyName, Version version, byte[] publicKeyToken)
		{
			using (ModuleDefinition module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(m_Path))))
			{
				bool changed = false;
				foreach (AssemblyNameReference reference in module.AssemblyReferences)
				{
					if (string.Equals(reference.Name, assemblyName, StringComparison.OrdinalIgnoreCase) &&
						(reference.Version != version || !(reference.PublicKeyToken ?? new byte[0]).SequenceEqual(publicKeyToken ?? new byte[0])))
					{
						reference.Version = version;
						reference.PublicKeyToken = publicKeyToken;
						changed = true;
					}
				}
				if (!changed)
					return null;
				using (MemoryStream output = new MemoryStream())
				{
					module.Write(output);
					return output.ToArray();
				}
			}
		}
	}
}
