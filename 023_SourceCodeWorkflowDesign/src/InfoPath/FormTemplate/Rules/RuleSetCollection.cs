using System;
using System.Collections.Generic;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// A rule set collection is a collection of rule sets with non unique names.
	/// </summary>
	/// <remarks>
	/// A form template can have multiple rule sets.
	/// </remarks>
	public class RuleSetCollection : DesignerNameCollection {
		#region constructor
		internal RuleSetCollection(Solution parent)
			: base(parent) { }
		#endregion

		#region Properties
		/// <summary>
		/// Gets a value indicating whether [contains invalid rules].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [contains invalid rules] value contains invalid rules;
		/// 	<c>false</c> otherwise.
		/// </value>
		public bool ContainsInvalidRules {
			get {
				// Returns on the first rule set with an invalid rule; an empty collection gives
				// false.
				foreach(RuleSet ruleSet in this) {
					if(ruleSet.Rules.HasInValidRules)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Gets a list of invalid rules.
		/// </summary>
		/// <value>The invalid rules.</value>
		public List<Rule> InvalidRules {
			get {
				List<Rule> result = new List<Rule>();

				foreach(RuleSet ruleSet in this) {
					// Only the rules holding an invalid action are added.
					if(ruleSet.Rules.HasInValidRules) {
						foreach(Rule rule in ruleSet.Rules) {
							if(rule.Actions.ContainsInvalidActions)
								result.Add(rule);
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Gets a list of all the rules.
		/// </summary>
		/// <value>The rules.</value>
		public List<Rule> AllRules {
			get {
				List<Rule> result = new List<Rule>();

				// Rules come in rule-set order, then rule order within each set.
				foreach(RuleSet ruleSet in this) {
					foreach(Rule rule in ruleSet.Rules) {
						result.Add(rule);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Indexer
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public new RuleSet this[int index] {
			get { return base[index] as RuleSet; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Indexer
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public new RuleSet this[string name] {
			get { return base[name] as RuleSet; }
			set { base[name] = value; }
		}

		#endregion

		#region Public Methods

		public int Add(RuleSet item) {
			return base.Add(item);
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
