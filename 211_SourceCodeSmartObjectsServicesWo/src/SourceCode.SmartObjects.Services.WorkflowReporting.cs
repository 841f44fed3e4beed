/*
 * Five typed list wrappers over CollectionBase each hold one kind of activity record:
 * ActivityInstance, ActivityData, ActivityXML, ActivitySlotData or ActivitySlotXML. Each offers a
 * typed Add, Remove and integer indexer. Each keeps the DacSettings it was built with; the string
 * constructor turns a workflow log connection string into settings through
 * HelperFunctions.CreateDacSettings and chains to the settings constructor, so both paths end in
 * one field assignment. All members work on InnerList directly, which skips the CollectionBase
 * OnInsert, OnRemove and OnSet hooks.
 */
using System.Data.SqlClient;
using System.Collections;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    #region Collections

    /// <summary>
    /// Holds ActivityInstance items in insertion order; Add accepts duplicates and null, since the
    /// underlying ArrayList allows both.
    /// </summary>
    public class ActivityInstances : CollectionBase
    {
        private SourceCode.Data.DacSettings _workflowLogDacSettings;

        /// <summary>
        /// The helper runs before the chained constructor, so the field receives whatever settings
        /// object the helper returns.
        /// </summary>
        public ActivityInstances(string workflowLogConnectionString)
            : this(SourceCode.SmartObjects.Services.WorkflowReporting.HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {

        }

        public ActivityInstances(SourceCode.Data.DacSettings workflowLogDacSettings)
        {
            // Stored exactly as passed, with no null check.
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public void Add(ActivityInstance item)
        {
            this.InnerList.Add(item);
        }

        /// <summary>
        /// Removes only the first entry that Equals item; if none matches, the list is left
        /// unchanged and no error is raised.
        /// </summary>
        public void Remove(ActivityInstance item)
        {
            this.InnerList.Remove(item);
        }

        public ActivityInstance this[int i]
        {
            // i must be 0 to Count - 1, or the inner list throws ArgumentOutOfRangeException. The
            // cast throws InvalidCastException if another type was stored through the untyped
            // IList interface.
            get { return (ActivityInstance)this.InnerList[i]; }
            // Replaces an existing slot without changing Count, so it cannot append; for example,
            // on a list of two, index 2 throws.
            set { this.InnerList[i] = value; }
        }
    }

    /// <summary>
    /// Same pattern as ActivityInstances, holding ActivityData items with the same index, null and
    /// duplicate rules.
    /// </summary>
    public class ActivityDataCollection : CollectionBase
    {
        private SourceCode.Data.DacSettings _workflowLogDacSettings;


        public ActivityDataCollection(string workflowLogConnectionString)
            : this(SourceCode.SmartObjects.Services.WorkflowReporting.HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {

        }

        public ActivityDataCollection(SourceCode.Data.DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public void Add(ActivityData item)
        {
            this.InnerList.Add(item);
        }

        public void Remove(ActivityData item)
        {
            this.InnerList.Remove(item);
        }

        public ActivityData this[int i]
        {
            get { return (ActivityData)this.InnerList[i]; }
            set { this.InnerList[i] = value; }
        }
    }

    /// <summary>
    /// Same pattern again, for ActivityXML items.
    /// </summary>
    public class ActivityXMLCollection : CollectionBase
    {
        private SourceCode.Data.DacSettings _workflowLogDacSettings;

        public ActivityXMLCollection(string workflowLogConnectionString)
            : this(SourceCode.SmartObjects.Services.WorkflowReporting.HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {

        }

        public ActivityXMLCollection(SourceCode.Data.DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public void Add(ActivityXML item)
        {
            this.InnerList.Add(item);
        }

        public void Remove(ActivityXML item)
        {
            this.InnerList.Remove(item);
        }

        public ActivityXML this[int i]
        {
            get { return (ActivityXML)this.InnerList[i]; }
            set { this.InnerList[i] = value; }
        }
    }

    /// <summary>
    /// Same pattern, for ActivitySlotData items.
    /// </summary>
    public class ActivitySlotDataCollection : CollectionBase
    {
        private SourceCode.Data.DacSettings _workflowLogDacSettings;

        public ActivitySlotDataCollection(string workflowLogConnectionString)
            : this(SourceCode.SmartObjects.Services.WorkflowReporting.HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {

        }


        public ActivitySlotDataCollection(SourceCode.Data.DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }
        public void Add(ActivitySlotData item)
        {
            this.InnerList.Add(item);
        }

        public void Remove(ActivitySlotData item)
        {
            this.InnerList.Remove(item);
        }

        public ActivitySlotData this[int i]
        {
            get { return (ActivitySlotData)this.InnerList[i]; }
            set { this.InnerList[i] = value; }
        }
    }

    /// <summary>
    /// Same pattern, for ActivitySlotXML items.
    /// </summary>
    public class ActivitySlotXMLCollection : CollectionBase
    {
        private SourceCode.Data.DacSettings _workflowLogDacSettings;

        public ActivitySlotXMLCollection(string workflowLogConnectionString)
            : this(SourceCode.SmartObjects.Services.WorkflowReporting.HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
            
        }

        public ActivitySlotXMLCollection(SourceCode.Data.DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public void Add(ActivitySlotXML item)
        {
            this.InnerList.Add(item);
        }

        public void Remove(ActivitySlotXML item)
        {
            this.InnerList.Remove(item);
        }

        public ActivitySlotXML this[int i]
        {
            get { return (ActivitySlotXML)this.InnerList[i]; }
            set { this.InnerList[i] = value; }
        }
    }

    #endregion
}
