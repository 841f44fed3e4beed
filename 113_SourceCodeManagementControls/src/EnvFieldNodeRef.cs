/*
 * Handles environment field references that end in a two-sided conflict during comparison by
 * switching them to the environment's default field. After the base comparison, it queries the
 * session for the field marked IsDefault with the same base type and uses it as the target inside
 * a changeset. It then synchronises the session, pushes the include or exclude choice to the
 * session, and reanalyses the nearest deployable ancestor once per thread.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.Framework;
using DataType = SourceCode.ComponentModel.DataType;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing node object in model view for EnvironmentField elements in references.
    /// </summary>
    internal class EnvFieldNodeRef : ComplexTypeNodeRef
    {
        /// <summary>
        /// Each thread gets its own set, created on first use; it records deployable ancestors
        /// already analysed, so each is analysed at most once per thread.
        /// </summary>
        [ThreadStatic]
        static HashSet<ViewModelNode> _nodesToAnalyze;

        public EnvFieldNodeRef(SourceCode.ComponentModel.TypeRef typeRef) : base(typeRef) { }

        protected override void OnCompare()
        {
            base.OnCompare();

            var typeRef = (TypeRef)UnderlyingItem;
            // Miscellaneous Field types and the field named UnknownEnvironmentField are left as
            // they are.
            if ((ComparisonResult != null) &&
                (ComparisonResult.Status == ComparisonResultStatus.Conflict) &&
                (ComparisonResult.ConflictType == ConflictType.Both) &&
                !typeRef.BaseType.Name.Equals("Miscellaneous Field", StringComparison.OrdinalIgnoreCase) &&
                !typeRef.Name.Equals("UnknownEnvironmentField", StringComparison.OrdinalIgnoreCase))
            {
                // We have a conflict, this environment field missing value needs to be targeted with default value
                var session = Model.GetRequiredService<Session>();
                var sessionView = (Model.GetRequiredService<IDialogHostService>().Page as ModelTreeControl).ViewModel;
                var selectionService = Model.GetRequiredService<ISelectionService>();
                // Query pattern: any field ("*") in the fields namespace whose base type matches
                // this field's base type, with IsDefault set to true.
                var propertyRef = new PropertyRef(new TypeRef("*", @"urn:SourceCode/EnvironmentSettings/Fields", new TypeRef(typeRef.BaseType.Name, @"urn:SourceCode/EnvironmentSettings")), "IsDefault",
                        new TypeRef(DataType.Boolean), new ValueRef(true));
                
                var isModelUpdated = false;

                // Only the first match is used, and only when its target is a TypeRef.
                var defaultFieldMemberType = session.FindItems(QueryItemOptions.Create(propertyRef)).Result.Cast<PropertyRef>().FirstOrDefault();
                if ((defaultFieldMemberType != null) && (defaultFieldMemberType.Target != null))
                {
                    if (defaultFieldMemberType.Target is TypeRef)
                    {
                        var defaultField = (TypeRef)defaultFieldMemberType.Target;
                        // The substitution is committed as one named changeset.
                        using (var currentChangeset = session.Model.CreateChangeset("Use Default Environment Field"))
                        {
                            UseTarget(defaultField);
                            isModelUpdated = true;
                            currentChangeset.Commit();
                        }
                    }
                }

                if (isModelUpdated)
                {
                    if (_nodesToAnalyze == null)
                    {
                        _nodesToAnalyze = new HashSet<ViewModelNode>();
                    }

                    // The session is synchronised before conflicts are pushed to it.
                    session.Synchronize();
                    SyncSessionComparisonResults(session, this);
                    var workflowAttributeNameNode = this.FindParentNode(true, x => x.IsDeployable) as ModelViewNodeBase;
                    // Weed out duplicate calls to analyse already analysed items
                    if ((workflowAttributeNameNode != null) && (workflowAttributeNameNode.UnderlyingItem != null) && (_nodesToAnalyze.Add(workflowAttributeNameNode)))
                    {
                        // The ancestor's own include or exclude choice is pushed to the session
                        // before the analysis runs.
                        SyncSessionComparisonResults(session, workflowAttributeNameNode);
                        AnalyseCommandHandler.AnalyseItem(Model, (ITypedItem)workflowAttributeNameNode.UnderlyingItem, null);
                    }
                }
            }
        }
        
        /// <summary>
        /// An unchecked node excludes its conflict unless the result is an Error; a checked or
        /// indeterminate node resolves it; an unchecked Error result changes nothing.
        /// </summary>
        private void SyncSessionComparisonResults(Session session, ModelViewNodeBase node)
        {
            // Nothing happens without a session or without a comparison result on the node.
            if (session != null && node.ComparisonResult != null)
            {
                if (node.Checked == System.Windows.Forms.CheckState.Unchecked && node.ComparisonResult.Status != ComparisonResultStatus.Error)
                {
                    //This node was part of a resolved conflict and was Excluded.
                    session.ExcludeConflict(node.ComparisonResult);
                }
                else if (node.Checked != System.Windows.Forms.CheckState.Unchecked)
                {
                    //This node was part of a resolved conflict and was Included.
                    session.ResolveConflict(node.ComparisonResult);
                }
            }
        }
    }
}
