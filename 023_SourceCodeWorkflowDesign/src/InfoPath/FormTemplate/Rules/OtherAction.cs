namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// Other represented rule actions that the editor cannot show or change property values.
	/// </summary>
	/// <remarks>
	/// A rule is made up of one or more actions. The condition for the rule determines whether the action is taken.
	/// </remarks>
	public class OtherAction : RuleAction {
		/// <summary>
		/// Only this assembly can create it; it stands for actions read from the template that the
		/// editor cannot represent.
		/// </summary>
		internal OtherAction() { 
		}

		/// <summary>
		/// This object does not support editing.
		/// </summary>
		/// <returns>False</returns>
		public override bool SupportEditing() {
			return false;
		}
	}
}
