using System;
using System.Collections.Generic;
using System.Linq;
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
			return GetControlTypes().ControlTypes.Where(c => c.IsCustomControl).ToList();
		}

		public ControlTypeInfo GetControlTypeById(Guid targetGuid)
		{
			return GetControlTypes().ControlTypes.FirstOrDefault(c => c.Guid == targetGuid);
		}

		public ControlTypeInfo GetControlTypeByName(string controlName)
		{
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
			var hashes = new HashSet<string>(controlType.Implementations.SelectMany(i => i.Files).Select(f => f.Hash), StringComparer.OrdinalIgnoreCase);
			files.AddRange(GetControlTypes().Files.Where(f => f.Hash != null && hashes.Contains(f.Hash)));
			return files;
		}

		/// <summary>
		/// The forms manager of this version offers no lookup of the objects that use a control type.
		/// </summary>
		public ControlTypeDependencyCollection GetControlTypeDependencies(Guid controlTypeGuid)
		{
			throw new NotSupportedException("The forms manager offers no control type dependency lookup.");
		}
	}
}
