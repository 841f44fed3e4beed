/*
 * Exposes one shared integer validation code for the web workflow designer.
 */
namespace SourceCode.Runtime.Services.WebDesigner
{
    public class WebWorkflowValidationCodes
    {
		/// <summary>
		/// Being static readonly, not const, other assemblies read this value at runtime.
		/// </summary>
		public static readonly int IncompatibleWorkflow = 2004;
    }
}
