/*
 * Extends the shared forms wizard contract with what a client event needs: the runtime URL, form
 * parameters, view instances and item references. It also covers the rules run on load, on submit
 * and after submit, the chosen load and submit actions with their result and parameter mappings,
 * and flags that show or hide the rule pages.
 */
using System.Collections.ObjectModel;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.Forms.ViewModels;

namespace SourceCode.Workflow.Wizards.Forms.Interfaces
{
    interface IFormsClientEventWizard : IFormsWizard
    {
        ArtifactLibraryFieldPart RuntimeUrl { get; set; }
        ObservableCollection<FormParameterModel> FormParameters { get; }
        ObservableCollection<RuleModel> LoadRules { get; }
        ObservableCollection<RuleModel> SubmitRules { get; }
        HandlerItemCollection LoadActions { get; }
        ActionModel LoadAction { get; set; }
        ObservableCollection<MappingModel> LoadActionResults { get; }
        ObservableCollection<RuleModel> AfterSubmitRules { get; }
        HandlerItemCollection SubmitActions { get; }
        ActionModel SubmitAction { get; set; }
        ObservableCollection<MappingModel> SubmitActionParameters { get; }
        bool IsSetRulePageVisible { get; set; }
        bool IsSetRuleParametersPageVisible { get; set; }
        ObservableCollection<ItemReferenceModel> ItemReferences { get; }
        ObservableCollection<ViewInstanceModel> ViewInstances { get; }
    }
}
