/*
 * Adds to a workflow process a "FormIntegrations" child type that lists references to the forms
 * whose name equals the process name, leaving out system forms. ExtendProcess builds the forms
 * filter and gets a connection string for the current session through the imported
 * IServerMarshaling. It then opens a FormsManager with that string and turns each returned form
 * name into a form reference. AlterProcess leaves the process unchanged.
 */
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Filters;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Security.SessionManagement.OneWay;
using SourceCode.Runtime.Services.Extensibility;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Forms
{
    [ProcessFeatureExtenderExport]
    public class FormsIntegrationProcessFeature : ProcessFeatureExtenderBase
    {
        /// <summary>
        /// Set by MEF composition. GetSessionConnnectionString dereferences it, so ExtendProcess
        /// needs the import satisfied before it runs.
        /// </summary>
        [Import(typeof(IServerMarshaling))]
        internal IServerMarshaling _serverMarshaling;

        /// <summary>
        /// Base type for FormIntegrations: Object in the workflow namespace, which itself derives
        /// from PersistableObject.
        /// </summary>
        TypeRef CreateProcessBaseType()
        {
            return new TypeRef("Object", "urn:SourceCode/Workflow", new TypeRef("PersistableObject", "urn:SourceCode/ComponentModel"));
        }

        public override void AlterProcess(PoAlterInformation context, ComplexType process)
        {
        }

        public override void ExtendProcess(PoShredInformation context, ComplexType process)
        {
            // The Or holds a single predicate, so the combined filter reads: the form name equals
            // the process name AND the form is not a system form.
            var or = new Or();
            or.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.FormName), new ValueExpression(process.Name)));
            Expression isSystem = new Equals(new PropertyExpression(FilterProperty.FormIsSystem), new ValueExpression(false));
            var and = new And(isSystem, or);
            var filter = new Criteria(0, 0, and);
            filter.Groupers.Add(new Grouper(GroupProperty.FormName));
            var extenderNamespace = InternalExtensions.CreateNamespace(process);
            var formLinksCt = new ComplexType("FormIntegrations", extenderNamespace, CreateProcessBaseType());

            // Both the manager and its Connection are disposed when the block ends.
            // FormIntegrations is added to the process even when no form matches, in which case it
            // has no references.
            using (var mgr = new FormsManager(GetSessionConnnectionString()))
            using (mgr.Connection)
            {
                foreach (var formInfo in mgr.GetForms(filter).Forms)
                {
                    TypeRef formRef = ReferenceBuilder.CreateFormReference(formInfo.Name);
                    formLinksCt.References.Add(formRef);
                }
            }
            process.Members.Add(formLinksCt);
        }

        private string GetSessionConnnectionString()
        {
            // The current session cookie selects the session whose connection string the security
            // manager returns.
            return _serverMarshaling.GetSecurityManagerContext().GetSessionConnectionString(_serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
        }
    }
}
