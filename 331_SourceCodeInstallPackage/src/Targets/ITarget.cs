using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Preservation;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Targets
{
	/// <summary>
	/// Defines the properties of an installation target.
	/// </summary>
	public interface ITarget
	{
        /// <summary>
        /// This method is responsible for performing the action.
        /// </summary>
        /// <returns></returns>
		bool Execute();

		/// <summary>
		/// Raised when the target has finished running.
		/// </summary>
		event EventHandler ExecutionComplete;

		/// <summary>
		/// This method is responsible for persisting the action as an XML node.
		/// </summary>
		/// <returns></returns>
		XmlNode Save();

		/// <summary>
		/// Get or set the unique target identifier.
		/// </summary>
		string ID { get; set; }

		/// <summary>
		/// Gets or sets the installer component that this target will execute.
		/// </summary>
		IInstallAction Action { get; set; }

		/// <summary>
		/// Gets whether this target is a static target used for system beginning or end parent.
		/// </summary>
		bool Static { get; set; }

		/// <summary>
		/// Gets or sets the condition under which this target executes
		/// </summary>
		string Condition { get; set; }

		/// <summary>
		/// Gets whether this target should log execution warnings as warnings.
		/// </summary>
		bool LogWarning { get; set; }

		/// <summary>
		/// Gets whether this target should log execution errors as errors.
		/// </summary>
		bool LogError { get; set; }

		/// <summary>
		/// Gets the collection of targets that are linked for execution purposes.
		/// </summary>
		string[] LinkedComponentIds { get; }

		/// <summary>
		/// Records the link to the given component id in LinkedComponentIds.
		/// </summary>
		void EnsureLink(string componentId);

		/// <summary>
		/// Determines whether this target has already been installed on the local system.
		/// </summary>
		/// <returns></returns>
		bool Installed();

		/// <summary>
		/// Returns a value based on the specified property name and value from the target.
		/// </summary>
		/// <param name="targetParameter">Parameter to be resolved to value</param>
		/// <param name="replaceSmartVariable">Only retrieves the value once smart variables have been replaced if true</param>
		/// <returns></returns>
		string GetValue(TargetParameter targetParameter, bool replaceSmartVariable = true);

		/// <summary>
		/// Allows a target to copy all of its settings to another target.
		/// </summary>
		/// <param name="target"></param>
		void ExposeProperties(ITarget target);

		/// <summary>
		/// Gets or sets the target attribute
		/// </summary>
		TargetAttribute Attribute { get; set; }

		/// <summary>
		/// Gets or sets the preservation data collection
		/// </summary>
		PreservationDataCollection PreservationData { get; set; }

		/// <summary>
		/// Gets a list of parameters for the component
		/// </summary>
		Dictionary<string, string> Parameters { get; }

		/// <summary>
		/// Adds a parameter to the parameter list
		/// </summary>
		/// <param name="parameter"></param>
		void UpdateParameter(KeyValuePair<string, string> parameter);

		/// <summary>
		/// Gets the destination the action works on.
		/// </summary>
		string Destination { get; }

		/// <summary>
		/// Returns the variables the target's values refer to.
		/// </summary>
		List<string> GetVariables();

		/// <summary>
		/// Replaces the variables in the target's values.
		/// </summary>
		void UpdateVariables(VariableCollection variables);
	}
}
