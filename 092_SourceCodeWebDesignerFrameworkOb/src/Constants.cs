/*
 * Groups fixed strings by use into nested static classes: sub-workflow call settings, reference
 * path names, and process scope names.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Core
{
	public static class Constants
	{
		public static class ConstantCallSubWorkflow
		{
			public const string callSubWorkflowAccountK2Server = "K2 Server";
			public const string callSubWorkflowAccountOriginator = "Originator";
			public const string callSubWorkflowEnvironmentFieldName = "Workflow Server";
			public const string scope = "Process";
		}

		public static class ConstantReferences
		{
			public const string externalReferenceDefinitions = ".externalReferenceDefinitions";
			public const string itemReferenceConfiguration = "configuration.itemReferences";
		}

		public static class K2ProcessConstants
		{
			public static class Scope
			{
				/// <summary>
				/// nameof yields the identifier as written, so Activity is "Activity" and Process
				/// is "Process", matching the scope value in ConstantCallSubWorkflow.
				/// </summary>
				public const string Activity = nameof(Activity);
				public const string Process = nameof(Process);
			}
		}
	}
}
