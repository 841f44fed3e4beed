using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.Workflow.Design;
using SC = SourceCode.Workflow.Authoring;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
	/// <summary>
	/// A handler for <see cref="VotingOutcomeField"/> objects.
	/// </summary>
	public class VotingOutcomeFieldHandler : HandlerBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VotingOutcomeFieldHandler"/> class.
		/// </summary>
		public VotingOutcomeFieldHandler()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VotingOutcomeFieldHandler"/> class.
		/// </summary>
		/// <param name="controller">The component controller that is managing the messages.</param>
		public VotingOutcomeFieldHandler(Framework.ObjectModel.Core.ComponentController controller)
			: base(controller)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VotingOutcomeFieldHandler"/> class.
		/// </summary>
		/// <param name="controller">The component controller that is managing the messages.</param>
		/// <param name="view">The view used to assist in deployment.</param>
		/// <param name="processView">The process view.</param>
		public VotingOutcomeFieldHandler(Framework.ObjectModel.Core.ComponentController controller, ShapesView view, ProcessView processView)
			: base(controller, view, processView)
		{
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Deploys the specified <see cref="modelObject"/>.
		/// </summary>
		/// <param name="modelObject">The model object.</param>
		/// <returns>The deployed workflow object.</returns>
		public override T Deploy<T>(object modelObject)
		{
			if (modelObject == null)
			{
				throw new ArgumentNullException(nameof(modelObject));
			}

			// A modelObject that is not a VotingOutcomeField becomes null here, so the inner
			// Deploy throws ArgumentNullException for modelItem.
			return (T)this.Deploy(this.Controller, modelObject as VotingOutcomeField);
		}

		/// <summary>
		/// Deploys the specified model item.
		/// </summary>
		/// <param name="controller">The component controller.</param>
		/// <param name="modelItem">The model item.</param>
		/// <returns>The CALRELIO <see cref="ValueTypePart"/> object.</returns>
		internal object Deploy(Framework.ObjectModel.Core.ComponentController controller, VotingOutcomeField modelItem)
		{
			if (controller == null)
			{
				throw new ArgumentNullException(nameof(controller));
			}

			if (modelItem == null)
			{
				throw new ArgumentNullException(nameof(modelItem));
			}

			// Outcomes other than Approved and Rejected deploy as null.
			ValueTypePart votingOutcome = null;

			// Approved is stored as 0 and Rejected as 1; changing these numbers changes what
			// deployed workflows compare against.
			switch (modelItem.value)
			{
				case Framework.ObjectModel.Workflow.ConfiguredSmartFields.VotingOutcomeValues.Approved:
					votingOutcome = new ValueTypePart(0);
					break;
				case Framework.ObjectModel.Workflow.ConfiguredSmartFields.VotingOutcomeValues.Rejected:
					votingOutcome = new ValueTypePart(1);
					break;
			}

			// Unlike the other handlers, no view item is added, so a deployed voting outcome has
			// no link back to its internalId.
			return votingOutcome;
		}

		#endregion
	}
}
