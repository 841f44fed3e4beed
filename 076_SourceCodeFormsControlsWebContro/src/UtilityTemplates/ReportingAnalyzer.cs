/*
 * An analyzer that turns the workflow names stored in a control's FullProcName, FullProcNameDisp
 * and ActivityName properties into items and references, using EnsureCurrentItemAndReference from
 * its ControlAnalyzer base. AnalyzePropertyValue first runs the base analysis. It then sends each
 * matching property either to AnalyzeWorkflows, for a semicolon-separated process list, or to
 * AnalyzeWorkflowActivity, for a process and activity pair. In VisitorMode.CleanupReferences both
 * paths also register ReportingRefAs references. The name accessors, Rebind and Unbind of those
 * references read and write the Name and DisplayName of the WorkflowProcess or
 * WorkflowActivityProcess objects built locally for that call. Annotate attaches a validation
 * error for a reference to the object that owns the referencing item.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities.Design;
using SourceCode.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    // The project takes Control as the web control; the analyzer reads the authoring one.
    using Control = SourceCode.Forms.Authoring.Control;

    public class ReportingAnalyzer : ControlAnalyzer
    {
        /// <summary>
        /// Builds the message from how the item refers (ReferenceAs) and the reference itself, then
        /// adds it to the validation messages of the target of the item's parent.
        /// </summary>
        public void Annotate(Reference reference, ReferenceItem item)
        {
            var referenceErrorMessage = BuildReferenceErrorMessage(item.ReferenceAs, reference);

            // This is a direct cast, so a parent target that is not a BaseObject throws
            // InvalidCastException instead of being skipped.
            var baseObject = (BaseObject)item.Item.Parent.Target;
            baseObject.Validation.Messages.Add(new ValidationError(referenceErrorMessage));
        }

        /// <summary>
        /// Returns a new two-element array on each call, listing the process and activity object
        /// types built by the analysis methods below.
        /// </summary>
        public IEnumerable<Type> GetSupportedTypes()
        {
            return new[]
            {
                typeof(WorkflowProcess), 
                typeof(WorkflowActivityProcess)
            };
        }

        /// <summary>
        /// The base analysis always runs first. Property names not matched by the switch get
        /// nothing more.
        /// </summary>
        public override void AnalyzePropertyValue(Property property, Reference propertyReference, Item propertyItem, Reference parentReference, Item parentItem)
        {
            base.AnalyzePropertyValue(property, propertyReference, propertyItem, parentReference, parentItem);

            switch (property.Name)
            {
                // The display property is overwritten with the FullProcName value before the list
                // is analyzed. When FullProcName is null, the display property is left as it is
                // and no workflow references are made.
                case ControlPackBaseProperties.FullProcNameDisp:
                    var control = propertyItem.Parent.Target as Control;
                    if (control.Properties["FullProcName"] != null)
                    {
                        control.Properties["FullProcNameDisp"] = control.Properties["FullProcName"];
                        AnalyzeWorkflows(control, property, propertyItem, propertyReference);

                    }
                    break;
                // The stored process list is analyzed as it stands, with no copying.
                case ControlPackBaseProperties.FullProcName:
                    var ctrl = propertyItem.Parent.Target as Control;
                    AnalyzeWorkflows(ctrl, property, propertyItem, propertyReference);
                    break;
                // The activity path is analyzed into a process reference and an activity
                // reference.
                case ControlPackBaseProperties.ActivityName:
                    var c = propertyItem.Parent.Target as Control;
                    AnalyzeWorkflowActivity(c, property, propertyItem, propertyReference);
                    break;
            }
        }

        private void AnalyzeWorkflowActivity(Control control, Property property, Item propertyItem, Reference propertyReference)
        {
            // Content is set before the "(None)" check, so the property item keeps its raw value
            // even when no activity is chosen.
            propertyItem.Content = new ItemContent(ReferenceType.WorkflowProcessActivity, property.Value);

            var procedureFullName = propertyItem.Content.Content.ToString();

            if (procedureFullName == "(None)")
                return;
            // Example: "Folder\Proc\Step" splits into three parts. parentFullName becomes
            // "Folder\Proc" and procedureFullName stays "Folder\Proc\Step".
            var procParts = procedureFullName.Split('\\');

            var parentFullName = string.Join("\\", procParts.Take(procParts.Length - 1));

            // A value with no backslash is a bare activity name. The parent then comes from
            // FullProcName, and the activity path is that name and ActivityName joined by a
            // backslash.
            if (procParts.Length < 2)
            {
                parentFullName = control.Properties["FullProcName"];
                procedureFullName = parentFullName + "\\" + control.Properties["ActivityName"];
            }
            // These local objects carry the names that the references below read and write through
            // their closures.
            var wrkflwProcess = new WorkflowProcess()
            {
                Name = parentFullName,
                DisplayName = parentFullName
            };

            var wa = new WorkflowActivityProcess()
            {
                Name = procedureFullName,
                DisplayName = procedureFullName
            };

   

            Item workflowProcessItem;
            Reference workflowProcessReference;

            // The process item is ensured under the property item. Its out item is the anchor for
            // the cleanup reference registered on it further down.
            EnsureCurrentItemAndReference(wrkflwProcess,
                                          ReferenceType.WorkflowProcess,
                                          Guid.Empty,
                                          wrkflwProcess.Name,
                                          wrkflwProcess.DisplayName,
                                          propertyItem,
                                          propertyReference,
                                          out workflowProcessItem,
                                          out workflowProcessReference);

            Item workflowProcessActivityItem;
            Reference workflowProcessActivityReference;

            // The activity item is ensured under the same property item and reference as the
            // process, not under the process item.
            EnsureCurrentItemAndReference(wa,
                                          ReferenceType.WorkflowProcessActivity,
                                          Guid.Empty,
                                          wa.Name,
                                          wa.DisplayName,
                                          propertyItem,
                                          propertyReference,
                                          out workflowProcessActivityItem,
                                          out workflowProcessActivityReference);

            // The ReportingRefAs references are added only in cleanup mode. In other modes just
            // the items and references above exist.
            if (Mode == VisitorMode.CleanupReferences)
            {
                Reference newWorkflowProcessReference;
                // The out reference created here is passed to the activity's EnsureReference
                // below, so this call has to come first.
                var reportingProcessReferenceItem = EnsureReference(out newWorkflowProcessReference,
                                                            ReportingRefAs.ReportingWorkflow,
                                                            workflowProcessItem,
                                                            ReferenceType.WorkflowProcess,
                                                            Guid.Empty,
                                                            wrkflwProcess.Name,
                                                            wrkflwProcess.DisplayName);

                // Reads and writes go straight to the local process object, so a rename through
                // the reference changes the names this call built.
                reportingProcessReferenceItem.NameReference = new Accessor<string>(() => wrkflwProcess.Name,
                                                                                   value => wrkflwProcess.Name = value);
                reportingProcessReferenceItem.DisplayNameReference = new Accessor<string>(() => wrkflwProcess.DisplayName,
                                                                                          value => wrkflwProcess.DisplayName = value);

                // Rebinding copies the new target's Name and DisplayName onto the process object.
                reportingProcessReferenceItem.Rebind = to =>
                {
                    wrkflwProcess.Name = to.Name;
                    wrkflwProcess.DisplayName = to.DisplayName;
                };

                // Unbinding sets both names to null rather than removing the object.
                reportingProcessReferenceItem.Unbind = () =>
                {
                    wrkflwProcess.Name = null;
                    wrkflwProcess.DisplayName = null;
                };

                Reference newWorkflowProcessActivityReference;
                // Unlike the process call, this overload takes newWorkflowProcessReference, which
                // places the activity reference under the process reference.
                var reportingProcessActivityReferenceItem = EnsureReference(out newWorkflowProcessActivityReference,
                                                            ReportingRefAs.ReportingWorkflowActivity,
                                                            newWorkflowProcessReference,
                                                            workflowProcessActivityItem,
                                                            ReferenceType.WorkflowProcessActivity,
                                                            Guid.Empty,
                                                            wa.Name,
                                                            wa.DisplayName);

                // The same accessor, Rebind and Unbind wiring as for the process, applied to the
                // activity object.
                reportingProcessActivityReferenceItem.NameReference = new Accessor<string>(() => wa.Name,
                                                                                 value => wa.Name = value);
                reportingProcessActivityReferenceItem.DisplayNameReference = new Accessor<string>(() => wa.DisplayName,
                                                                                        value => wa.DisplayName = value);

                reportingProcessActivityReferenceItem.Rebind = to =>
                {
                    wa.Name = to.Name;
                    wa.DisplayName = to.DisplayName;
                };

                reportingProcessActivityReferenceItem.Unbind = () =>
                {
                    wa.Name = null;
                    wa.DisplayName = null;
                };
            }

        }

        private void AnalyzeWorkflows(Control control, Property property, Item propertyItem, Reference propertyReference)
        {
            // "(All)" and "(None)" are sentinel values. The content is still set for them, but no
            // process references are created.
            propertyItem.Content = new ItemContent(ReferenceType.WorkflowProcess, property.Value);

            if (propertyItem.Content.Content.ToString() == "(All)" || propertyItem.Content.Content.ToString() == "(None)")
                return;

            // Example: "A\P1;B\P2;" splits into "A\P1", "B\P2" and "". The empty entry is skipped
            // by the check below.
            var processList = propertyItem.Content.Content.ToString().Split(new[] { ';' });

            foreach (var procedure in processList)
            {
                WorkflowProcess procStep;
                if (!string.IsNullOrEmpty(procedure))
                {
                    var procParts = procedure.Split('\\');
                    // procStep is declared inside the loop body, so each entry's closures capture
                    // that entry's own WorkflowProcess and not a shared one.
                    procStep = new WorkflowProcess
                    {
                        DisplayName = procedure, Name = procedure
                    };

                    Item workflowProcessItem;
                    Reference workflowProcessReference;

                    EnsureCurrentItemAndReference(procStep,
                                                  ReferenceType.WorkflowProcess,
                                                  Guid.Empty,
                                                  procStep.Name,
                                                  procStep.DisplayName,
                                                  propertyItem,
                                                  propertyReference,
                                                  out workflowProcessItem,
                                                  out workflowProcessReference);

                    // Cleanup references are made per list entry, each on its own workflow process
                    // item.
                    if(Mode == VisitorMode.CleanupReferences)
                    {
                        Reference newWorkflowProcessReference;
                        
                        // No parent reference is passed here, so each process reference stands on
                        // its own, unlike the nested activity case.
                        var reportingProcessReferenceItem = EnsureReference(out newWorkflowProcessReference,
                                                                    ReportingRefAs.ReportingWorkflow,
                                                                    workflowProcessItem,
                                                                    ReferenceType.WorkflowProcess,
                                                                    Guid.Empty,
                                                                    procStep.Name,
                                                                    procStep.DisplayName);
                         
                        reportingProcessReferenceItem.NameReference = new Accessor<string>(() => procStep.Name,
                                                                                           value => procStep.Name = value);
                        reportingProcessReferenceItem.DisplayNameReference = new Accessor<string>(() => procStep.DisplayName,
                                                                                                  value => procStep.DisplayName = value);

                        reportingProcessReferenceItem.Rebind = to =>
                        {
                            procStep.Name = to.Name;
                            procStep.DisplayName = to.DisplayName;
                        };

                        reportingProcessReferenceItem.Unbind = () =>
                        {
                            procStep.Name = null;
                            procStep.DisplayName = null;
                        };
                    }
                }
            }
        }
    }

    /// <summary>
    /// The private constructor means only the two static instances below can exist. Each is
    /// identified by the fixed namespace string plus its value.
    /// </summary>
    public class ReportingRefType : ReferenceType
    {
        const string NAMESPACE = "SourceCode.Forms.Controls.Web.ControlPack.Reporting.Properties.ReferenceTypes";

        private ReportingRefType(string @namespace, string value)
            : base(@namespace, value)
        {
        }

        public static readonly ReportingRefType ReportingWorkflow = new ReportingRefType(NAMESPACE, "ReportingWorkflow");
        public static readonly ReportingRefType ReportingWorkflowActivity = new ReportingRefType(NAMESPACE, "ReportingWorkflowActivity");
    }

    /// <summary>
    /// Supplies the ReferenceAs values that the analyzer passes to EnsureReference. The constructor
    /// is public, so other values can be made as well.
    /// </summary>
    public class ReportingRefAs : SFReferenceAs
    {
        const string NAMESPACE = "SourceCode.Forms.Controls.Web.ControlPack.Reporting.Properties.ReferencesAs";

        public ReportingRefAs(string @namespace, string value) : base(@namespace, value)
        {

        }

        public static readonly ReportingRefAs ReportingWorkflow = new ReportingRefAs(NAMESPACE, "ReportingWorkflow");
        public static readonly ReportingRefAs ReportingWorkflowActivity = new ReportingRefAs(NAMESPACE, "ReportingWorkflowActivity");
    }
}
