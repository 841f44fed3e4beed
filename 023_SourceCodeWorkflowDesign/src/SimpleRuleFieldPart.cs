using System;
using System.ComponentModel;
using System.Drawing.Design;

using SourceCode.Framework.Data;
using SourceCode.Framework.Shared;
using SourceCode.Framework;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SimpleRules;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// SimpleRuleFieldPart
    /// </summary>
    [Serializable]
    public sealed class SimpleRuleFieldPart : K2FieldPart
    {
        #region #Fields
        /// <summary>
        /// Identifier returned by ResolverId; it must stay constant for saved workflows.
        /// </summary>
        private const string _resolverId = "1213E0EE-6A9B-492e-944B-4DC0E7EC59EE";
        /// <summary>
        /// Built from the rule the first time it is needed and cached; replacing Rule clears it
        /// so that it is built again from the new rule.
        /// </summary>
        private Expression _expressionTree;
        private SimpleRule _rule;
        #endregion

        #region #Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleRuleFieldPart"/> class.
        /// </summary>
        public SimpleRuleFieldPart()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleRuleFieldPart"/> class.
        /// </summary>
        /// <param name="rule">The rule.</param>
        public SimpleRuleFieldPart(SimpleRule rule)
        {

            // Throws if rule is null; the part holds its own copy of the rule.
            _rule = rule.Clone<SimpleRule>();
        }

        #endregion

        #region #Public Properties

        /// <summary>
        /// Gets or sets the simple rule.
        /// </summary>
        /// <value>The rule.</value>
        public SimpleRule Rule
        {
            get
            {
                return _rule;
            }
            set
            {
                // The setter clears the cached expression tree, so runtime data reflects the new rule.
                _expressionTree = null;
                this.OnNotifyPropertyChanged<SimpleRule>("Rule", ref _rule, value);
            }
        }
        #endregion
        #region #K2FieldPart Override Methods
        /// <summary>
        /// Gets the description for the field part.
        /// </summary>
        /// <value></value>
        /// <returns>The value found in the Description property is presented in the Description tab of the property box.</returns>
        public override string Description
        { 
            get { return string.Empty; } 
        }

        /// <summary>
        /// Returns the message of the field part as it will appear in a workflow message. Used in combination with the <see cref="IMessageFieldResolver"/> interface.
        /// </summary>
        /// <value></value>
        public override string DesignTimeValue
        { 
            get { return string.Empty; } 
        }

        #endregion
        #region #GetRuntimeData
        /// <summary>
        /// Called when a valid runtime value should be retrieved.
        /// </summary>
        /// <returns></returns>
        public override string OnGetGetRuntimeData()
        {
            // A rule with no expressions gives empty runtime data.
            Expression expression = ExpressionTree;
            if (expression != null)
            {
                return ((IRuntimeDataProvider)expression).GetGetRuntimeData();
                
            }
            return string.Empty;
        }
		#endregion
        #region #GetSetRuntimeData

        /// <summary>
        /// Called when runtime data should be stored.
        /// </summary>
        /// <returns></returns>
        public override string OnGetSetRuntimeData()
        {
            Expression expression = ExpressionTree;
            if (expression != null)
            {
                return ((IRuntimeDataProvider)expression).GetSetRuntimeData();

            }
            return string.Empty;
        }
		#endregion
        #region #ResolverId

        /// <summary>
        /// Gets the field part resolver ID.
        /// </summary>
        /// <value></value>
        /// <returns>The resolver id.</returns>
        protected override string ResolverId
        {
            get { return SimpleRuleFieldPart._resolverId; }
        }
        #endregion

        #region #ExpressionTree
        /// <summary>
        /// Gets the expression tree.
        /// </summary>
        /// <value>The expression tree.</value>
        private Expression ExpressionTree
        {
            get
            {
                // Nothing is cached for a rule with no expressions, so it is checked again on each
                // call. A null Rule throws here.
                if (_expressionTree == null)
                {
                    if (Rule.Expressions.Count == 0)
                        return null;

                    _expressionTree = Rule.GetExpressionTree();
                }
                return _expressionTree;
            }
        }
        #endregion
        #region #Text

        /// <summary>
        /// Retrieves the text that describes or represents the field part.
        /// </summary>
        /// <value></value>
        /// <returns>The value found in the Text property is presented as an item inside the insert token drop-down list for the field part.</returns>
        public override string Text
        {
            get { return string.Empty; }
        }
        #endregion
        #region #ISerializable Overrride Methods
        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content. </param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // A null rule is not saved, and OnLoad then leaves the field null.
            if (_rule != null)                
                content.SetProperty("Rule", _rule);
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Rule"))
            {
                // A stored object that is not a SimpleRule loads as null.
                _rule = content.GetPropertyAsPersistableObject("Rule") as SimpleRule;
            }
        }
        #endregion

        #region #Clone/Dispose Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>A new object that is a copy of the current instance.</returns>
        public override T Clone<T>()
        {
            SimpleRuleFieldPart clone = base.Clone<SimpleRuleFieldPart>();
            if (_rule != null)
                clone._rule = _rule.Clone<SimpleRule>();
            return clone as T;
        }
        #endregion
    }
}
