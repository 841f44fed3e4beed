/*
 * Reads and changes version history for list items on behalf of the partial class. The get method
 * builds a one-row result from plan data that was already loaded into the execution plan context,
 * while the restore and delete methods take the file name, folder and version label from the
 * inputs and pass them to DocumentFunctions. Every method acts on a file only when the list is a
 * document library; otherwise the write methods do nothing.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Common;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base
{
	public abstract partial class ListItemExecutableObjectBase
	{
		/// <summary>
		/// Returns one row keyed by file name in a document library or by item ID elsewhere, so
		/// item 42 in a plain list yields a row with only ID set to "42". The version columns are
		/// filled only when the plan holds a K2FileVersion, which is read only for libraries.
		/// </summary>
		internal DataTable ExecuteGetVersionMethod(IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property> returns)
		{
			DataTable dataTable = RuntimeHelper.InstantiateResultTable(returns);
			// The plan data is dynamic, so each member read below is bound at run time and throws
			// if the plan lacks it.
			dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
			string keyColumn = string.Empty;
			string keyValue = string.Empty;
			SourceCode.SharePoint15.Client.CSOMFunctions.K2FileVersion k2FileVersion = null;
			string versionLabel = planData.VersionLabel;
			if (planData.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
			{
				string fileName = planData.FileName;
				string folder = planData.Folder;
				keyColumn = "LinkFilename";
				keyValue = fileName;
				k2FileVersion = planData.K2FileVersion;
			}
			else
			{
				int itemId = planData.ID;
				keyColumn = "ID";
				keyValue = itemId.ToString();
			}
			DataRow dataRow = dataTable.NewRow();
			// The result table must contain a column with this name, because the DataRow indexer
			// throws for an unknown column.
			dataRow[keyColumn] = keyValue;
			if (k2FileVersion != null)
			{
				dataRow["_UIVersionString"] = k2FileVersion.VersionLabel;
				// The version's creation time is converted using the time zone ID from the
				// SharePoint regional settings.
				dataRow["Modified"] = SourceCode.SharePoint15.Client.Shared.DateTimeFunctions.ConvertFromSharePointDateTime(k2FileVersion.Created, SourceCode.SharePoint15.Client.Shared.RegionalSettings.SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
				// Editor gets the numeric user ID and Editor_Value gets the login name of the user
				// who created the version.
				dataRow["Editor"] = k2FileVersion.CreatedBy.Id;
				dataRow["Editor_Value"] = k2FileVersion.CreatedBy.LoginName;
				dataRow["_CheckinComment"] = k2FileVersion.CheckInComment;
			}
			// Exactly one row is added on every path, even when no version data was found.
			dataTable.Rows.Add(dataRow);
			return dataTable;
		}

		/// <summary>
		/// Needs LinkFilename and _UIVersionString in the inputs, and for lists that are not
		/// document libraries it returns without any effect.
		/// </summary>
		internal void ExecuteRestoreVersionMethod(IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property> inputs)
		{
			if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
			{
				SourceCode.SharePoint15.Client.CSOMFunctions.DocumentFunctions documentFunctions = new SourceCode.SharePoint15.Client.CSOMFunctions.DocumentFunctions(_context, _sourceList);
				string fileName = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
				string folderValue = GetFolderValue(inputs);
				string versionLabel = ServiceObjectHelper.GetPropertyValue("_UIVersionString", inputs);
				documentFunctions.RestoreVersion(fileName, folderValue, versionLabel);
			}
		}

		/// <summary>
		/// Removes the single version named by _UIVersionString from the file identified by its
		/// name and folder.
		/// </summary>
		internal void ExecuteDeleteVersionMethod(IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property> inputs)
		{
			if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
			{
				SourceCode.SharePoint15.Client.CSOMFunctions.DocumentFunctions documentFunctions = new SourceCode.SharePoint15.Client.CSOMFunctions.DocumentFunctions(_context, _sourceList);
				string fileName = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
				string folderValue = GetFolderValue(inputs);
				string versionLabel = ServiceObjectHelper.GetPropertyValue("_UIVersionString", inputs);
				documentFunctions.DeleteVersion(fileName, folderValue, versionLabel);
			}
		}

		/// <summary>
		/// Unlike the single-version methods, this needs no version label, only the file name and
		/// folder.
		/// </summary>
		internal void ExecuteDeleteAllVersionsMethod(IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property> inputs)
		{
			if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
			{
				SourceCode.SharePoint15.Client.CSOMFunctions.DocumentFunctions documentFunctions = new SourceCode.SharePoint15.Client.CSOMFunctions.DocumentFunctions(_context, _sourceList);
				string fileName = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
				string folderValue = GetFolderValue(inputs);
				documentFunctions.DeleteAllVersions(fileName, folderValue);
			}
		}

		/// <summary>
		/// Deletes only the file's minor versions, again identified by file name and folder alone.
		/// </summary>
		internal void ExecuteDeleteMinorVersionMethod(IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property> inputs)
		{
			if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
			{
				SourceCode.SharePoint15.Client.CSOMFunctions.DocumentFunctions documentFunctions = new SourceCode.SharePoint15.Client.CSOMFunctions.DocumentFunctions(_context, _sourceList);
				string fileName = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
				string folderValue = GetFolderValue(inputs);
				documentFunctions.DeleteMinorVersions(fileName, folderValue);
			}
		}
	}
}
