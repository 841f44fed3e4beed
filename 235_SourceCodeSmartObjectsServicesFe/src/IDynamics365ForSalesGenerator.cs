using System;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Services.FeatureSettings
{
    /// <summary>
    /// Imports the embedded Dynamics 365 for Sales SmartObjects against a service instance and
    /// publishes them.
    /// </summary>
    interface IDynamics365ForSalesGenerator
    {
        SmartObjectDefinitionsPublish GetResourceSmartObjects();

        ImportSmartObjectCollection ImportSmartObjects(SmartObjectDefinitionsPublish smartObjectDefinitions, Guid targetServiceInstanceGuid);

        void PublishSmartObjects(ImportSmartObjectCollection importSmartObjects);
    }
}
