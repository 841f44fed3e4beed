using System;
using SourceCode.Workflow.Runtime.Extenders;
using SourceCode.KO;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
	/// <summary>
	/// The base for email escalation actions that will be executed by the action extension.
	/// </summary>
	public abstract class EmailEscalationActionBase : EmailItem
	{
		#region Constructor
		protected EmailEscalationActionBase() : base()
		{ }
		#endregion

		#region Methods
		internal abstract void ConfigureToDestination();

		internal abstract void ConfigureToOriginator();

		/// <summary>
		/// Runs the specified context. This overload is defined for re-use in EF and AF.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="resolver">The resolver.</param>
		/// <exception cref="ArgumentNullException">If the context or resolver parameters are null.</exception>
		internal void Run(EscalationActionContextBase context, IResolverContext resolver)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			if (resolver == null)
				throw new ArgumentNullException("resolver");

			//launch
			Run(resolver, context.ProcessInstance.Logger);
		}

		internal override void ConfigureDestinations()
		{
			// Configured To, Cc and Bcc fields are added first, then the context-specific
			// recipients from the subclass.
			base.ConfigureDestinations();

			ConfigureToDestination();
			ConfigureToOriginator();
		}
		#endregion
	}
}
