/*
 * Adapts one SmartObject row to IActivityInstanceDestination: ids and the name are read from the
 * row's properties on every access, while members the row has no column for return fixed values
 * such as zero, null, DateTime.MinValue and Active.
 */
namespace SourceCode.Client.SmartObjects
{
    using SourceCode.Client.Workflow;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// One row of the activity instance destination list, read from the SmartObject's properties;
    /// the participant's name is its DestinationUser.
    /// </summary>
    public class ActivityInstanceDestinationSmartObjectProxy : IActivityInstanceDestination
    {
        private readonly ISmartObject _smartObject;

        public ActivityInstanceDestinationSmartObjectProxy(ISmartObject smartObject)
        {
            _smartObject = smartObject;
        }

        /// <summary>
        /// A new empty dictionary on each read, so entries added to it are not kept.
        /// </summary>
        public IDictionary<string, IDataField> DataFields => new Dictionary<string, IDataField>();

        public IDictionary<string, IXmlField> XmlFields => new Dictionary<string, IXmlField>();

        public int ActivityId => 0;

        public int ActivityInstanceId => ReadInt("ActivityInstanceID");

        public string Description => null;

        /// <summary>
        /// Held only on this object; setting it does not change the row.
        /// </summary>
        public TimeSpan ExpectedDuration { get; set; }

        public int Id => ReadInt("ActivityInstanceDestinationID");

        public string Metadata => null;

        public virtual string Name => _smartObject.Properties["DestinationUser"].Value;

        public int Priority { get; set; }

        public int ProcessInstanceId => ReadInt("ProcessInstanceID");

        public DateTime StartDate => DateTime.MinValue;

        public DateTime FinishDate => DateTime.MinValue;

        public WorkflowDestinationSatus Status => WorkflowDestinationSatus.Active;

        /// <summary>A column the list did not select reads as 0.</summary>
        private int ReadInt(string name)
        {
            // If the property lookup yields null, the value is taken as null.
            string value = _smartObject.Properties[name]?.Value;
            // Parses invariant integer text, so "42" gives 42, while null, empty or non-integer
            // text such as "4.2" gives 0.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : 0;
        }
    }
}
