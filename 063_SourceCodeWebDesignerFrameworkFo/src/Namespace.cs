// Files of the forms framework import these namespaces but use none of their types; these declarations give those
// using directives their namespaces.
namespace SourceCode.HostClientAPI {}
namespace SourceCode.Configuration.EnvironmentSettings.Client {}
namespace SourceCode.ContextPlugin.DataTableCache {}
namespace SourceCode.Data.ManagementDataSetTableAdapters {}
namespace SourceCode.WebDesigner.FrameworkForms.Utilities {}
namespace SourceCode.Workflow.Design.Interfaces {}
namespace SourceCode.Forms.Client.Utilities {}
namespace SourceCode.HostClientAPI.BaseAPICall {}
