/*
 * Compares a service object against the session's comparison results, settles its conflicts and,
 * when a SharePoint service instance is involved, refactors the linked SmartObject. OnCompare
 * reads the result for the underlying item's Id, auto-resolves default-resolution conflicts and
 * decides whether a checkbox is shown. UseSource and UseTarget both run the SharePoint refactor
 * after the base choice; it looks up the SmartObject referencing this service type and updates it
 * inside a changeset.
 */
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.Framework;
using System.Linq;

namespace SourceCode.Management.Controls
{

    /// <summary>
    /// Class representing a service object model element.
    /// </summary>
    internal class ServiceObjectNode : ComplexTypeNode
    {
        public ServiceObjectNode(ComplexType type) : base(type) { }

        protected override void OnCompare()
        {
            // A node with no model or not attached to a parent is not compared.
            if (Model == null || Parent == null)
                return;

            // An existing Error result is not refreshed from the session; the node status is set
            // with a null result and comparison stops.
            if (ComparisonResult != null && ComparisonResult.Status == ComparisonResultStatus.Error)
            {
                SetNodeComparisonStatus(this, null);
                return;
            }

            var session = Model.GetRequiredService<IClientSession>();
            var comparisonResult = session.ComparisonResults[UnderlyingItem.Id];
            SetComparisonResult(comparisonResult);

            // Only conflicts still on Default resolution are auto-resolved; a conflict with any
            // other resolution is left as it is.
            if (ComparisonResult != null && ComparisonResult.Status == ComparisonResultStatus.Conflict 
                && ComparisonResult.Resolution == ConflictResolution.Default)
            {
                AutoResolve(ComparisonResult);
            }

            var comparisonResultSource = comparisonResult?.Source as ComplexType;

            // Services inheriting from the SharePoint service get no checkbox; all others get one
            // only when deployable.
            if (comparisonResultSource != null && comparisonResultSource.References.OfType<TypeRef>().Any(reference => reference.IsInheritedFrom("SourceCode.SmartObjects.Services.SharePoint.SharePointService", "urn:SourceCode/SmartObjects/Service")))
            {
                HasCheckbox = false;
            }
            else
            {
                HasCheckbox = IsDeployable;
            }

            SetNodeComparisonStatus(this, ComparisonResult);
        }

        internal override void AutoResolve(ComparisonResult comparisonResult)
        {
            // DifferentInTarget takes the source; MissingInTarget with a source-side conflict and
            // an existing target takes that target; every other case goes to the base.
            if (comparisonResult.ComparisonStatus == ComparisonStatus.DifferentInTarget)
            {
                UseSource(comparisonResult.Source);
            }
            else if (comparisonResult.ComparisonStatus == ComparisonStatus.MissingInTarget
                    && comparisonResult.ConflictType == ConflictType.Source
                    && comparisonResult.Target != null)
            {
                UseTarget(comparisonResult.Target);
            }
            else
            {
                base.AutoResolve(comparisonResult);
            }
        }


        public override void UseSource(ITypedItem refItem)
        {
            base.UseSource(refItem);
            if (ComparisonResult.Target != null)
            {
                // The refactor is fed the comparison target, not refItem, and is skipped when no
                // target exists.
                RefactorSharePointColumn(ComparisonResult.Target);
            }
        }

        public override void UseTarget(ITypedItem refItem)
        {
            base.UseTarget(refItem);
            if (ComparisonResult.Target != null)
            {
                RefactorSharePointColumn(ComparisonResult.Target);
            }
        }

        private void RefactorSharePointColumn(ITypedItem refItem)
        {
            var srvComplexType = (ComplexType)UnderlyingItem;
            var session = Model.GetRequiredService<Session>();
            // First type in the session model that carries the SmartObject flag, inherits from
            // SmartObject and references this service type.
            var envComplexType =
                session.Model.Members.OfType<ComplexType>()
                    .Where(
                        x =>
                            ((x.Flags & ComplexTypeFlags.SmartObject) == ComplexTypeFlags.SmartObject) &&
                            x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") &&
                            x.References.Contains(srvComplexType.GetReference())).FirstOrDefault();

            if (srvComplexType != null && envComplexType != null)
            {
                var srvInstanceReference = (TypeRef) srvComplexType.References.OfType<TypeRef>().Where(x => x.Namespace.Equals("urn:SourceCode/SmartObjects/ServiceInstance")).FirstOrDefault();
                if (srvInstanceReference.BaseType.Name.Equals("SourceCode.SmartObjects.Services.SharePoint.SharePointService", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Joins an open changeset when one exists; otherwise opens its own, named
                    // after refItem, and commits it so the refactor is one change.
                    if (ModelChangeset.Current == null)
                    {
                        using (var currentChangeset = UnderlyingItem.Model.CreateChangeset($"Refactor SP Service Instace({refItem.Name})"))
                        {
                            SmartObjectNode.RefactorSharePointColumnAndSmoGuid(srvComplexType, envComplexType);
                            currentChangeset.Commit();
                        }
                    }
                    else
                    {
                        SmartObjectNode.RefactorSharePointColumnAndSmoGuid(srvComplexType, envComplexType);
                    }
                }
            }
        }
    }
}
