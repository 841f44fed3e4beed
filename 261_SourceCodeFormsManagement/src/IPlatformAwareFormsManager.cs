/*
 * Declares a disposable forms manager that carries a platform string and offers creating, saving
 * and deleting control types, dependency lookup, name and Guid resolution, and fetching views and
 * forms by Guid, by criteria, by a Guid list or all at once.
 */
namespace SourceCode.Forms.Management
{
	using System;
	using SourceCode.Forms.Management.Filters;

	/// <summary>
	/// Represents a forms manager that is aware of the platform it targets.
	/// </summary>
	public interface IPlatformAwareFormsManager : IDisposable
    {
        /// <summary>
        /// GetPlatform and SetPlatform read and replace the same platform string.
        /// </summary>
        string GetPlatform();
        void SetPlatform(string platform);
        void SaveControlType(ControlTypeInfo controlType, FileInfoCollection files);

        ControlTypeInfo CreateControlType(ControlTypeInfo controlType, FileInfoCollection files);

        ControlTypeExplorer GetControlTypes();
        void DeleteControlType(string controlTypeName, string replaceWith);
        ControlTypeDependencyCollection GetControlTypeDependencies(Guid controlTypeGuid);

        ViewExplorer GetSubViews(Guid guid);
        FormExplorer GetSubForms(Guid guid);
        /// <summary>
        /// ResolveNameToGuid and ResolveGuidToName convert between an item's name and its Guid for
        /// the given item type.
        /// </summary>
        Guid ResolveNameToGuid(string name, string itemType);
        string ResolveGuidToName(Guid guid, string itemType, bool includeCheckedIn);

        ViewInfo GetView(Guid guid);
        FormInfo GetForm(Guid guid);
        ViewExplorer GetViews(Criteria criteria);
       ViewExplorer GetViews();
        ViewExplorer GetViews(System.Collections.Generic.IEnumerable<System.Guid> guids);
        FormExplorer GetForms(Criteria criteria);
        FormExplorer GetForms();
        FormExplorer GetForms(System.Collections.Generic.IEnumerable<System.Guid> guids);

        ViewExplorer GetViewsForObject(Guid objectGuid);
    }
}
