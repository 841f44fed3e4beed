using System;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    /// <summary>
    /// SmartForm Field Handler: builds the form part of a SmartForm that the process refers to.
    /// </summary>
    public class SmartFormFieldHandler : HandlerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmartFormFieldHandler"/> class
        /// </summary>
        public SmartFormFieldHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }

        /// <summary>
        /// The form part of the SmartForm: named by the form's system name, shown by its title, with the form's id.
        /// </summary>
        internal FormPart CreateFormPart(SmartForm smartForm)
        {
            if (smartForm == null)
            {
                throw new ArgumentNullException(nameof(smartForm));
            }

            Guid formId;
            return new FormPart
            {
                Name = smartForm.name,
                DisplayName = string.IsNullOrEmpty(smartForm.title) ? smartForm.name : smartForm.title,
                ID = Guid.TryParse(smartForm.id, out formId) ? formId : Guid.Empty
            };
        }
    }
}
