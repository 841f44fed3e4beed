using System;
using System.Collections.Generic;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls
{
	/// <summary>
	/// Read-only lookups of custom control types and of their files and dependencies.
	/// </summary>
	public interface ICustomControlRepository
	{
		/// <summary>
		/// Get all of the custom control types
		/// </summary>
		IEnumerable<ControlTypeInfo> GetAllCustomControlTypes();
		/// <summary>
		/// Get a control type by ID
		/// </summary>
		/// <param name="targetGuid">The control type's ID</param>
		ControlTypeInfo GetControlTypeById(Guid targetGuid);
		/// <summary>
		/// Get a control type by Name
		/// </summary>
		/// <param name="controlName">The control name</param>
		ControlTypeInfo GetControlTypeByName(string controlName);
		/// <summary>
		/// Get the control type's files
		/// </summary>
		/// <param name="controlType">The control type.</param>
		FileInfoCollection GetControlFiles(ControlTypeInfo controlType);
		/// <summary>
		/// Get all of the dependencies of the control type
		/// </summary>
		/// <param name="controlTypeGuid">The control type ID</param>
		ControlTypeDependencyCollection GetControlTypeDependencies(Guid controlTypeGuid);
	}
}
