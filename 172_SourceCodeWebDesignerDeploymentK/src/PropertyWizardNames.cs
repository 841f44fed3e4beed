/*
 * Holds a GUID-format string constant named OutcomeSucceedingRule.
 */
namespace SourceCode.WebDesigner.Deployment.K2Process
{
	public sealed class PropertyWizardNames
	{
		public const string OutcomeSucceedingRule = "C76701EE-F9D5-40f8-AD2B-0E954A21DF3D";
	}
}
