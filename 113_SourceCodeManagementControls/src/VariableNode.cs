/*
 * Tree node for a variable that builds its children on expand and drops them on deactivate. It
 * also keeps an editable text Value in step with the variable's value. Expansion adds nodes for
 * the return type and, when it implements ITypedItem, for the value, using null, duplicate and
 * recursion guards. Setting Value writes a new ValueRef into the variable only when the variable
 * holds a ValueRef whose text differs, and model changes to the variable's Value refresh the text.
 * The node cannot be removed and is always hidden.
 */
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    internal class VariableNode : MemberItemNode
    {
        /// <summary>
        /// Cached display text; the setter compares against it so that assigning unchanged text
        /// raises no change notification.
        /// </summary>
        private string _value;

        public VariableNode(Variable variable)
            : base(variable)
        {
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            CheckVisibility();
        }

        protected override void OnExpand()
        {
            base.OnExpand();

            DeactivateModelEvents();

            // Children are built only when none exist. OnDeactivate clears them, so the next
            // expansion rebuilds them from the current variable.
            if (Nodes.Count == 0)
            {
                var underlyingItem = (Variable)UnderlyingItem;
                var returnType = underlyingItem.ReturnType;
                if (returnType != null)
                {
                    var viewModelNode = Model.CreateNode(this, returnType);
                    if (viewModelNode != null && !Nodes.Contains(viewModelNode) && !ViewModelNode.IsRecursiveItem(this, viewModelNode))
                        Nodes.Add(viewModelNode);
                }

                var item = underlyingItem.Value;
                if (item is ITypedItem)
                {
                    var viewModelNode = Model.CreateNode(this, item);
                    if (viewModelNode != null && !Nodes.Contains(viewModelNode) && !ViewModelNode.IsRecursiveItem(this, viewModelNode))
                        Nodes.Add(viewModelNode);
                }
            }

            ActivateModelEvents();

            CheckVisibility();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            if (Nodes.Count > 0)
                Nodes.Clear();
            CheckVisibility();
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    var variable = (Variable)UnderlyingItem;
                    // Only literal values are written back. If the variable holds any other
                    // expression, the text is still cached and announced, but the variable is left
                    // untouched.
                    if (variable.Value is ValueRef)
                    {
                        var valueRef = variable.Value as ValueRef;
                        if (valueRef != null)
                        {
                            // A null literal compares as the empty string, so setting "" on a null
                            // literal leaves the variable alone. A replacement ValueRef keeps the
                            // old literal's data type.
                            var strOldValue = valueRef.Value == null ? string.Empty : valueRef.Value.ToString();
                            if (strOldValue != value)
                                variable.Value = new ValueRef(valueRef.DataType, value);
                        }
                    }

                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            var variable = (Variable)UnderlyingItem;
            Type = UIModelConstants.GetItemType(variable);
            // This goes through the Value setter, which compares the rendered text with the
            // literal's ToString text and writes a new ValueRef back only when they differ.
            Value = ExpressionVisitor.Default.GetExpressionString(variable.Value);
        }

        public override bool CanRemove
        {
            get { return false; }
        }

        protected internal override void CheckVisibility()
        {
            Visible = false;
        }

        protected override void OnModelItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A ReturnType change passes straight to the base handler; only a Value change
            // re-renders the text first.
            if (e.PropertyName == "Value" || e.PropertyName == "ReturnType")
            {
                if (e.PropertyName == "Value")
                    Value = ExpressionVisitor.Default.GetExpressionString(((Variable)UnderlyingItem).Value);
            }
            base.OnModelItemPropertyChanged(sender, e);
        }
    }
}
