using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SmartBox.Interfaces;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    /// <summary>
    /// Saves an updated SmartBox type: its definition is built again from the extend object and
    /// stored over the old one under the same guid, with its table dropped and created again.
    /// </summary>
    internal class SmartBoxExtendServiceHelper
    {
        /// <param name="storedObject">The stored definition of the type; read from the store when null.</param>
        internal void Update(ExtendObject extendObject, SBMappings mappings, ServiceObjectDefinitionStore store, string userName, IServicePackageProxy servicePackageProxy, ServiceObject storedObject)
        {
            ServiceObject updated = new ServiceObject();
            bool hasAutoNumber = SmartBoxServiceHelper.BuildServiceObject(extendObject, ref updated, "UpdateObject", mappings, servicePackageProxy, ExtendRequestType.Update);
            if (!servicePackageProxy.IsSuccessful)
            {
                return;
            }

            if (storedObject == null)
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(store.GetObject(extendObject.Name))))
                {
                    ServiceObjects stored = (ServiceObjects)new XmlSerializer(typeof(ServiceObjects)).Deserialize(reader);
                    storedObject = stored.Count > 0 ? stored[0] : null;
                }
            }
            if (storedObject == null)
            {
                servicePackageProxy.IsSuccessful = false;
                servicePackageProxy.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "CannotFindObject", new[] { extendObject.Name }), MessageSeverity.Error);
                return;
            }

            Guid guid = new Guid(storedObject.MetaData.ServiceProperties["guid"].ToString());
            updated.MetaData.ServiceProperties.Add("guid", guid);
            XmlDocument doc = SmartBoxServiceHelper.SerializeObject(typeof(ServiceObject), updated);
            store.UpdateObject(updated.Name, guid, updated, doc, 1, 1, hasAutoNumber, userName);
        }
    }
}
