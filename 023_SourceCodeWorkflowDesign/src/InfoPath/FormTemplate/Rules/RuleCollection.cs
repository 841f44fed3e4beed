using System;
using System.Collections.Generic;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// A collection of rules with none unique name.
	/// </summary>
	/// <remarks>
	/// The rule file can contain multiple rules.
	/// Each rule in the rule file must have a unique name.
	/// </remarks>
	public class RuleCollection : DesignerNameCollection {
		#region constructor
		internal RuleCollection(RuleSet parent)
			: base(parent) { }
		#endregion

		#region Properties
		/// <summary>
		/// Gets a value indicating whether [has in valid rules].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [has in valid rules] value contains invalid rules;
		/// 	<c>false</c> otherwise.
		/// </value>
		public bool HasInValidRules {
			get {
				// A rule counts as invalid only through its actions; the condition is not checked.
				foreach(Rule rule in this) {
					if(rule.Actions.ContainsInvalidActions)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Indexer
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public new Rule this[int index] {
			get { return base[index] as Rule; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Indexer
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public new Rule this[string name] {
			get { return base[name] as Rule; }
			set { base[name] = value; }
		}

		#endregion
		#region Public Methods

		public int Add(Rule item) {
			return base.Add(item);
		}

		public void Insert(int index, Rule item) {
			base.Insert(index, item);
		}

		public bool Contains(string name) {
			return base.Contains(name);
		}

		public int IndexOf(string name) {
			return base.IndexOf(name);
		}

		public void Remove(string name) {
			base.Remove(name);
		}
		#endregion
	}
}
