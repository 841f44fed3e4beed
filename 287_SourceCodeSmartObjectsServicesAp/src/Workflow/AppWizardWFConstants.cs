namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    /// <summary>
    /// The trailing comma is allowed and adds no member.
    /// </summary>
    public enum ApplicationType 
    {
        DataApproval,

        Survey,

        DataCollaboration,
    }

    /// <summary>
    /// Approval and collaboration templates come in one-step and two-step forms, each with an
    /// optional rework variant.
    /// </summary>
    public enum ProcessTemplate
    {
        //One Step Approval
        OneStepApproval,

        //One Step Rework Approval
        OneStepReworkApproval,

        //Two Step Approval
        TwoStepApproval,

        //Two Step Rework Approval
        TwoStepReworkApproval,

        //Survey
        Survey,

        //One Step Collaboration
        OneStepCollab,

        //One Step Collaboration with Rework
        OneStepReworkCollab,

        //Two Step Collaboration
        TwoStepCollab,

        //Two Step Collaboration with Rework
        TwoStepReworkCollab,
    }

    public enum ExternalReferenceFieldType
    {
        Input,
        Return
    }
}
