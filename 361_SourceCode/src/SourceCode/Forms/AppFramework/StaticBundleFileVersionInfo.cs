/*
 * Records a change fingerprint for one bundled static file or assembly: path, minified flag,
 * create and modified stamps, size and an optional content hash. A constructor either reads a file
 * on disk through Init(string) or, when the path names an assembly, takes that assembly's version
 * data through Init(Assembly, ...). Instances round-trip through a six-field comma-separated line
 * via CreateCsvRepresentation and GenerateVersionInfoItemFromCsv. A stored instance can then be
 * compared with a fresh one through IsFileModified or GetVersionHashCode to detect changes.
 */
namespace SourceCode.Forms.AppFramework
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Security.Cryptography;

	using SourceCode.Forms.Utilities;
	using SourceCode.Forms.Controls.Web.Shared;

	/// <summary>
	/// Used to track created files, for bundling
	/// </summary>
	public class StaticBundleFileVersionInfo
	{
		/// <summary>
		/// Indicates that this item represents an assembly rather than a file
		/// When true:
		///   UseMinifiedFiles will be false
		///   ModifiedDate and CreateDate will be the assemblies' file version
		///   Size will equal "0"
		///   Hash will equal an empty string
		/// </summary>
		public bool IsAssembly { get; set; }
		public string CreateDate { get; set; }
		public string ModifiedDate { get; set; }
		/// <summary>
		/// Holds the file length in bytes as text, or "0" for entries filled from an assembly.
		/// </summary>
		public string Size { get; set; }
		public bool UseMinifiedFiles { get; set; }
		public string FilePath { get; set; }
		public string Hash { get; set; }

		public StaticBundleFileVersionInfo() { }

		/// <summary>
		/// Fills stamps, size, flag and hash only when the file exists. An empty or missing path
		/// sets only FilePath and leaves the other values at their defaults. Stamps use local time
		/// in the sortable "yyyyMMdd-HHmmss" form.
		/// </summary>
		private void Init(string filePath)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.SharePoint, nameof(StaticBundleFileVersionInfo), nameof(Init) + " filePath", $"filePath='{filePath}'", LogType.Diagnostics);
			this.FilePath = filePath;
			if (!string.IsNullOrEmpty(filePath))
			{
				var fileInfo = new FileInfo(filePath);
				if (fileInfo.Exists)
				{
					this.CreateDate = fileInfo.CreationTime.ToString("yyyyMMdd-HHmmss");
					this.ModifiedDate = fileInfo.LastWriteTime.ToString("yyyyMMdd-HHmmss");
					this.Size = fileInfo.Length.ToString();
					this.UseMinifiedFiles = BundlingUtility.UseMinifiedFiles;
					this.Hash = CreateFileHash(filePath);
				}
			}
		}

		/// <summary>
		/// Looks up a precomputed hash by the assembly's simple name. When one is found, both date
		/// fields become empty and the hash alone identifies the version. Otherwise both dates take
		/// the assembly file version and Hash stays empty. IsFileModified relies on this split.
		/// </summary>
		public void Init(Assembly assembly, Dictionary<string, string> assemblyFileHashes)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.SharePoint, nameof(StaticBundleFileVersionInfo), nameof(Init) + " Assembly", $"assembly.FullName={assembly?.FullName}", LogType.Diagnostics);
			var fileHash = string.Empty;
			if (assemblyFileHashes != null && assemblyFileHashes.ContainsKey(assembly.GetName().Name))
			{
				fileHash = assemblyFileHashes[assembly.GetName().Name];
			}
			this.FilePath = assembly.GetName().Name;
			this.UseMinifiedFiles = BundlingUtility.UseMinifiedFiles;
			this.ModifiedDate = string.IsNullOrEmpty(fileHash) ? ControlUtils.Instance.GetAssemblyFileVersion(assembly) : string.Empty;
			this.CreateDate = this.ModifiedDate;
			this.Size = "0";
			this.Hash = fileHash;
			this.IsAssembly = true;
		}

		public StaticBundleFileVersionInfo(string filePath)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.SharePoint, nameof(StaticBundleFileVersionInfo), nameof(StaticBundleFileVersionInfo), $"filePath='{filePath}'", LogType.Diagnostics);
			Init(filePath);
		}

		public StaticBundleFileVersionInfo(string filePath, Assembly assembly, Dictionary<string, string> assemblyFileHashes)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.SharePoint, nameof(StaticBundleFileVersionInfo), "Ctor filePath Assembly", $"filePath='{filePath}'", LogType.Diagnostics);
			// A name match runs the assembly Init, but the location check and Init(filePath) below
			// still run afterwards.
			if (assembly.GetName().Name == filePath)
			{
				Init(assembly, assemblyFileHashes);
			}
			// Contains is a substring test, so a short name such as "X.dll" matches a full
			// location ending in it. The path is then replaced by that location. Init(string)
			// never resets IsAssembly, so the flag set here survives.
			if (!string.IsNullOrEmpty(assembly.Location) && assembly.Location.Contains(filePath))
			{
				filePath = assembly.Location;
				this.IsAssembly = true;
			}
			Init(filePath);
		}

		public StaticBundleFileVersionInfo(string filePath, IEnumerable<Assembly> assemblies, Dictionary<string, string> assemblyFileHashes)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.SharePoint, nameof(StaticBundleFileVersionInfo), nameof(StaticBundleFileVersionInfo) + " filePath IEnumerable<Assembly>", $"filePath='{filePath}'", LogType.Diagnostics);
			// Assemblies are checked in sequence order. The first location match stops the loop
			// and falls through to the file-based Init. A name match fills assembly data and
			// returns, skipping the file read. If nothing matches, filePath is read as a plain
			// file.
			foreach (var assembly in assemblies)
			{
				if (!string.IsNullOrEmpty(assembly.Location) && assembly.Location.Contains(filePath))
				{
					filePath = assembly.Location;
					this.IsAssembly = true;
					break;
				}
				else if (assembly.GetName().Name == filePath)
				{
					Init(assembly, assemblyFileHashes);
					return;
				}
			}
			Init(filePath);
		}

		private static string CreateFileHash(string filePath)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.SharePoint, nameof(StaticBundleFileVersionInfo), nameof(CreateFileHash), $"filePath='{filePath}'", LogType.Diagnostics);
			// Returns empty when hashing is turned off, so files are then compared by their stamps
			// alone.
			if (!BundlingFileGenerator.UseFileHashAlgorithm)
			{
				return String.Empty;
			}

			try
			{
				// An unknown algorithm name makes HashAlgorithm.Create return null. That failure,
				// and any read failure, lands in the catch and yields an empty hash rather than an
				// exception.
				using (HashAlgorithm hash = HashAlgorithm.Create(BundlingFileGenerator.FileHashAlgorithm))
				using (FileStream stream = File.OpenRead(filePath))
				{
					// Base64 output contains no commas, so the hash fits as the last CSV field.
					return Convert.ToBase64String(hash.ComputeHash(stream));
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.SharePoint, nameof(StaticBundleFileVersionInfo), nameof(CreateFileHash), $"Finished. Error-> {ex.Message}", LogType.Warning);
				return string.Empty;
			}
		}

		/// <summary>
		/// Detect if file has changed between two StaticBundleFileVersionInfo items
		/// </summary>
		/// <param name="itemToCompare"></param>
		/// <returns></returns>
		public bool IsFileModified(StaticBundleFileVersionInfo itemToCompare)
		{
			// A differing minified flag or size always counts as a change, whatever the stamps
			// say.
			if (this.UseMinifiedFiles != itemToCompare.UseMinifiedFiles || this.Size != itemToCompare.Size) return true;
			// Equal non-empty modified stamps mean unchanged. Assembly entries that carry a hash
			// have empty stamps and drop to the next test.
			if (this.ModifiedDate == itemToCompare.ModifiedDate && !string.IsNullOrEmpty(this.ModifiedDate)) return false;
			// For example, two assembly entries with hash "abc", empty stamps and size "0" pass
			// here and report no change.
			if (this.CreateDate == itemToCompare.CreateDate && this.Hash == itemToCompare.Hash) return false;
			return true;
		}

		/// <summary>
		/// Represent this item as a comma-separated-values string
		/// </summary>
		/// <param name="forAssembly"></param>
		/// <returns></returns>
		public string CreateCsvRepresentation(bool forAssembly)
		{
			string filePath = this.FilePath;
			// LastIndexOf returns -1 when there is no backslash, so Substring(0) keeps the whole
			// name.
			if (!string.IsNullOrEmpty(filePath) && forAssembly)
			{
				// When we are representing an assembly, strip the path, leaving only the filename
				int pos = filePath.LastIndexOf('\\');
				filePath = filePath.Substring(pos + 1);
			}

			// Field order must match the indexes read in GenerateVersionInfoItemFromCsv.
			return $"{filePath},{this.UseMinifiedFiles},{this.ModifiedDate},{this.CreateDate},{this.Size},{Hash}";
		}

		/// <summary>
		/// Convert comma-separated-values string to an instance
		/// </summary>
		/// <param name="csvRepresentation"></param>
		/// <returns></returns>
		public static StaticBundleFileVersionInfo GenerateVersionInfoItemFromCsv(string csvRepresentation)
		{
			if (!string.IsNullOrEmpty(csvRepresentation))
			{
				var versionInfoItem = new StaticBundleFileVersionInfo();
				// The prefix marks an assembly entry and is removed before splitting.
				if (csvRepresentation.StartsWith("assemblyInfo=", StringComparison.InvariantCultureIgnoreCase))
				{
					csvRepresentation = csvRepresentation.Replace("assemblyInfo=", "");
					versionInfoItem.IsAssembly = true;
				}

				csvRepresentation = csvRepresentation.Trim();
				string[] parts = csvRepresentation.Split(',');
				// With fewer than five fields, only IsAssembly can be set. bool.Parse throws if
				// the second field is not "True" or "False".
				if (parts.Length >= 5)
				{
					versionInfoItem.FilePath = parts[0];
					versionInfoItem.UseMinifiedFiles = bool.Parse(parts[1]);
					versionInfoItem.ModifiedDate = parts[2];
					versionInfoItem.CreateDate = parts[3];
					versionInfoItem.Size = parts[4];
				}
				// The sixth field is optional, so lines written without a hash still parse.
				if (parts.Length >= 6)
				{
					versionInfoItem.Hash = parts[5];
				}
				return versionInfoItem;
			}
			// Null or empty input yields null instead of an instance.
			return null;
		}

		/// <summary>
		/// Return a composite hash code for a list of StaticBundleFileVersionInfo items,
		/// so we can detect if something changed between two bundle version info lists
		/// </summary>
		/// <returns></returns>
		internal static int GetVersionHashCode(List<StaticBundleFileVersionInfo> fileInfoList)
		{
			// XOR makes the combined value independent of list order, and an empty list gives 0.
			int result = 0;
			foreach (var item in fileInfoList)
			{
				result = result ^ item.GetVersionHashCode();
			}
			return result;
		}

		/// <summary>
		/// Return a hash code for this StaticBundleFileVersionInfo item
		/// excluding FilePath
		/// </summary>
		/// <returns></returns>
		public int GetVersionHashCode()
			=> 0 ^ (this.CreateDate?.GetHashCode() ?? 0) ^ (this.Hash?.GetHashCode() ?? 0) ^ (this.ModifiedDate?.GetHashCode() ?? 0) ^ (this.Size?.GetHashCode() ?? 0) ^ this.UseMinifiedFiles.GetHashCode();

		/// <summary>
		/// Covers the same six fields that Equals compares, so equal instances get equal codes.
		/// </summary>
		public override int GetHashCode()
			=> 0 ^ this.CreateDate.GetHashCode() ^ this.FilePath.GetHashCode() ^ this.Hash.GetHashCode() ^ this.ModifiedDate.GetHashCode() ^ this.Size.GetHashCode() ^ this.UseMinifiedFiles.GetHashCode();

		public override bool Equals(object obj)
		{
			bool result = false;
			// Strings are compared ordinally with ==. IsAssembly is not part of equality.
			if (obj is StaticBundleFileVersionInfo itemToCompare)
			{
				result =
					this.CreateDate == itemToCompare.CreateDate
					&& this.FilePath == itemToCompare.FilePath
					&& this.Hash == itemToCompare.Hash
					&& this.ModifiedDate == itemToCompare.ModifiedDate
					&& this.Size == itemToCompare.Size
					&& this.UseMinifiedFiles == itemToCompare.UseMinifiedFiles;
			}
			return result;
		}
	}
}
