/*
 * Builds a generated class for a destination rule, with the base given the context type name
 * SourceCode.KO.DestinationRuleContext. Each added property reads and writes the same-named member
 * of the context reached through ContextMemberFieldRefExp. Each property object is built on the
 * first construction and cached in a static field. Later generated classes receive the same
 * instances. The base-supplied ActivityInstance property is added first.
 */
using System.CodeDom;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    internal class ActivityDestinationRuleCodeGenerator : ExecutableItemCodeGenerator
    {
        /// <summary>
        /// Static caches, null until the first constructor call fills them and then shared by every
        /// generated class from this type.
        /// </summary>
        private static CodeMemberProperty _slotsProperty;
        private static CodeMemberProperty _slotsInstProperty;
        private static CodeMemberProperty _dynamicQProperty;
        private static CodeMemberProperty _singleInstProperty;
        private static CodeMemberProperty _destinationsProperty;
        private static CodeMemberProperty _resolveQProperty;

        public ActivityDestinationRuleCodeGenerator(DestinationRule destinationRule)
            : base(destinationRule, "SourceCode.KO.DestinationRuleContext")
        {
            // Add ActivityInstance property.
            Class.Members.Add(ActivityInstanceProperty);

            // Add Slots property.
            if (_slotsProperty == null)
            {
                // Statements are added after CreateProperty returns; CodeMemberProperty reports a
                // setter whenever SetStatements is non-empty, so the generated Slots property is
                // read-write.
                _slotsProperty = CodeGenHelper.CreateProperty("Slots", typeof(int), MemberAttributes.Public | MemberAttributes.Final, true, false);
                // One field reference serves both accessors: the getter returns context.Slots and
                // the setter assigns ValueExp from the base class to it.
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "Slots");
                _slotsProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldExp));
                _slotsProperty.SetStatements.Add(new CodeAssignStatement(fieldExp, ValueExp));
            }
            Class.Members.Add(_slotsProperty);

            // Add SlotInstanceData property.
            if (_slotsInstProperty == null)
            {
                // SlotInstanceData is typed string[] and forwarded to the context's member of the
                // same name in both directions.
                _slotsInstProperty = CodeGenHelper.CreateProperty("SlotInstanceData", typeof(string[]), MemberAttributes.Public | MemberAttributes.Final, true, false);
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "SlotInstanceData");
                _slotsInstProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldExp));
                _slotsInstProperty.SetStatements.Add(new CodeAssignStatement(fieldExp, ValueExp));
            }
            Class.Members.Add(_slotsInstProperty);

            // Add DynamicQueues property.
            if (_dynamicQProperty == null)
            {
                // Boolean read-write property forwarding to the context's DynamicQueues.
                _dynamicQProperty = CodeGenHelper.CreateProperty("DynamicQueues", typeof(bool), MemberAttributes.Public | MemberAttributes.Final, true, false);
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "DynamicQueues");
                _dynamicQProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldExp));
                _dynamicQProperty.SetStatements.Add(new CodeAssignStatement(fieldExp, ValueExp));
            }
            Class.Members.Add(_dynamicQProperty);

            // Add SingleInstance property.
            if (_singleInstProperty == null)
            {
                // Boolean read-write property forwarding to the context's SingleInstance.
                _singleInstProperty = CodeGenHelper.CreateProperty("SingleInstance", typeof(bool), MemberAttributes.Public | MemberAttributes.Final, true, false);
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "SingleInstance");
                _singleInstProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldExp));
                _singleInstProperty.SetStatements.Add(new CodeAssignStatement(fieldExp, ValueExp));
            }
            Class.Members.Add(_singleInstProperty);

            // Add Destinations property.
            if (_destinationsProperty == null)
            {
                // The only property here typed by name rather than typeof, and the only one
                // created with the last flag set to true.
                _destinationsProperty = CodeGenHelper.CreateProperty("Destinations", "SourceCode.KO.Destinations", MemberAttributes.Public | MemberAttributes.Final, true, true);
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "Destinations");
                _destinationsProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldExp));
                _destinationsProperty.SetStatements.Add(new CodeAssignStatement(fieldExp, ValueExp));
            }
            Class.Members.Add(_destinationsProperty);

            // Add ResolveQueuesToUsers property.
            if (_resolveQProperty == null)
            {
                // Boolean read-write property forwarding to the context's ResolveQueuesToUsers.
                _resolveQProperty = CodeGenHelper.CreateProperty("ResolveQueuesToUsers", typeof(bool), MemberAttributes.Public | MemberAttributes.Final, true, false);
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "ResolveQueuesToUsers");
                _resolveQProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldExp));
                _resolveQProperty.SetStatements.Add(new CodeAssignStatement(fieldExp, ValueExp));
            }
            Class.Members.Add(_resolveQProperty);
        }
    }
}
