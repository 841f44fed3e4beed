/*
 * Keeps the designer-to-SmartObject guid mappings for a process and finds them by any one of their
 * guids. Refresh walks the process, each of its activities and each event of those activities, and
 * gets the mapping for each designer guid through GetMappingForRefresh. That method creates and
 * adds a mapping with fresh SmartObject guids when none exists. Once every needed mapping is
 * known, every other mapping in the list is removed and disposed, so after Refresh only mappings
 * for the process's current designer items remain.
 */
namespace SourceCode.Workflow.Design.SmartObjectServices
{
    using SourceCode.Framework;
    using System;
    using System.Collections.Generic;

    public class SmartObjectServicesDesignerMappingCollection : PersistableObjectList<SmartObjectServicesDesignerMapping>
    {
        public SmartObjectServicesDesignerMappingCollection()
            : base()
        {
            // do nuthin
        }

        public SmartObjectServicesDesignerMappingCollection(PersistableContainerObject parent)
            : base(parent)
        {
            // do nuthin
        }

        #region Indexer Variations

        /// <summary>
        /// Selects which of a mapping's guids the indexer compares; PersistableObject means the
        /// mapping's own Guid from its base type.
        /// </summary>
        public enum GuidType
        {
            PersistableObject,
            Designer,
            WorkflowSmartObject,
            WorkflowReportingSmartObject
        }

        /// <summary>
        /// Gets the Mapping from the Collection, corresponding to the search Guid and the Guid Type.
        /// </summary>
        /// <param name="index">The Guid to search with.</param>
        /// <param name="type">An enum, defining the type of Guid being used.</param>
        /// <returns>A SmartObjectServicesDesignerMapping Item.</returns>
        public SmartObjectServicesDesignerMapping this[Guid index, GuidType type]
        {
            get
            {
                // A linear scan in list order: the first mapping whose chosen guid equals the
                // search value is returned, and null if none does. Searching with Guid.Empty
                // matches the first mapping whose chosen guid was never set.
                for (int i = 0; i <= this.InnerList.Count - 1; i++)
                {
                    SmartObjectServicesDesignerMapping thisMapping = (SmartObjectServicesDesignerMapping)InnerList[i];
                    switch (type)
                    {
                        case GuidType.PersistableObject:
                            if (thisMapping.Guid == index) return thisMapping;
                            break;
                        case GuidType.Designer:
                            if (thisMapping.DesignerGuid == index) return thisMapping;
                            break;
                        case GuidType.WorkflowSmartObject:
                            if (thisMapping.WorkflowSmartObjectGuid == index) return thisMapping;
                            break;
                        case GuidType.WorkflowReportingSmartObject:
                            if (thisMapping.WorkflowReportingSmartObjectGuid == index) return thisMapping;
                            break;
                    }
                }
                return null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refreshes the mapping collection; removing any redundant items.
        /// </summary>
        /// <param name="process">The process to refresh the mappings with.</param>
        public void Refresh(SourceCode.Workflow.Authoring.Process process)
        {
            List<SmartObjectServicesDesignerMapping> applicableMappings = new List<SmartObjectServicesDesignerMapping>();
            try
            {
                // Mappings are fetched, and created if missing, before the cleanup below, so a new
                // designer item's mapping is added first and then survives the cleanup.
                applicableMappings.Add(GetMappingForRefresh(process.Guid, GuidType.Designer));

                foreach (Authoring.Activity activity in process.Activities)
                {
                    applicableMappings.Add(GetMappingForRefresh(activity.Guid, GuidType.Designer));
                    foreach (Authoring.Event evt in activity.Events)
                    {
                        applicableMappings.Add(GetMappingForRefresh(evt.Guid, GuidType.Designer));
                    }
                }

                // cleanup non-applicable mappings
                for (int i = this.InnerList.Count - 1; i >= 0; i--)
                {
                    SmartObjectServicesDesignerMapping mapping = (SmartObjectServicesDesignerMapping)this.InnerList[i];
                    if (!applicableMappings.Contains(mapping))
                    {
                        // The loop runs from the end, so removing an entry does not shift the
                        // entries still to be checked.
                        this.InnerList.Remove(mapping);
                        // Dropped mappings are disposed as well as removed, so callers should not
                        // keep using one after Refresh.
                        mapping.Dispose();
                        mapping = null;
                    }
                }

                applicableMappings.Clear();
            }
            finally
            {
                applicableMappings = null;
            }
        }

        /// <summary>
        /// Private method to check against the mapping collection for any existing mappings on the process refresh call.
        /// </summary>
        /// <param name="guid">The Guid to search with.</param>
        /// <param name="type">The type of Guid to search with.</param>
        /// <returns>A valid SmartOBjectServicesDesignerMapping Item.</returns>
        private SmartObjectServicesDesignerMapping GetMappingForRefresh(Guid guid, GuidType type)
        {
            SmartObjectServicesDesignerMapping mapping = this[guid, type];
            // When nothing matches, the new mapping stores the searched guid in the slot named by
            // type and gets new guids for the others. For PersistableObject the designer guid is
            // left empty and both SmartObject guids are new. Refresh only asks for Designer, so
            // there the new mapping links the designer item to two newly generated SmartObject
            // guids.
            if (mapping == null)
            {
                mapping = new SmartObjectServicesDesignerMapping();
                switch (type)
                {
                    case GuidType.PersistableObject:
                        mapping.DesignerGuid = Guid.Empty;
                        mapping.WorkflowSmartObjectGuid = Guid.NewGuid();
                        mapping.WorkflowReportingSmartObjectGuid = Guid.NewGuid();
                        break;
                    case GuidType.Designer:
                        mapping.DesignerGuid = guid;
                        mapping.WorkflowSmartObjectGuid = Guid.NewGuid();
                        mapping.WorkflowReportingSmartObjectGuid = Guid.NewGuid();
                        break;
                    case GuidType.WorkflowSmartObject:
                        mapping.DesignerGuid = Guid.NewGuid();
                        mapping.WorkflowSmartObjectGuid = guid;
                        mapping.WorkflowReportingSmartObjectGuid = Guid.NewGuid();
                        break;
                    case GuidType.WorkflowReportingSmartObject:
                        mapping.DesignerGuid = Guid.NewGuid();
                        mapping.WorkflowSmartObjectGuid = Guid.NewGuid();
                        mapping.WorkflowReportingSmartObjectGuid = guid;
                        break;
                }
                // The new mapping joins the collection at once, so a later lookup for the same
                // guid in the same Refresh returns it instead of creating another.
                this.Add(mapping);
            }
            return mapping;
        }

        #endregion
    }
}
