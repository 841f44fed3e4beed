/*
 * Extends the action property page of an InfoPath client event with a task action field: a text
 * box that takes one XML field of the form template, plus a button that opens a context browser.
 * The constructor finds the process's InfoPath form template, BuildUI adds the controls to the
 * base grid, and OnActivate wires the browser to the box. Validation requires the field to be
 * filled in. SaveData then asks the template's control editor how that field is bound, may ask the
 * user to turn it into a task-action drop down, keeps one TaskActionControl per view in the
 * template's list, and records the view on the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Wizards.Outcome;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.InfoPath
{
    public class InfoPathActionPropertyPage : ActionPropertyPage
    {
        #region Fields

        private bool _updateTaskActionControl = false;
        private FormTemplateItem _formTemplate;
        private InfoPathInitilzationArgs _InitializationArgs;
        private string _view = string.Empty;
        private TaskActionControl _taskActionControl;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The cast to InfoPathClientEvent throws for any other event type. Each matching process
        /// definition has the activity's XML field added to its first form template. When there are
        /// several such definitions, _formTemplate ends up as the first template of the last one.
        /// </summary>
        public InfoPathActionPropertyPage(Event currentevent, InfoPathInitilzationArgs InitializationArgs)
            : base(currentevent)
        {
            this.IpClientEvent = (InfoPathClientEvent)currentevent;
            foreach (var item in IpClientEvent.Activity.Process.WizardDefinition.PropertyWizardDefinitions)
            {
                if (item is InfoPathProcessPropertyWizardDefinition)
                {
                    _formTemplate = (item as InfoPathProcessPropertyWizardDefinition).FormTemplates[0];
                    _formTemplate.AddXmlField(IpClientEvent.Activity, true);
                }
            }
            _InitializationArgs = InitializationArgs;
            // This view decides which TaskActionControl SaveData looks up, replaces and records on
            // the event.
            _view = InitializationArgs.View;
            BuildUI();
        }

        #endregion Constructors

        #region Properties

        private InfoPathClientEvent _IpClientEvent;
        private SourceCode.Workflow.WizardFramework.Controls.K2TextBox txtTaskActionFieldPath;
        private InfoPathClientEvent IpClientEvent
        {
            get { return _IpClientEvent; }
            set { _IpClientEvent = value; }
        }
        private Button btnTaskActionFieldPathContextBrowser;

        #endregion Properties

        #region Wizard Methods

        protected override bool OnActivate()
        {
            // Runs on every activation: it links the button built in BuildUI to the text box and
            // registers the wizard's context service for the box.
            txtTaskActionFieldPath.ContextBrowserButton = btnTaskActionFieldPathContextBrowser;
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(txtTaskActionFieldPath, Wizard);

            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(txtTaskActionFieldPath, true, SourceCode.Workflow.Wizards.SharePoint.Common.FieldFilters.XmlFieldParts);

            return base.OnActivate();
        }

        protected override bool OnValidate()
        {
            try
            {
                // Data is saved only after the field check passes and before base validation runs;
                // any exception shows an error and fails validation.
                if (ValidatePage())
                {
                    SaveData();
                    return base.OnValidate();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        private void BuildUI()
        {
            this.chkActionPropertyPage_AutoGenOutcomes.IsChecked = true;
            this.chkActionPropertyPage_AutoGenOutcomes.Visibility = System.Windows.Visibility.Hidden;

            System.Windows.Controls.Label lbl1 = new System.Windows.Controls.Label();
            // Row 4 holds the controls this page adds: the label goes in the first column, and the
            // field box and browse button go in column 2.
            lbl1.SetValue(Grid.RowProperty, 4);
            lbl1.Content = "Task Action Field";
            lbl1.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.gridMain.Children.Add(lbl1);

            System.Windows.Controls.StackPanel stkPanel = new System.Windows.Controls.StackPanel();
            stkPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            Grid.SetRow(stkPanel, 4);
            Grid.SetColumn(stkPanel, 2);
            stkPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            Type[] fieldParts = new Type[1];
            fieldParts[0] = typeof(XmlFieldPart);
            // The box accepts only an XmlFieldPart, allows typing, holds a single field, and is
            // rooted at the event item's form template.
            this.txtTaskActionFieldPath = new SourceCode.Workflow.WizardFramework.Controls.K2TextBox();
            this.txtTaskActionFieldPath.FieldPartFilter = fieldParts;
            this.txtTaskActionFieldPath.AllowUserInput = true;
            this.txtTaskActionFieldPath.SingleField = true;
            this.txtTaskActionFieldPath.K2Field = new SourceCode.Workflow.Authoring.K2Field(this.IpClientEvent.EventItem.FormTemplate);
            this.txtTaskActionFieldPath.Width = 300;

            this.btnTaskActionFieldPathContextBrowser = new System.Windows.Controls.Button();
            this.btnTaskActionFieldPathContextBrowser.Content = "...";
            this.btnTaskActionFieldPathContextBrowser.Width = 30;
            this.btnTaskActionFieldPathContextBrowser.Margin = new System.Windows.Thickness(4, 0, 0, 0);

            stkPanel.Children.Add(this.txtTaskActionFieldPath);
            stkPanel.Children.Add(this.btnTaskActionFieldPathContextBrowser);
            this.gridMain.Children.Add(stkPanel);
        }

        private bool ValidatePage()
        {
            return ValidateTaskActionControlPath();
        }

        private bool ValidateTaskActionControlPath()
        {
            // An empty field puts an error on the box and stops SaveData from running.
            if (txtTaskActionFieldPath.IsEmpty)
            {
                ShowK2Error(txtTaskActionFieldPath, SourceCode.Workflow.Wizards.InfoPath.Resources.Resource.errorFieldEmpty);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether the form's control for the task action field should be rewritten, and
        /// stores the answer in _updateTaskActionControl. It reuses the TaskActionControl already
        /// stored for _view or creates one, points it at the chosen field, and lets the editor
        /// inspect the template's views and XML. Each question offers Ok and No, and only Ok sets
        /// the flag. For example, a field already bound to a drop down fed by an external data
        /// source for which OtherExternalDataSource is false sets the flag without a prompt.
        /// </summary>
        private void SetUpdateTaskActionControl()
        {
            try
            {
                SourceCode.Workflow.Design.InfoPath.TaskActionControlEditor editor = _formTemplate.CtrlEditor;

                _taskActionControl = TaskActionControl.GetObject(_view, _formTemplate.TaskActionControls);

                if (_taskActionControl == null)
                {
                    _taskActionControl = new TaskActionControl(_formTemplate);
                    _taskActionControl.View = _view;
                }

                _taskActionControl.DataSourcePath = txtTaskActionFieldPath.K2Field;

                SourceCode.Workflow.Design.InfoPath.TaskActionControlObject taskActionControlObject = new SourceCode.Workflow.Design.InfoPath.TaskActionControlObject(_taskActionControl);

                editor.Initialize(taskActionControlObject, _formTemplate.Xsn.Views, _formTemplate.Xsn.MainDataSource.GetTemplateXml());

                SourceCode.Framework.ModalWindowButtonTypes message = SourceCode.Framework.ModalWindowButtonTypes.Unknown;
                SourceCode.Framework.ModalWindowButtonTypes[] options = new SourceCode.Framework.ModalWindowButtonTypes[2];

                options[0] = SourceCode.Framework.ModalWindowButtonTypes.Ok;
                options[1] = SourceCode.Framework.ModalWindowButtonTypes.No;

                if (editor.FieldBoundToControl == false)
                {
                    message = Common.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Question, "The field is not bound to a control. Do you want to create a drop down control that lists the possible workflow task actions, and bind it to the field?", options);

                    if (message == SourceCode.Framework.ModalWindowButtonTypes.Ok) _updateTaskActionControl = true;
                    else _updateTaskActionControl = false;
                }
                else if (editor.FieldBoundToDropDown == false)
                {
                    message = Common.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Question, "The field is not bound to a drop down control. Do you want to change the control to a drop down that lists the possible workflow task actions?", options);

                    if (message == SourceCode.Framework.ModalWindowButtonTypes.Ok) _updateTaskActionControl = true;
                    else _updateTaskActionControl = false;
                }
                else
                {
                    // A DropDownEntries value not covered by these cases leaves the flag
                    // unchanged.
                    switch (editor.DropDownEntries)
                    {
                        case FormTemplate.DropDownEntries.ManualEntries:
                            message = Common.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Question, "The drop down control bound to the field is configured to use manual options. Do you want to change the drop down configuration to list the possible workflow task actions instead?", options);

                            if (message == SourceCode.Framework.ModalWindowButtonTypes.Ok) _updateTaskActionControl = true;
                            else _updateTaskActionControl = false;

                            break;
                        case FormTemplate.DropDownEntries.MainDataSource:
                            message = Common.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Question, "The drop down control bound to the field is configured to look up values from the main data source. Do you want to change the drop down configuration to list the possible workflow task actions instead?", options);

                            if (message == SourceCode.Framework.ModalWindowButtonTypes.Ok) _updateTaskActionControl = true;
                            else _updateTaskActionControl = false;

                            break;
                        case FormTemplate.DropDownEntries.ExternalDataSource:
                            if (editor.OtherExternalDataSource == true)
                            {
                                message = Common.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Question, "The drop down control bound to the field is configured to look up values from a different external data source. Do you want to change the drop down configuration to list the possible workflow task actions instead?", options);

                                if (message == SourceCode.Framework.ModalWindowButtonTypes.Ok) _updateTaskActionControl = true;
                                else _updateTaskActionControl = false;
                            }
                            else
                            {
                                _updateTaskActionControl = true;
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown but not rethrown, so SaveData carries on with whatever
                // _taskActionControl and flag values were set before the failure.
                Common.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
            }
        }

        private void SaveData()
        {
            if (_formTemplate != null && _formTemplate.Xsn != null)
            {
                // Must run first, because it fills _taskActionControl and
                // _updateTaskActionControl, which are used below.
                SetUpdateTaskActionControl();

                if (_view != null)
                {
                    // If GetObject returned the stored entry for this view, this removes it from
                    // the list so it can be added back below with the new flag.
                    RemoveControls();
                }

                // The control is added only when the list reports no entry for its view.
                if (_taskActionControl != null && (TaskActionControl.Contains(_taskActionControl.View, _formTemplate.TaskActionControls) == false))
                {
                    // May not be parented, as shared between wizards
                    _taskActionControl.ClearParent();
                    _taskActionControl.UpdateControl = _updateTaskActionControl;
                    _formTemplate.TaskActionControls.Add(_taskActionControl);
                }

                // The event keeps the view name whether or not a control was added.
                IpClientEvent.EventItem.FormTemplateView = _view;
            }
        }

        private void RemoveControls()
        {
            foreach (TaskActionControl taskActionControl in _formTemplate.TaskActionControls)
            {
                if (taskActionControl.View == _view)
                {
                    // Returning right after Remove stops the foreach from continuing over the
                    // changed collection; at most one entry per view is removed.
                    _formTemplate.TaskActionControls.Remove(taskActionControl);
                    return;
                }
            }
        }

        #endregion Methods
    }
}
