/*
 * Holds a pair of importer and exporter strings in a plain struct with public fields.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages
{
    public struct SmartWizardResolverDefinition{
        public string importer;
        public string exporter;
    }
}
