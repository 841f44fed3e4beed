using System;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// A rule action is one or more actions performed by a rule when the condition for the rule is satisfied.
	/// </summary>
	/// <remarks>
	/// A rule is made up of one or more actions. The condition for the rule determines whether the actions are taken.
	/// </remarks>
	public abstract class RuleAction : DesignerObject , IRuleAction {
		protected string _invalidMessage;

		/// <summary>
		/// Initializes a new instance of the <see cref="RuleAction"/> class.
		/// </summary>
		public RuleAction(){}

		#region Internal Properties
		internal Rule Parent {
			get {
				return base.Parent as Rule;
			}
		}

		#endregion

		#region Validation
		/// <summary>
		/// Validates arguments that do not have a parent attribute existing.
		/// </summary>
		/// <param name="key">Validator flag.</param>
		/// <param name="name">Name of the argument.</param>
		/// <param name="value">Value to check.</param>
		protected override void ValidateArgument(string key, string name, object value) {
			// An adapter fails if it has no parent, or if its parent is a DataObject that itself
			// has no parent, meaning it was never added to the data connection collection.
			if(key.CompareTo("AdapterNoParent") == 0) {
				if((value as DataAdapter).Parent == null ||
				(((value as DataAdapter).Parent is DataObject) && 
				((value as DataAdapter).Parent).Parent == null))
					throw new ArgumentException("The adapter has not been added to the data connection collection. First add the adapter to the data connection collection.");
			}
			// Base validation still runs after the parent check for every key.
			base.ValidateArgument(key, name, value);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets a value that indicates whether this object is valid.
		/// </summary>
		/// <value></value>
		public virtual bool IsValid {
			// Actions are valid by default; subclasses override to report problems.
			get {
				return true;
			}
		}

		/// <summary>
		/// Gets the invalid message returned if invalid.
		/// </summary>
		/// <value></value>
		public string InvalidMessage {
			get {
				return _invalidMessage;
			}
			protected set {
				_invalidMessage = value;
			}
		}
		#endregion
	}
}
