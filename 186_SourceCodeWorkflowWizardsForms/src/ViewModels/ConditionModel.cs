namespace SourceCode.Workflow.Wizards.Forms.ViewModels
{
    using System.Diagnostics;
    using System.Text;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Forms.Authoring.Filters;
    using SourceCode.Forms.Utilities;

    /// <summary>
    /// Condition Model
    /// </summary>
    [DebuggerDisplay("Condition - {ID}")]
    public class ConditionModel : ModelBase, IHandlerItem
    {
        /// <summary>
        /// Wrapped condition. Set once in the constructor and read by every property below.
        /// </summary>
        private Condition _condition;

        private bool _isEnabled;

        /// <summary>
        /// Fixed at construction. Unlike ActionModel, the indent is supplied by the caller and not
        /// derived from the handler chain, and nothing here raises a change for it.
        /// </summary>
        private int _indentLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionModel"/> class.
        /// </summary>
        /// <param name="condition">Condition to bind to</param>
        /// <param name="helper">Rule Helper</param>
        /// <param name="isDeployed">Whether this condition has been deployed</param>
        /// <param name="isWorkList">Whether this condition is related to workflows</param>
        /// <param name="indentLevel">Indent level of this condition</param>
        public ConditionModel(Condition condition, RuleHelper helper, bool isDeployed, bool isWorkList = false, int indentLevel = 0)
            : base(condition.DefinitionGuid)
        {
            this._indentLevel = indentLevel;
            this._condition = condition;
            this.IsDeployed = isDeployed;
            this.IsEnabled = this._condition.IsEnabled;
            this.IsWorkList = isWorkList;
            if (isWorkList)
            {
                // Filled only for work list conditions. Description keeps its base value
                // otherwise.
                this.SetToolTip();
            }
            
            this.InitDisplayName(helper);
        }

        private void SetToolTip()
        {
            // A tooltip is only produced for a single equality of the form workflow property
            // "CurrentWorkflowActivityName" equals a constant value. Any other shape leaves
            // Description unchanged.
            if (this._condition.Expressions.Count == 1 && this._condition.Expressions[0] is Equals)
            {
                Equals exp = (Equals)this._condition.Expressions[0];
                if (exp.Left is PropertyExpression && exp.Right is ValueExpression)
                {
                    PropertyExpression left = (PropertyExpression)exp.Left;
                    ValueExpression right = (ValueExpression)exp.Right;

                    if (left.SourceType == PropertyExpressionSourceType.Workflow && left.SourceID == "CurrentWorkflowActivityName")
                    {
                        // ToString is called on the value without a null check, so a null value
                        // would throw here during construction.
                        this.Description = right.Value.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is an overriden condition
        /// </summary>
        public bool IsOverriden
        {
            get
            {
                // True when the local enabled flag no longer matches the wrapped condition's own
                // flag.
                return !(this._isEnabled == this._condition.IsEnabled);
            }
        }

        /// <summary>
        /// Gets or Sets a value indicating whether this condition has been deployed to the server
        /// </summary>
        public bool IsDeployed { get; set; }

        /// <summary>
        /// Gets a value indicating whether this is a workflow condition
        /// </summary>
        public bool IsWorkList { get; private set; }

        /// <summary>
        /// Gets or Sets a value indicating whether this condition is enabled or not
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }

            set
            {
                this._isEnabled = value;
                // Only TextColor is raised. Bindings to IsEnabled or IsOverriden are not notified
                // by this setter.
                this.OnPropertyChanged("TextColor");
            }
        }

        /// <summary>
        /// Gets the color of the text
        /// </summary>
        public string TextColor
        {
            get
            {
                if (this.IsEnabled)
                {
                    return "Black";
                }

                return "LightGray";
            }
        }

        /// <summary>
        /// Gets the Back color of the text box
        /// </summary>
        public string BackColor
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a reference condition
        /// </summary>
        public bool IsReference
        {
            get
            {
                return this._condition.IsReference;
            }
        }

        /// <summary>
        /// Gets the inner item that this wraps
        /// </summary>
        public object InnerItem
        {
            get
            {
                return this._condition;
            }
        }

        /// <summary>
        /// Gets the indent based on the position of this in the event
        /// </summary>
        public string Indent
        {
            get
            {
                // Left margin only, at 20 units per level. For example, level 2 gives "40,0,0,0".
                return (this._indentLevel * 20).ToString() + ",0,0,0";
            }
        }

        /// <summary>
        /// Gets the Image Source
        /// </summary>
        public string ImageSource
        {
            get
            {
                // Undeployed takes priority over location.
                if (!this.IsDeployed)
                {
                    return @"..\Resources\DeployItem.png";
                }

                if (!string.IsNullOrEmpty(this._condition.Properties["Location"]))
                {
                    // Matching is case-insensitive, and unknown locations fall back to the form
                    // action icon.
                    switch (this._condition.Properties["Location"].ToLower())
                    {
                        case "view":
                            return @"..\Resources\ViewAction.png";
                        case "form":
                            return @"..\Resources\Form.ico";
                        case "state":
                            return @"..\Resources\FormAction.png";
                        case "subform":
                            return @"..\Resources\SubForm.png";
                        default:
                            return @"..\Resources\FormAction.png";
                    }
                }
                
                // A missing Location gives the form action icon here, unlike ActionModel, which
                // gives the form icon.
                return @"..\Resources\FormAction.png";
            }
        }

        /// <summary>
        /// Gets the Handler attached to this condition
        /// </summary>
        public Handler Handler
        {
            get
            {
                return this._condition.Handler;
            }
        }

        /// <inheritdoc />
        protected override void InitDisplayName(RuleHelper helper)
        {
            this.RuleHelper = helper;
            StringBuilder displayName = new StringBuilder();
            // A trailing space is appended, matching ActionModel's display name format.
            displayName.Append(helper.GetConditionFriendlyName(this._condition));
            displayName.Append(" ");
            this.DisplayName = displayName.ToString();
        }
    }
}
