/*
 * Reference node to a process that sends its error-count changes to an enclosing web process node
 * when there is one. It hides itself when the linked process has a thin client. Activation and
 * linked-node notifications are passed straight to the base class.
 */
using System;
using Res = SourceCode.Management.Controls.Resources;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class ProcessNodeRef : ComplexTypeNodeRef
	{
		#region Public Properties

		/// <summary>
		/// Null when the parent is not a WebProcessNode, which makes both error-count overrides
		/// fall back to the base behaviour.
		/// </summary>
		public WebProcessNode WebProcessNode => Parent as WebProcessNode;

		#endregion //Public Properties
		#region .ctor

		public ProcessNodeRef(TypeRef typeRef) : base(typeRef) { }

		#endregion

		#region Protected Methods

		protected override void OnActivate()
		{
			base.OnActivate();
		}

		#endregion //Protected Methods

		#region Protected Internal Methods

		protected internal override void OnLinkedNodeAdded(ViewModelNode linkedNode)
		{
			base.OnLinkedNodeAdded(linkedNode);
		}

		protected internal override void OnLinkedNodeRemoving(ViewModelNode linkedNode)
		{
			base.OnLinkedNodeRemoving(linkedNode);
		}

		#endregion //Protected Internal Methods

		#region Protected Properties

		/// <summary>
		/// Counts are kept on the web process parent instead of going through the base handling;
		/// the increment below is routed the same way.
		/// </summary>
		protected override void OnDecrementDirectErrorCount()
		{
			if (WebProcessNode != null)
				WebProcessNode.DecrementDirectErrorCount();
			else
				base.OnDecrementDirectErrorCount();
		}

		protected override void OnIncrementDirectErrorCount()
		{
			if (WebProcessNode != null)
				WebProcessNode.IncrementDirectErrorCount();
			else
				base.OnIncrementDirectErrorCount();
		}

		protected internal override void CheckVisibility()
		{
			// Tested before the error case, so a linked process with a thin client stays hidden
			// even when its comparison result is an error. The cast throws if the linked node is
			// not a ProcessNode.
			if (LinkedNode != null && ((ProcessNode)LinkedNode).HasThinClient)
			{
				this.Visible = false;
				return;
			}

			// Null-conditional, so a node with no comparison result skips this and uses the base
			// visibility rule.
			if (ComparisonResult?.Type == ValidationResultType.Error)
			{
				this.Visible = true;
				return;
			}

			base.CheckVisibility();
		}
		#endregion //Protected Properties
	}
}
