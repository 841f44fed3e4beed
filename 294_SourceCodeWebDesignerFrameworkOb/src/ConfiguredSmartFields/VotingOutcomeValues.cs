/*
 * Six explicitly numbered voting outcome values, running from 1 through 6.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    public enum VotingOutcomeValues { allOutcomes = 1, oneOutcomeOnly = 2, multiplechoice = 3, yesno = 4, Approved = 5, Rejected = 6 }
}
