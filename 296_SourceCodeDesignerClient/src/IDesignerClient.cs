/*
 * Contract for the designer client's process calls: saving and checking process JSON and kprx
 * data, and looking up processes, history and categories. It also covers loading with a lock,
 * wizard step details, and per-user favorites, options and tips. It extends IFrameworkConfig, so
 * every implementation can also run raw framework calls, and IDisposable, so callers dispose it
 * when done.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using static SourceCode.Categories.Client.CategoryServer;
using SourceCode.WebDesigner.Management;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;

#endregion

namespace SourceCode.Designer.Client
{
  public interface IDesignerClient : IFrameworkConfig, IDisposable
	{
		string GetEnvironmentWizardsConfig();

		IEnumerable<IWizardStepInfo> GetWizardStepInfo(IEnumerable<Guid> dataIds);
		Dictionary<int, string> GetWizardStepUrlInfo(List<Guid> wizardGuids);

		/// <summary>
		/// By default the trailing parameters do not unlock, use Guid.Empty as the client
		/// identifier, and make no history update or snapshot.
		/// </summary>
		int SaveProcessData(string host, string userName, int processId, string jsonId, string processName, string processJson, int status, int designerVersion, int procID, int procVersionNumber, string comment, bool unlock = false, Guid clientIdentifier = default(Guid), bool shouldUpdateHistory = false, bool shouldSaveSnapshot = false);

		/// <summary>
		/// Defaults leave out exception details, add no comment, skip deployment, close the
		/// process, use Guid.Empty and make no history update or snapshot.
		/// </summary>
		string SaveKprx(string host, string userName, int processId, string jsonId, string processName, string json, string categoryId, bool includeExceptionDetails = false, string comment = null, bool deploy = false, bool close = true, Guid clientIdentifier = default(Guid), bool shouldUpdateHistory = false, bool shouldSaveSnapshot = false);

		int CheckKprx(string host, int? existingId, string systemName);

		int? CheckProcessKprx(string host, string username, int? existingId, string systemName, Guid? clientIdentifier);

		int? GetProcessId(string host, string systemName);

        string GetProcessNameById(string host, int processId);

		string GetProcessHistoryByHistoryId(string host, int processId, int historyId);
		
		string GetProcessHistoryPerId(string host, int processId);

		string GetUserProcessKprx(string host, int processId, string userName);

		int GetCategoryIdByDataId(string dataId, dataType dataType);

        void LinkProcessToCategory(string host, string categoryId, string processDataId, string processName);

		IEnumerable<SourceCode.WebDesigner.Management.ProcessInfo> FindProcessesByName(string processName);
		
		/// <summary>
		/// Looks a process up by its JSON id string or by numeric process id; GetFileInfoModel
		/// offers the same two overloads.
		/// </summary>
		IProcessInfo GetProcessInfo(string jsonId);

		IProcessInfo GetProcessInfo(int processId);

		IFileInfoModel GetFileInfoModel(int processId);

		IProcessInfo LoadAndLockProcess(int processId, string systemName, string username, Guid clientIdentifier);

		IFileInfoModel GetFileInfoModel(string jsonId);

		string GetUserProcessJson(int processId);

		IProcessInfo GetProcessJson(int processId);

		IProcessInfo GetProcessDefinitionPerVersion(int processId, string processVersion);
		
		IEnumerable<string> GetUserFavorites();
		void SaveUserFavorites(string configuration);
		void RemoveUserFavorite(int stepId);
        UserPreferences GetUserOptions();

        void SetUserOptions(bool canvasSectionInverted);
        
        void SetUserOptionsTips(UserOptionsTipTypes tipType, bool value);

        void SetAllUserOptionsTips();

        IEnumerable<UserOptionsTip> GetUserOptionsTips();
    }
}
