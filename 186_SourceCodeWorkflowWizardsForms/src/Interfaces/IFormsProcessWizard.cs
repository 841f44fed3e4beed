/*
 * Extends the shared forms wizard contract for a process with its rules, the available and chosen
 * action with its parameter mappings, and a folio mapping.
 */
using System.Collections.ObjectModel;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Wizards.Forms.ViewModels;
using System;

namespace SourceCode.Workflow.Wizards.Forms.Interfaces
{
    interface IFormsProcessWizard : IFormsWizard
    {
        ObservableCollection<RuleModel> Rules { get; }

        HandlerItemCollection Actions { get; }
        ActionModel Action { get; set; }
        ObservableCollection<MappingModel> ActionParameters { get; }

        Mapping Folio { get; set; }
    }
}
