/*
 * Shared helpers for the process and activity wizards. They fetch or create a process's property
 * wizard definition, steer the forms tree in the object browser to a context and path, and build
 * the event condition that compares the current workflow activity with a process value. SetContext
 * finds the environment plugin among the object browser plugins and takes its forms plugin's root
 * item. It writes the context and limit path on that item. When a path was given or the context
 * changed, it then walks the tree, refreshing items along the path, before replacing the browser's
 * selected path.
 */
namespace SourceCode.Workflow.Wizards.Forms
{
    using System;
    using System.Collections.Generic;
    using SourceCode.Framework;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Forms.Authoring.Filters;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Forms;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.Plugins.Forms.Environment;
    using EnvironmentSettings = SourceCode.Workflow.Plugins.EnvironmentSettings;
    using Plugins = SourceCode.Workflow.Plugins;
    using Forms = SourceCode.Workflow.Plugins.Forms;

    /// <summary> Helper Class for common methods between process/activity wizards </summary>
    internal static class WizardHelper
    {
        #region Internal Methods

        /// <summary>
        /// Gets the process property wizard definition.
        /// </summary>
        /// <param name="process">The process.</param>
        /// <returns>ProcessPropertyWizardDefinition.</returns>
        internal static ProcessPropertyWizardDefinition GetProcessPropertyWizardDefinition(Process process)
        {
            // Returns the definition already on the process and adds one only when Get returns
            // null.
            return ProcessPropertyWizardDefinition.Get(process) ?? ProcessPropertyWizardDefinition.Add(process);
        }

        /// <summary>
        /// Sets the context.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="enumValue">The enum value.</param>
        /// <param name="treePath">The tree path.</param>
        internal static void SetContext(IServiceProvider service, FormsContextEnum enumValue, string[] treePath)
        {
            // True only for a non-empty caller path; a null or empty path keeps the browser's
            // current selection and leaves the limit path empty.
            bool wizardTreePath = false;
            System.Collections.Generic.List<string> limitTreePath = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<TreeItemState> selectedPath = new System.Collections.Generic.List<TreeItemState>();

            Plugins.IObjectBrowserService objectBrowserSvc = service.GetService(typeof(Plugins.IObjectBrowserService)) as Plugins.IObjectBrowserService;
            if (treePath == null || treePath.Length == 0)
            {
                foreach (TreeItemState state in objectBrowserSvc.SelectedPath)
                {
                    selectedPath.Add(state);
                }
            }
            else
            {
                wizardTreePath = true;
                foreach (string path in treePath)
                {
                    limitTreePath.Add(path);
                    // Each supplied segment becomes both a limit-path entry and a selected tree
                    // state flagged true.
                    TreeItemState itemState = new TreeItemState(path, true);
                    selectedPath.Add(itemState);
                }
            }

            Type envPlug = typeof(EnvironmentSettings.EnvironmentPlugin);
            Type forms = typeof(Forms.FormsPlugin);

            foreach (Plugins.ObjectBrowser.IObjectBrowserPlugin objectBrowserPlugin in objectBrowserSvc.ObjectBrowserPluginsManager.ObjectBrowserPlugins)
            {
                // Exact type match, so a subclass of the environment plugin is not picked up.
                if (objectBrowserPlugin.GetType() == envPlug)
                {
                    Forms.FormsPlugin formsPlug = (Forms.FormsPlugin)((EnvironmentSettings.EnvironmentPlugin)objectBrowserPlugin).GetPlugin(forms);
                    if (formsPlug.RootItem != null)
                    {
                        Forms.FormsRootItem formsRootItem = formsPlug.RootItem as Forms.FormsRootItem;
                        if (formsRootItem != null)
                        {
                            // Computed before the assignment below so it reflects whether the
                            // context is actually changing.
                            bool changingContext = !(formsRootItem.FormsServerContext.FormsContextEnum == enumValue);

                            formsRootItem.FormsServerContext.FormsContextEnum = enumValue;
                            formsRootItem.FormsServerContext.LimitTreePath = limitTreePath;
                            // The context and limit path are always written; walking and
                            // re-selecting happen only for an explicit path or a context change.
                            if (wizardTreePath || changingContext)
                            {
                                Plugins.ObjectBrowser.ObjectBrowserItem item = formsRootItem;
                                Plugins.ObjectBrowser.ObjectBrowserItem lastItem = null;
                                int index = 0;
                                foreach (TreeItemState path in selectedPath)
                                {
                                    // The first entry is skipped and the second only refreshes the
                                    // root, so matching starts at the third entry against the
                                    // root's children. For the path A, B, C, D: B refreshes the
                                    // root, C refreshes it again and moves to its child named C, D
                                    // refreshes that child and moves to its child named D. When no
                                    // child matches, item stays equal to lastItem and later
                                    // entries do nothing.
                                    if (index > 1 && lastItem != item)
                                    {
                                        lastItem = item;
                                        item.Refresh();
                                        if (item.Items.Count > 0)
                                        {
                                            foreach (Plugins.ObjectBrowser.ObjectBrowserItem subitem in item.Items)
                                            {
                                                // When several children share the name, the last one
                                                // matched wins.
                                                if (subitem.Text == path.Name)
                                                {
                                                    item = subitem;
                                                }
                                            }
                                        }
                                    }

                                    if (index == 1)
                                    {
                                        item.Refresh();
                                    }

                                    index++;
                                }

                                // The old selection is cleared before the new list is assigned.
                                objectBrowserSvc.SelectedPath.Clear();
                                objectBrowserSvc.SelectedPath = selectedPath;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the EventCondition to conditionally Configure a Process
        /// </summary>
        /// <returns>Condition.</returns>
        internal static Condition CreateLoadProcessCondition(string propertyValue, string propertyDisplayValue = null)
        {
            // A null or empty display value falls back to propertyValue, so
            // CreateLoadProcessCondition("Approve") also displays "Approve".
            if (string.IsNullOrEmpty(propertyDisplayValue))
            {
                propertyDisplayValue = propertyValue;
            }

            // The condition's properties identify it as the current-activity-context condition at
            // form location.
            Condition condition = new Condition()
            {
                Properties = 
                { 
                    { "Location", "Form" },
                    { "Name", "IsCurrentActivityContextCondition" }
                }
            };

            PropertyExpression sourcePropertyExpression = new PropertyExpression(
                PropertyExpressionSourceType.HostItemProperty,
                "CurrentWorkflowActivityName",
                ExpressionType.Text);

            PropertyExpression targetPropertyExpression = new PropertyExpression(
                PropertyExpressionSourceType.WorkflowConstant,
                propertyValue,
                ExpressionType.Text);

            // The target starts as a workflow constant, then is repointed to a Process source
            // named propertyValue, so the stored expression refers to that process value.
            targetPropertyExpression.SourceType = PropertyExpressionSourceType.Process;
            targetPropertyExpression.SourceName = propertyValue;
            targetPropertyExpression.SourceDisplayName = propertyDisplayValue;
            // The single Equals expression compares the host's current workflow activity name with
            // that value as text.
            condition.Expressions.Add(new Equals(sourcePropertyExpression, targetPropertyExpression));

            return condition;
        }
        #endregion Internal Methods
    }
}
