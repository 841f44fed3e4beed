using System;
using System.Collections.Generic;
using SourceCode.Install.Package.Repositories;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// DesiredValueType is used by Target Parameters to specify how the fields on the target should be though of when resolving variables.
	/// This is also used by Control Property to specify how the control property is handled.
	/// </summary>
	public enum DesiredValueType
	{
		/// <summary>
		/// String is a standard string value.
		/// </summary>
		String,
		/// <summary>
		/// File is a file path that is replaced by an absolute filepath based on the build directory if permitted
		/// </summary>
		File,
		/// <summary>
		/// Folder is a file path that is replaced by an absolute folderpath based on the build directory if permitted
		/// </summary>
		Folder,
		/// <summary>
		/// Connectionstring is a string value that is a valid K2 connectionstring specified as a type for browsebox users.
		/// </summary>
		K2ConnectionString,
		/// <summary>
		/// Connectionstring is a string value that is a valid SQL connectionstring, this is a type for browsebox users.
		/// </summary>
		SqlConnectionString,
		/// <summary>
		/// RegistryKey is a string value that is a valid registry key, this is a type for browsebox users.
		/// </summary>
		RegistryKey,
		/// <summary>
		/// User is a string value that is a valid domain user or group, this is a type for browsebox users.
		/// </summary>
		User,
		/// <summary>
		/// Guid is a value expected to parse as a GUID; the actions shown turn values that fail to
		/// parse into Guid.Empty.
		/// </summary>
		Guid
	}

	/// <summary>
	/// RunCondition specifies how the action is to be run; either always, never, determined by a condition, once globally
	/// based on ID of the action, or once for every new version of the installer
	/// </summary>
	public enum RunCondition
	{
		/// <summary>
		/// Always - This is the default.
		/// </summary>
		Always,
		/// <summary>
		/// Never - Regardless of any conditions this action will never be executed.
		/// </summary>
		Never,
		/// <summary>
		/// DeterminedByAction - The action will determine whether something needs to be installed of not on the system.
		/// </summary>
		DeterminedByAction,
		/// <summary>
		/// OncePerIdGlobal - This action will only execute once per installation, based on its ID.
		/// </summary>
		OncePerIdGlobal,
		/// <summary>
		/// OncePerVersionGlobal - This action will only execute once per new version.
		/// </summary>
		OncePerVersionGlobal,
		/// <summary>
		/// Once - This action will only execute once, based on its ID.
		/// </summary>
		Once
	}

	/// <summary>
	/// This type of action is actions that it self contains more actions.
	/// </summary>
	public interface IInstallActionGroup
	{
		/// <summary>
		/// List of Sub Actions belonging to the Action Group.
		/// </summary>
		List<IInstallAction> SubActions { get; set; }
	}

	/// <summary>
	/// This type of actions are actions that it self contains a reference to data included in Target Satellites. 
	/// </summary>
	public interface IInstallActionWithZipData : IInstallAction
	{
		/// <summary>
		/// FileDataRepository - A reference to the Package file that inlied the resource in this action.
		/// </summary>
		IDataRepository FileDataRepository { get; set; }

		/// <summary>
		/// Source - Name of the zip file on the Resource, this will be 
		/// put into the variable store with the key DATAFILE_[SOURCE]
		/// </summary>
		string Source { get; set; }

		/// <summary>
		/// Returns a list that contains the names of the satellite data it references.
		/// </summary>
		/// <returns>List with the names of the satellites.</returns>
		List<string> GetSatellites();
	}

	/// <summary>
	/// This interface defines an install action.
	/// </summary>
	public interface IInstallAction
	{
		/// <summary>
		/// Describes the actions life span and when it should be executed. Always or Never
		/// </summary>
		[ActionProperty(false, DefaultValue = RunCondition.Always)]
		RunCondition Run { get; set; }

		/// <summary>
		/// Name of the INSTALL action to be executed
		/// </summary>
		[ActionProperty(true)]
		string Name { get; set; }

		/// <summary>
		/// Targets for the Actions.
		/// </summary>
		List<Target> Targets { get; set; }

		/// <summary>
		/// Sort Order of the Action in Resource context.
		/// </summary>
		int SortOrder { get; set; }

		/// <summary>
		/// Target parameters for this specific action.
		/// </summary>
		TargetParameterCollection TargetParameters { get; set; }

		/// <summary>
		/// Condition where this targets parameters should be executed.
		/// </summary>
		string Condition { get; set; }

		/// <summary>
		/// Notes for the Action.
		/// </summary>
		List<Notes.Note> ActionNotes { get; set; }

		/// <summary>
		/// Indicates if the action was generated as part of the build process.
		/// </summary>
		bool BuildGenerated { get; set; }

		/// <summary>
		/// Executes the Action
		/// </summary>
		/// <returns>True if the action succeeded.</returns>
		bool Execute(Target target);
	}

	/// <summary>
	/// This interface defines an action that supports uninstall.
	/// </summary>
	public interface IUninstallAble
	{
		/// <summary>
		/// Runs the uninstall process for this action.
		/// </summary>
		/// <returns></returns>
		bool Uninstall(Target target);
	}

	/// <summary>
	/// This interface defines an action that can be checked individually.
	/// </summary>
	public interface IAnalyzableAction
	{
		/// <summary>
		/// Run the analysis on this action and return the results.
		/// </summary>
		bool Check();

		/// <summary>
		/// Execute a repair on the defined area.
		/// </summary>
		/// <returns></returns>
		bool Execute();

		///Properties defined in Analyze package.
		#region Properties


		/// <summary>
		/// Populate from base properties being passed in from checker action
		/// </summary>
		/// <param name="target"></param>
		bool Populate(Target target);

		/// <summary>
		/// A general Title for this action (ex. Check user directory "MyDirectory")
		/// </summary>
		string CheckTitle { get; set; }

		/// <summary>
		/// The text to be displayed if this action has failed.
		/// </summary>
		string CheckFailedMessage { get; set; }

		/// <summary>
		/// The text to be displayed if this action has succeeded.
		/// </summary>
		string CheckSucceededMessage { get; set; }

		/// <summary>
		/// Any additional detail about we check that is being run.
		/// </summary>
		string CheckAdditionalInfoMessage { get; set; }

		/// <summary>
		/// Indicates if execute functionality is allowed if the check has failed.
		/// </summary>
		bool CanForceRepair { get; set; }

		/// <summary>
		/// Indicates if this action is enabled for analysis or not.
		/// </summary>
		bool IsEnabledForAnalysis { get; }

		#endregion //Properties
	}
}
