namespace SourceCode.Client.SmartObjects
{
    using SourceCode.Client.AssignedTo;
    using System;

    /// <summary>
    /// One audit row of the Workflow_Activity_Destination object, read from its properties.
    /// </summary>
    public class ActivityInstanceAuditSmartObject : IActivityInstanceAudit
    {
        private readonly ISmartObject _smartObject;

        public ActivityInstanceAuditSmartObject(ISmartObject smartObject)
        {
            _smartObject = smartObject;
        }

        public int ProcessInstanceId => int.Parse(_smartObject.Properties["ProcessInstanceID"].Value);

        public int ActivityInstanceId => int.Parse(_smartObject.Properties["ActivityInstanceID"].Value);

        /// <summary>A row without a known reason gives <see cref="AssignReason.Null"/>.</summary>
        public AssignReason AssignReason =>
            Enum.TryParse(_smartObject.Properties["AssignReason"].Value, true, out AssignReason reason) ? reason : AssignReason.Null;

        public string ByFqn => _smartObject.Properties["ByFqn"].Value;

        public string ToFqn => _smartObject.Properties["ToFqn"].Value;
    }
}
