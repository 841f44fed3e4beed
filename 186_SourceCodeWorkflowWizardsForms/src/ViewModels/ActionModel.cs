namespace SourceCode.Workflow.Wizards.Forms.ViewModels
{
    using System.Diagnostics;
    using System.Text;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Forms.Utilities;
    using Property = SourceCode.Forms.Authoring.Property;

    /// <summary>
    /// Action Model
    /// </summary>
    [DebuggerDisplay("Action - {ID}")]
    public class ActionModel : ModelBase, IHandlerItem
    {
        /// <summary>
        /// Wrapped action. Set once in the constructor and never replaced, so every property below
        /// reads this same object.
        /// </summary>
        private Action _innerItem;

        /// <summary>
        /// Is this action enabled or not
        /// </summary>
        private bool _isEnabled;

        /// <summary>
        /// Only affects ImageSource. Setting it raises no change notification, so a bound icon will
        /// not refresh on its own when it changes.
        /// </summary>
        private bool _isDeployed;

        /// <summary>
        /// Creates a new Action Model Object
        /// </summary>
        /// <param name="action">Action to bind to</param>
        /// <param name="helper">Rule Helper</param>
        /// <param name="isDeployed">Whether this action has been deployed</param>
        /// <param name="isWorkList">Whether this action is related to workflows</param>
        public ActionModel(Action action, RuleHelper helper, bool isDeployed, bool isWorkList = false)
            : base(action.DefinitionGuid)
        {
            this._innerItem = action;
            this.IsDeployed = isDeployed;
            this.IsEnabled = this._innerItem.IsEnabled;
            this.IsWorkList = isWorkList;
            if (isWorkList)
            {
                // The tooltip is only filled for work list actions. For other actions Description
                // keeps whatever the base class gives it.
                this.SetToolTip();
            }

            // Runs last, after IsEnabled and IsWorkList are set, and stores the helper in
            // RuleHelper for later use.
            this.InitDisplayName(helper);
        }

        private void SetToolTip()
        {
            // The loop does not stop at the first match, so if several properties are named
            // "ActivityFullName" the last one wins. If none matches, Description is left
            // unchanged.
            foreach (Property prop in this._innerItem.Properties)
            {
                if (prop.Name == "ActivityFullName")
                {
                    this.Description = prop.Value;
                }
            }
        }

        /// <inheritdoc />
        protected override void InitDisplayName(RuleHelper helper)
        {
            this.RuleHelper = helper;
            StringBuilder displayName = new StringBuilder();
            // A trailing space is appended after the friendly name, so DisplayName always ends in
            // one space.
            displayName.Append(helper.GetActionFriendlyName(this._innerItem));
            displayName.Append(" ");
            this.DisplayName = displayName.ToString();
        }

        /// <summary>
        /// Gets or Sets the ID of the Preceding Action
        /// </summary>
        public System.Guid PrecedingactionID { get; set; }

        /// <summary>
        /// Gets or Sets the ID of the Following Action
        /// </summary>
        public System.Guid FollowingActionID { get; set; }

        /// <summary>
        /// Gets or Sets the ID of the Associated Handler
        /// </summary>
        public System.Guid HandlerID { get; set; }

        /// <summary>
        /// Gets the Inner item that this action is bound to
        /// </summary>
        public object InnerItem
        {
            get
            {
                return this._innerItem;
            }
        }

        /// <summary>
        /// Gets or Sets a value indicating whether this is a new action or not
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Gets or Sets a value indicating whether this is deployed or not
        /// </summary>
        public bool IsDeployed
        {
            get
            {
                return this._isDeployed;
            }

            set
            {
                this._isDeployed = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a workflow action
        /// </summary>
        public bool IsWorkList { get; private set; }

        /// <summary>
        /// Gets or Sets a value indicating whether this action is enabled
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
                // Only TextColor is raised here. IsOverriden also depends on this field but gets
                // no notification.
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
        /// Gets a value indicating whether this is a reference action
        /// </summary>
        public bool IsReference
        {
            get
            {
                return this._innerItem.IsReference;
            }
        }

        /// <summary>
        /// Gets the Indent for the action based on the position
        /// </summary>
        public string Indent
        {
            get
            {
                int indent = 0;
                // Adds one level when the handler is not the default type or has any conditions.
                if (this._innerItem.Handler.HandlerType != HandlerType.conditional || this._innerItem.Handler.Conditions.Count != 0)
                {
                    ++indent;
                }

                // Adds a second level only when both hold: a non-default handler and at least one
                // condition. For example, a non-default handler with two conditions gives 2.
                if (this._innerItem.Handler.HandlerType != HandlerType.conditional && this._innerItem.Handler.Conditions.Count > 0)
                {
                    ++indent;
                }

                Action action = this._innerItem;
                // Walks up through each enclosing action and adds one level per step. A
                // non-default handler with conditions at that level adds one more. The loop ends
                // only when a handler has no Action, so a cycle in the chain would never end.
                while (action.Handler.Action != null)
                {
                    action = action.Handler.Action;
                    ++indent;
                    if (action.Handler.HandlerType != HandlerType.conditional && action.Handler.Conditions.Count > 0)
                    {
                        ++indent;
                    }
                }

                // Gives a Thickness string with only the left margin set, at 20 units per level.
                // For example, indent 3 gives "60,0,0,0".
                return (indent * 20).ToString() + ",0,0,0";
            }
        }

        /// <summary>
        /// Called when Indent Changed
        /// </summary>
        public void IndentChanged()
        {
            // Indent is computed each time it is read, so the owner must call this after moving
            // the action for the list to re-read it.
            this.OnPropertyChanged("Indent");
        }

        /// <summary>
        /// Gets the Image Source
        /// </summary>
        public string ImageSource
        {
            get
            {
                // Not being deployed takes priority over location, so undeployed items always show
                // the deploy icon.
                if (!this.IsDeployed)
                {
                    return @"..\Resources\DeployItem.png";
                }

                if (!string.IsNullOrEmpty(this._innerItem.Properties["Location"]))
                {
                    // Matching is case-insensitive. An unknown location falls back to the form
                    // action icon.
                    switch (this._innerItem.Properties["Location"].ToLower())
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

                // An action with no Location shows the form icon. ConditionModel uses the form
                // action icon in this case instead.
                return @"..\Resources\Form.ico";
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is an overriden action
        /// </summary>
        public bool IsOverriden
        {
            get
            {
                // True when the local enabled flag differs from the wrapped action's own flag,
                // meaning it was toggled here without being written back.
                return !(this._isEnabled == this._innerItem.IsEnabled);
            }
        }

        /// <summary>
        /// Gets the action Handler
        /// </summary>
        public Handler Handler
        {
            get
            {
                return this._innerItem.Handler;
            }
        }
    }
}
