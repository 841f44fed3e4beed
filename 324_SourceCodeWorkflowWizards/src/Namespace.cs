// These files import the namespaces below but use none of their types; the declarations give their
// using directives their namespaces.
namespace SourceCode.Design
{
}
namespace SourceCode.Framework.Wizards
{
}
namespace SourceCode.Framework.Wizard
{
}
namespace SourceCode.Framework.Management
{
}
namespace SourceCode.HostClientAPI
{
}
namespace SourceCode.Workflow.Authoring.Fields
{
}
namespace SourceCode.Workflow.Common.Client
{
}
namespace SourceCode.Workflow.Common.Configuration
{
}
namespace SourceCode.Workflow.Design.Activities
{
}
namespace SourceCode.Workflow.Design.Assemblies
{
}
namespace SourceCode.Workflow.Design.Controls.ObjectBrowser
{
}
namespace SourceCode.Workflow.Design.Escalations.Actions
{
}
namespace SourceCode.Workflow.Design.Escalations.Escalation
{
}
namespace SourceCode.Workflow.Design.OutputPanel
{
}
namespace SourceCode.Workflow.Design.Studio
{
}
namespace SourceCode.Workflow.Design.ToolboxActivities
{
}
namespace SourceCode.Workflow.Design.UIHints
{
}
namespace SourceCode.Workflow.EventProcesses.EventProcessItems
{
}
namespace SourceCode.Workflow.Functions.Management
{
}
namespace SourceCode.Workflow.Interop
{
}
namespace SourceCode.Workflow.Plugins.Escalations.Action
{
}
namespace SourceCode.Workflow.Plugins.Escalations.Authoring
{
}
namespace SourceCode.Workflow.Plugins.Escalations.Rule
{
}
namespace SourceCode.Workflow.Plugins.Mail.Authoring
{
}
namespace SourceCode.Workflow.Publishing
{
}
namespace SourceCode.Workflow.SmartObjects.Design.Controls.SmartObjectBrowser
{
}
namespace SourceCode.Workflow.VisualDesigners.Common.Controls
{
}
namespace SourceCode.Workflow.VisualDesigners.ModalForms
{
}
namespace SourceCode.Workflow.VisualDesigners.WizardHost.ProcessValidation
{
}
namespace SourceCode.Workflow.WizardFramework.Controls.Workflow
{
}
namespace SourceCode.Workflow.WizardFramework.Dialogs
{
}
namespace SourceCode.Workflow.WizardFramework.ModalWindow
{
}
namespace SourceCode.Workflow.Wizards.Assemblies
{
}
namespace SourceCode.Workflow.Wizards.DataFields.NewDataFieldWizardPages
{
}
namespace SourceCode.Workflow.Wizards.InfoPath.Designer.Wizards.EventItemWizardPages
{
}
namespace SourceCode.Workflow.Wizards.ProcessFinishRule.Resources
{
}
namespace SourceCode.Workflow.Wizards.References.Resources
{
}
namespace SourceCode.Workflow.Wizards.Worklist.Taskpages
{
}
namespace SourceCode.Workflow.Authoring.PluginItems.ContextPlugins
{
}
namespace SourceCode.SharePoint.Design
{
}
namespace SourceCode.Workflow.SharePoint.Common
{
}
namespace SourceCode.Workflow.Plugins.Wizard
{
}
