using System;
using SourceCode.Framework;
using System.Windows;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// An interface identifying a FieldPart Wizard
	/// </summary>
	public interface IK2FieldPartWizard : IWizard, IPropertyWizard
	{
		/// <summary>
		/// Called to initialize the K2FieldPart wizard with a specific part, must be called before checking the FieldPart property.
		/// </summary>
		/// <param name="part"></param>
		void InitializeFieldPart(K2FieldPart part);

		/// <summary>
		/// The initialized K2FieldPart
		/// </summary>
		K2FieldPart FieldPart { get; }

		/// <summary>
		/// Runs the wizard.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <param name="context">The context.</param>
		/// <param name="window">The window.</param>
		/// <returns>True/False whether or not to continue</returns>
		bool Run(IServiceProvider provider, object context, Window window);

		/// <summary>
		/// Runs the wizard.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <param name="context">The context.</param>
		/// <param name="windowHandle">The window.</param>
		/// <returns>True/False whether or not to continue</returns>
		bool Run(IServiceProvider provider, object context, IntPtr windowHandle);
	}
}
