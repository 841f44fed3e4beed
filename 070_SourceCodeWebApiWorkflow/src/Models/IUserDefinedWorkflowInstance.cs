/*
 * Extends IXmlFieldsItemReferencesDataFields with a folio, a required ExpectedDuration and an
 * optional Priority.
 */
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Models {

    public interface IUserDefinedWorkflowInstance : IXmlFieldsItemReferencesDataFields {

        string Folio { get; set; }
        int ExpectedDuration { get; set; }
        int? Priority { get; set; }
    }

}
