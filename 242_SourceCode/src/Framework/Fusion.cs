using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SourceCode.Framework
{
	/// <summary>
	/// Finds assemblies in the global assembly cache by reading its folders: the .NET 2.0 cache
	/// and the .NET 4.0 cache under the Windows folder, or the runtime's own cache under Mono.
	/// </summary>
	public static class Fusion
	{
		/// <summary>
		/// Gets the folder of the running framework's assemblies.
		/// </summary>
		public static string GetCurrentFrameworkPath()
		{
			return RuntimeEnvironment.GetRuntimeDirectory();
		}

		public static bool IsAssemblyInstalled(AssemblyName assemblyName)
		{
			return IsAssemblyInstalled(assemblyName, true);
		}

		/// <summary>
		/// Tells whether the assembly is in the cache; the .NET 4.0 cache is searched only when
		/// <paramref name="includeCLR40"/> is set.
		/// </summary>
		public static bool IsAssemblyInstalled(AssemblyName assemblyName, bool includeCLR40)
		{
			return FindInCache(assemblyName, includeCLR40) != null;
		}

		/// <summary>
		/// Returns the file of the assembly in the cache, or null when it is not there.
		/// </summary>
		public static string GetAssemblyPathFromAssemblyName(AssemblyName assemblyName)
		{
			return FindInCache(assemblyName, true);
		}

		private static string FindInCache(AssemblyName assemblyName, bool includeCLR40)
		{
			if (assemblyName == null || string.IsNullOrEmpty(assemblyName.Name))
				return null;

			foreach (string root in GetCacheFolders(includeCLR40))
			{
				string nameFolder = Path.Combine(root, assemblyName.Name);
				if (!Directory.Exists(nameFolder))
					continue;

				foreach (string versionFolder in Directory.GetDirectories(nameFolder))
				{
					if (!Matches(Path.GetFileName(versionFolder), assemblyName))
						continue;

					string file = Path.Combine(versionFolder, assemblyName.Name + ".dll");
					if (File.Exists(file))
						return file;
				}
			}
			return null;
		}

		private static IEnumerable<string> GetCacheFolders(bool includeCLR40)
		{
			string windows = Environment.GetEnvironmentVariable("windir");
			if (!string.IsNullOrEmpty(windows))
			{
				string[] kinds = { "GAC_MSIL", "GAC_32", "GAC_64", "GAC" };
				if (includeCLR40)
				{
					foreach (string kind in kinds)
						yield return Path.Combine(Path.Combine(windows, @"Microsoft.NET\assembly"), kind);
				}
				foreach (string kind in kinds)
					yield return Path.Combine(Path.Combine(windows, "assembly"), kind);
			}
			else
			{
				// Mono keeps one cache for every runtime version: <prefix>/lib/mono/gac.
				string frameworkFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);
				yield return Path.Combine(Path.GetDirectoryName(frameworkFolder), "gac");
			}
		}

		/// <summary>
		/// Matches a cache folder named "[v4.0_]version_culture_publickeytoken" against the parts
		/// of the name that are given.
		/// </summary>
		private static bool Matches(string folderName, AssemblyName assemblyName)
		{
			if (folderName.StartsWith("v4.0_", StringComparison.OrdinalIgnoreCase))
				folderName = folderName.Substring(5);

			string[] parts = folderName.Split('_');
			if (parts.Length != 3)
				return false;

			if (assemblyName.Version != null && parts[0] != assemblyName.Version.ToString())
				return false;

			if (assemblyName.CultureInfo != null && !string.Equals(parts[1], assemblyName.CultureInfo.Name, StringComparison.OrdinalIgnoreCase))
				return false;

			byte[] token = assemblyName.GetPublicKeyToken();
			if (token != null && token.Length > 0 && !string.Equals(parts[2], BitConverter.ToString(token).Replace("-", string.Empty), StringComparison.OrdinalIgnoreCase))
				return false;

			return true;
		}
	}
}
