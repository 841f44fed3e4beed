// The SharePoint wizards' shared helpers (SourceCode.Workflow.Wizards.SharePoint.Common.Shared)
// build their metadata schemas with XMLSchemaHelper's internal methods.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SourceCode.Workflow.Wizards")]
