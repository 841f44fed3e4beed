using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;


namespace SourceCode.Workflow.Design.Exceptions 
{
	/// <summary>
	/// Links this wizard definition to ExceptionImage as its designer image.
	/// </summary>
	[K2ImageAttribute(typeof(ExceptionImage))]
	public class ExceptionPropertyWizardDefinition : global::SourceCode.Framework.PropertyWizardDefinition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExceptionPropertyWizardDefinition"/> class.
		/// </summary>
		public ExceptionPropertyWizardDefinition()
            : base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExceptionPropertyWizardDefinition"/> class.
		/// </summary>
		/// <param name="element">The element.</param>
		public ExceptionPropertyWizardDefinition(PropertyWizardElement element)
            : base(element)
		{ }

        /// <summary>
        /// Disposal is left entirely to the base definition.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
	}
}
