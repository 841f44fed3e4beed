namespace SourceCode.SmartObjects.Services.K2Management
{
    using System;

    using K2Management.Attributes;
    using K2Management.Properties;

    /// <summary>
    /// Communication class for CALRELIO Workspace.
    /// </summary>
    [Description("Communication class for CALRELIO Workspace")]
    [Serializable]
    public class K2WorkspaceBroker : BrokerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="K2WorkspaceBroker" /> class.
        /// </summary>
        public K2WorkspaceBroker()
            : base(BrokerType.Workspace)
        {
        }

        /// <summary>
        /// Adds the service objects.
        /// </summary>
        public override void AddServiceObjects()
        {
            // Service objects are published under the workspace broker's name and display name,
            // both taken from resources.
            AddServiceObjects(Resources.WorkspaceServiceBroker_Name, Resources.WorkspaceServiceBroker_DisplayName);
        }
    }
}
