using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace SourceCode.Framework
{
	/// <summary>
	/// Finds assemblies in the global assembly cache by reading its folders: the .NET 2.0 cache
	/// and the .NET 4.0 cache under the Windows folder, or the runtime's own cache under Mono.
	/// </summary>
	public static class Fusion
	{
		/// <summary>
		/// An assembly name to look for, or one found in the cache.
		/// </summary>
		public interface IAssemblyName
		{
			/// <summary>
			/// Writes the simple name into the buffer; pccBuf gets its length with the closing null.
			/// </summary>
			int GetName(ref uint pccBuf, StringBuilder buffer);

			/// <summary>
			/// Copies a property into the buffer and gives its size in pcbBuf; a buffer too small
			/// returns ERROR_INSUFFICIENT_BUFFER with the size needed.
			/// </summary>
			int GetProperty(ASM_NAME propertyId, IntPtr buffer, ref uint pcbBuf);
		}

		/// <summary>
		/// The properties of an assembly name that GetProperty reads.
		/// </summary>
		public enum ASM_NAME
		{
			ASM_NAME_PUBLIC_KEY = 0
		}

		/// <summary>
		/// An enumeration of the assemblies in the cache, read with <see cref="GetNextAssembly"/>.
		/// </summary>
		public interface IAssemblyEnum
		{
		}

		public enum GACLocations
		{
			GAC
		}

		private class CacheAssemblyName : IAssemblyName
		{
			public readonly AssemblyName Name;

			public CacheAssemblyName(AssemblyName name)
			{
				Name = name;
			}

			public int GetName(ref uint pccBuf, StringBuilder buffer)
			{
				buffer.Append(Name.Name);
				pccBuf = (uint)Name.Name.Length + 1;
				return 0;
			}

			/// <summary>
			/// The public key is read from the cached assembly's file.
			/// </summary>
			public int GetProperty(ASM_NAME propertyId, IntPtr buffer, ref uint pcbBuf)
			{
				byte[] key = AssemblyName.GetAssemblyName(FindInCache(Name, true)).GetPublicKey() ?? new byte[0];
				bool fits = key.Length <= pcbBuf;
				pcbBuf = (uint)key.Length;
				if (!fits)
					return unchecked((int)0x8007007A);

				Marshal.Copy(key, 0, buffer, key.Length);
				return 0;
			}
		}

		private class CacheAssemblyEnum : IAssemblyEnum
		{
			public readonly IEnumerator<AssemblyName> Names;

			public CacheAssemblyEnum(IEnumerator<AssemblyName> names)
			{
				Names = names;
			}
		}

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

		/// <summary>
		/// Returns the cached file of the assembly, or null; the .NET 4.0 cache is searched only
		/// when <paramref name="includeCLR40"/> is set.
		/// </summary>
		public static string GetAssemblyInstalledPath(AssemblyName assemblyName, bool includeCLR40, GACLocations location)
		{
			return FindInCache(assemblyName, includeCLR40);
		}

		/// <summary>
		/// Gets the folder of the cache: the assembly folder under Windows, Mono's gac folder
		/// otherwise.
		/// </summary>
		public static string GetGACPath()
		{
			string windows = Environment.GetEnvironmentVariable("windir");
			if (!string.IsNullOrEmpty(windows))
				return Path.Combine(windows, "assembly");

			// Mono keeps one cache for every runtime version: <prefix>/lib/mono/gac.
			string frameworkFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);
			return Path.Combine(Path.GetDirectoryName(frameworkFolder), "gac");
		}

		/// <summary>
		/// Parses a display name such as "System, Version=4.0.0.0"; the parts left out match any
		/// assembly.
		/// </summary>
		public static IAssemblyName CreateAssemblyNameObject(string name)
		{
			return new CacheAssemblyName(new AssemblyName(name));
		}

		public static IAssemblyEnum CreateGACEnum()
		{
			return CreateGACEnum(null);
		}

		/// <summary>
		/// Enumerates the cached assemblies that match the name, or all of them when it is null.
		/// </summary>
		public static IAssemblyEnum CreateGACEnum(IAssemblyName name)
		{
			AssemblyName filter = name == null ? null : ((CacheAssemblyName)name).Name;
			return new CacheAssemblyEnum(EnumerateCache(filter).GetEnumerator());
		}

		/// <summary>
		/// Returns 0 with the next assembly while there is one, and 1 with null at the end.
		/// </summary>
		public static int GetNextAssembly(IAssemblyEnum assemblyEnum, out IAssemblyName name)
		{
			IEnumerator<AssemblyName> names = ((CacheAssemblyEnum)assemblyEnum).Names;
			if (names.MoveNext())
			{
				name = new CacheAssemblyName(names.Current);
				return 0;
			}

			name = null;
			return 1;
		}

		public static string GetName(IAssemblyName name)
		{
			return ((CacheAssemblyName)name).Name.Name;
		}

		public static Version GetVersion(IAssemblyName name)
		{
			return ((CacheAssemblyName)name).Name.Version;
		}

		public static CultureInfo GetCulture(IAssemblyName name)
		{
			return ((CacheAssemblyName)name).Name.CultureInfo;
		}

		public static byte[] GetPublicKeyToken(IAssemblyName name)
		{
			return ((CacheAssemblyName)name).Name.GetPublicKeyToken();
		}

		private static IEnumerable<AssemblyName> EnumerateCache(AssemblyName filter)
		{
			foreach (string root in GetCacheFolders(true))
			{
				if (!Directory.Exists(root))
					continue;

				string[] nameFolders = filter == null ? Directory.GetDirectories(root) : new[] { Path.Combine(root, filter.Name) };
				foreach (string nameFolder in nameFolders)
				{
					if (!Directory.Exists(nameFolder))
						continue;

					string assemblyName = Path.GetFileName(nameFolder);
					foreach (string versionFolder in Directory.GetDirectories(nameFolder))
					{
						if (filter != null && !Matches(Path.GetFileName(versionFolder), filter))
							continue;

						AssemblyName found = ParseCacheFolder(assemblyName, Path.GetFileName(versionFolder));
						if (found != null && File.Exists(Path.Combine(versionFolder, assemblyName + ".dll")))
							yield return found;
					}
				}
			}
		}

		/// <summary>
		/// Reads a cache folder named "[v4.0_]version_culture_publickeytoken"; null when the name
		/// is not of that form.
		/// </summary>
		private static AssemblyName ParseCacheFolder(string name, string folderName)
		{
			if (folderName.StartsWith("v4.0_", StringComparison.OrdinalIgnoreCase))
				folderName = folderName.Substring(5);

			string[] parts = folderName.Split('_');
			Version version;
			if (parts.Length != 3 || !Version.TryParse(parts[0], out version) || parts[2].Length % 2 != 0)
				return null;

			AssemblyName assemblyName = new AssemblyName(name);
			assemblyName.Version = version;
			try
			{
				assemblyName.CultureInfo = parts[1].Length == 0 ? CultureInfo.InvariantCulture : new CultureInfo(parts[1]);

				byte[] token = new byte[parts[2].Length / 2];
				for (int i = 0; i < token.Length; i++)
					token[i] = Convert.ToByte(parts[2].Substring(i * 2, 2), 16);
				assemblyName.SetPublicKeyToken(token);
			}
			catch (Exception e) when (e is CultureNotFoundException || e is FormatException)
			{
				return null;
			}
			return assemblyName;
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
				yield return GetGACPath();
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
