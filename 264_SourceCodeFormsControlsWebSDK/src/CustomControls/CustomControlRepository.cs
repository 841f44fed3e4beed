/*
 * Answers questions about control types by fetching the server's whole control type explorer on
 * every call and filtering it in memory. Nothing is cached, so each result reflects the server at
 * the time of the call. GetFormsManager supplies the connection and can be replaced by any other
 * IFormsManager. GetControlTypeDependencies also scans every view and form definition for controls
 * of the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls
{
	/// <summary>
	/// Looks custom control types and their files up in the control types of the forms server.
	/// </summary>
	public class CustomControlRepository : ICustomControlRepository
	{
		internal Func<IFormsManager> GetFormsManager { get; set; }

		public CustomControlRepository()
		{
			GetFormsManager = ConnectionClass.GetInternalFormsManager;
		}

		private ControlTypeExplorer GetControlTypes()
		{
			return GetFormsManager().GetControlTypes();
		}

		public IEnumerable<ControlTypeInfo> GetAllCustomControlTypes()
		{
			// ToList applies the filter at call time, so the returned list is fixed.
			return GetControlTypes().ControlTypes.Where(c => c.IsCustomControl).ToList();
		}

		public ControlTypeInfo GetControlTypeById(Guid targetGuid)
		{
			return GetControlTypes().ControlTypes.FirstOrDefault(c => c.Guid == targetGuid);
		}

		public ControlTypeInfo GetControlTypeByName(string controlName)
		{
			// First match ignoring case, or null when none matches.
			return GetControlTypes().ControlTypes.FirstOrDefault(c => string.Equals(c.Name, controlName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The files of the explorer whose hashes the control type's implementations list.
		/// </summary>
		public FileInfoCollection GetControlFiles(ControlTypeInfo controlType)
		{
			var files = new FileInfoCollection();
			if (controlType == null)
			{
				return files;
			}
			// Case-insensitive set of every file hash across all implementations; a server file
			// whose hash is null never matches.
			var hashes = new HashSet<string>(controlType.Implementations.SelectMany(i => i.Files).Select(f => f.Hash), StringComparer.OrdinalIgnoreCase);
			files.AddRange(GetControlTypes().Files.Where(f => f.Hash != null && hashes.Contains(f.Hash)));
			return files;
		}

		/// <summary>
		/// The views and forms whose definitions hold a control of the control type.
		/// </summary>
		public ControlTypeDependencyCollection GetControlTypeDependencies(Guid controlTypeGuid)
		{
			var dependencies = new ControlTypeDependencyCollection();
			ControlTypeInfo controlType = GetControlTypeById(controlTypeGuid);
			// Views and forms need the concrete FormsManager, so any other IFormsManager gives an
			// empty result, as does an unknown guid.
			var manager = GetFormsManager() as FormsManager;
			if (controlType == null || manager == null)
			{
				return dependencies;
			}
			foreach (ViewInfo view in manager.GetViews().Views)
			{
				AddIfUsed(dependencies, controlType.Name, "View", view.Guid, view.Name, view.DisplayName, manager.GetViewDefinition(view.Guid));
			}
			foreach (FormInfo form in manager.GetForms().Forms)
			{
				AddIfUsed(dependencies, controlType.Name, "Form", form.Guid, form.Name, form.DisplayName, manager.GetFormDefinition(form.Guid));
			}
			return dependencies;
		}

		private static void AddIfUsed(ControlTypeDependencyCollection dependencies, string controlTypeName, string usage, Guid guid, string name, string displayName, string definition)
		{
			// A definition counts when any Control element at any depth has a Type attribute equal
			// to the control type name, ignoring case. Each view or form is added at most once,
			// and malformed XML throws an XmlException out of the method.
			if (string.IsNullOrEmpty(definition)
				|| !XDocument.Parse(definition).Descendants("Control").Any(c => string.Equals((string)c.Attribute("Type"), controlTypeName, StringComparison.OrdinalIgnoreCase)))
			{
				return;
			}
			dependencies.Add(new ControlTypeDependency { ID = guid.ToString(), Usage = usage, Name = name, DisplayName = displayName });
		}
	}
}
