/*
 * Hidden reference to a variable that exposes the variable's value as text. The value is kept in
 * step from two sources: changes to the underlying VariableRef's Value, rendered through
 * ExpressionVisitor, and Value changes on a linked VariableNode. Activation expands the node,
 * adding a child for the value when it is a typed item.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
	internal class VariableNodeRef : MemberRefNode
	{
		#region Member Varaibles

		/// <summary>
		/// Backing field for Value; it starts null until ResolveProperties or a change handler sets
		/// it.
		/// </summary>
		private string _value;

		#endregion Member Varaibles

		#region Constructors

		public VariableNodeRef(VariableRef variableRef) : base(variableRef) { }

		#endregion Constructors

		#region Public Properties

		public string Value
		{
			get { return _value; }
			set
			{
				// String equality, so setting the same text again raises no PropertyChanged.
				if (_value != value)
				{
					_value = value;
					OnPropertyChanged("Value");
				}
			}
		}

		#endregion Public Properties

		#region Protected Methods

		protected override void OnActivate()
		{
			base.OnActivate();

			this.Expand();
		}

		protected override void OnExpand()
		{
			base.OnExpand();

			RefBase underlyingValueItem = ((VariableRef)this.UnderlyingItem).Value;
			// Only typed values get a child node; literal or other values appear only as text in
			// Value.
			if (underlyingValueItem is ITypedItem)
			{
				ViewModelNode valueNode = Model.CreateNode(this, underlyingValueItem);
				// Skips null nodes, duplicates on repeated expansion, and values that would
				// recurse into this node.
				if (valueNode != null && !Nodes.Contains(valueNode) && !ViewModelNode.IsRecursiveItem(this, valueNode))
					Nodes.Add(valueNode);
			}
		}

		protected override void OnLinkedNodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Copies the linked node's text as is; the handler below instead re-renders the
			// underlying expression.
			if (e.PropertyName == "Value" && this.Model != null && this.LinkedNode != null && this.LinkedNode is VariableNode)
				this.Value = ((VariableNode)this.LinkedNode).Value;

			base.OnLinkedNodePropertyChanged(sender, e);
		}

		#endregion Protected Methods

		#region Protected Internal Methods

		protected internal override void ResolveProperties()
		{
			base.ResolveProperties();

			VariableRef variable = (VariableRef)this.UnderlyingItem;
			this.Type = UIModelConstants.GetItemType(variable);
			// The same rendering is repeated in OnModelItemPropertyChanged, so both paths give
			// identical text for the same expression.
			this.Value = ExpressionVisitor.Default.GetExpressionString(variable.Value);
		}

		protected override void OnModelItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Value")
				this.Value = ExpressionVisitor.Default.GetExpressionString(((VariableRef)this.UnderlyingItem).Value);

			base.OnModelItemPropertyChanged(sender, e);
		}

		protected internal override void CheckVisibility()
		{
			// Always hidden, whatever its link or comparison state.
			this.Visible = false;
		}

		#endregion Protected Internal Methods
	}
}
