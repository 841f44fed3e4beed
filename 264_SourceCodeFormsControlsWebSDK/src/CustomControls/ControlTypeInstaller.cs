/*
 * Turns an uploaded custom control package into a control type on the forms server, or deletes a
 * control type. Registration reads the package's manifest, starts a new control type named by it
 * or loads the existing one by ID, and replaces its implementations with one that lists the
 * package and an optional icon by SHA-256 hash. It then writes a Props XML holding the description
 * and icon, and saves everything through a forms manager. Both public methods catch every
 * exception, log it and return it inside a ControlInstallResult instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using SourceCode.Forms.Controls.Web.SDK.Models;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Management;
using FileInfo = SourceCode.Forms.Management.FileInfo;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls
{
	/// <summary>
	/// Installs a custom control package (a zip file with a manifest.json) as a control type of the
	/// forms server, with the package and its icon as the files of its custom control
	/// implementation, and removes control types.
	/// </summary>
	public class ControlTypeInstaller : IControlTypeInstaller
	{
		private const string CustomControlPlatform = "CustomControl";

		private readonly ILogging _logging;
		private readonly ICustomControlRepository _repository;
		private readonly Func<FormsManager> _getFormsManager;

		/// <summary>
		/// Private, so instances come from GetInstance, which supplies defaults for null arguments.
		/// </summary>
		private ControlTypeInstaller(ILogging logging, ICustomControlRepository repository, Func<FormsManager> getFormsManager)
		{
			_logging = logging;
			_repository = repository;
			_getFormsManager = getFormsManager;
		}

		/// <summary>
		/// Each argument left null is the default: the forms log, the control types of the forms
		/// server, and a forms manager connection as the application pool identity.
		/// </summary>
		public static ControlTypeInstaller GetInstance(ILogging logging, ICustomControlRepository repository, Func<FormsManager> getFormsManager)
		{
			return new ControlTypeInstaller(
				logging ?? new global::SourceCode.Forms.Controls.Web.SDK.Utilities.Logging(Constants.CustomControlInstaller.LOGTYPE),
				repository ?? new CustomControlRepository(),
				getFormsManager ?? ConnectionClass.GetInternalFormsManager);
		}

		public ControlInstallResult RegisterControlTypeFromService(ControlTypeServiceObject controlTypeServiceObject)
		{
			var result = new ControlInstallResult();
			try
			{
				// Read first, so a package without a readable manifest fails before the server is
				// contacted.
				JObject manifest = ReadManifest(controlTypeServiceObject.ZipFile.Data);
				ControlTypeInfo controlType;
				if (controlTypeServiceObject.IsNew)
				{
					string name = (string)manifest["name"];
					if (string.IsNullOrWhiteSpace(name))
						throw new InvalidDataException("The manifest names no control.");
					controlType = new ControlTypeInfo { Name = name };
				}
				else
				{
					// ID must be a guid string; otherwise the Guid constructor throws a
					// FormatException, which the catch below reports.
					controlType = _repository.GetControlTypeById(new Guid(controlTypeServiceObject.ID));
					if (controlType == null)
						throw new ArgumentException("Control not found.");
				}
				// Takes the first non-null of the caller's display name, the manifest's
				// "displayName" and the control type name; a missing manifest property casts to
				// null and falls through.
				controlType.DisplayName = controlTypeServiceObject.DisplayName ?? (string)manifest["displayName"] ?? controlType.Name;

				var files = new FileInfoCollection();
				var implementation = new ControlTypeImplementation { Platform = CustomControlPlatform, FullName = Constants.CustomControlInstaller.CUSTOM_CONTROLNAMESPACE };
				var icon = controlTypeServiceObject.Icon;
				// Skips a file that is null, has no data or has no name; the package comes before
				// the icon, and because Order is the count before adding, they get 0 and 1.
				foreach (FileInfo file in new[] { controlTypeServiceObject.ZipFile, icon }.Where(f => f != null && f.Data != null && !string.IsNullOrEmpty(f.Name)))
				{
					var stored = new FileInfo
					{
						Name = Path.GetFileNameWithoutExtension(file.Name),
						Extension = Path.GetExtension(file.Name),
						Data = file.Data,
						Hash = Hash(file.Data)
					};
					files.Add(stored);
					implementation.Files.Add(new ControlTypeFile { Hash = stored.Hash, FileName = file.Name, Order = implementation.Files.Count });
				}
				// Replaces rather than merges: an updated control type keeps only the
				// implementation built above.
				controlType.Implementations.Clear();
				controlType.Implementations.Add(implementation);

				// For example, description "Clock" with icon "clock.png" gives <Props><Prop
				// ID="Description"><Value>Clock</Value></Prop><Prop
				// ID="Icon"><Value>clock.png</Value></Prop></Props>, written on one line because
				// of DisableFormatting.
				var properties = new XElement("Props", new XElement("Prop", new XAttribute("ID", "Description"), new XElement("Value", controlTypeServiceObject.Description ?? (string)manifest["description"])));
				if (icon != null && icon.Data != null && !string.IsNullOrEmpty(icon.Name))
					properties.Add(new XElement("Prop", new XAttribute("ID", "Icon"), new XElement("Value", icon.Name)));
				controlType.Properties = properties.ToString(SaveOptions.DisableFormatting);

				// A new manager for each call, disposed when the save ends, even when it throws.
				using (FormsManager manager = _getFormsManager())
				{
					manager.SaveControlType(controlType, files);
				}

				result.Success = true;
				result.StatusID = controlTypeServiceObject.IsNew ? InstallStatus.Installed : InstallStatus.Updated;
				result.ControlDescription = new ControlType { ID = controlType.Guid.ToString(), Name = controlType.Name };
			}
			catch (Exception ex)
			{
				// Logs the full exception text, stack trace included; Success is never set to true
				// on this path.
				_logging.Log(ex.ToString(), EventLogEntryType.Error, Constants.CustomControlInstaller.LOGTYPE);
				result.AddError(ex);
			}
			return result;
		}

		public ControlInstallResult DeregisterControlType(string controlTypeName, string replaceWith)
		{
			var result = new ControlInstallResult();
			try
			{
				using (FormsManager manager = _getFormsManager())
				{
					manager.DeleteControlType(controlTypeName, replaceWith);
				}
				result.Success = true;
				result.StatusID = InstallStatus.Uninstalled;
			}
			catch (Exception ex)
			{
				_logging.Log(ex.ToString(), EventLogEntryType.Error, Constants.CustomControlInstaller.LOGTYPE);
				result.AddError(ex);
				// Only deregistration records a failure status; a failed registration leaves
				// StatusID unset.
				result.StatusID = InstallStatus.FailedUninstall;
			}
			return result;
		}

		/// <summary>
		/// The package's manifest.json, in whichever folder of the zip file it stands.
		/// </summary>
		private static JObject ReadManifest(byte[] zipData)
		{
			using (var archive = new ZipArchive(new MemoryStream(zipData), ZipArchiveMode.Read))
			{
				// Matches the entry's file name rather than its path, ignoring case, so the
				// manifest may sit in any folder; when several match, the first in archive order
				// wins.
				ZipArchiveEntry entry = archive.Entries.FirstOrDefault(e => string.Equals(e.Name, Constants.CustomControlInstaller.MANIFESTFILENAME, StringComparison.OrdinalIgnoreCase));
				if (entry == null)
					throw new FileNotFoundException("Manifest file not found in the provided zip file.");
				// JObject.Parse throws when the text is not a JSON object; disposing the archive
				// also closes the memory stream.
				using (var reader = new StreamReader(entry.Open()))
					return JObject.Parse(reader.ReadToEnd());
			}
		}

		private static string Hash(byte[] data)
		{
			// Hex of the 32-byte SHA-256 digest with BitConverter's dashes removed: bytes AB 01
			// give "AB-01" and then "AB01", so a full hash is 64 uppercase characters.
			using (var sha = SHA256.Create())
				return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", string.Empty);
		}
	}
}
