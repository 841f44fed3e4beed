namespace SourceCode.SmartObjects.Services.K2Management
{
    using System;

    using SourceCode.SmartObjects.Services.K2Management.Attributes;
    using SourceCode.SmartObjects.Services.K2Management.Properties;

    /// <summary>
    /// Communication class to interact with the CALRELIO Management Broker.
    /// </summary>
    [Description("Communication class to interact with the CALRELIO Management Broker.")]
    [Serializable]
    public class K2ManagementBroker : BrokerBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="K2ManagementBroker" /> class.
        /// </summary>
        public K2ManagementBroker()
            : base(BrokerType.Management)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Adds the service objects.
        /// </summary>
        public override void AddServiceObjects()
        {
            // Service objects are published under the management broker's name and display name,
            // both taken from resources.
            AddServiceObjects(Resources.ManagementServiceBroker_Name, Resources.ManagementServiceBroker_DisplayName);
        }
        #endregion
    }
}
