/*
 * Declares the runtime's shared enumerations and two small interfaces. One interface exposes a
 * MetaDataDefinition through Metadata, and the other requires a ReadXml method that takes an
 * XmlTextReader.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Runtime
{
    public enum HostedServerEvent
    {
        DeploySmartObjects,
        DeleteSmartObject
    }

    public enum DefaultMethodType
    {
        Read,
        List,
        Report
    }

    public enum MethodIndicatorType
    {
        Requireds,
        Inputs,
        Returns,
        Parameters
    }
      

    public enum ExtendPropertyType
    {
        Defined = 0,
        UniqueIdAuto = 1,
        /// <summary>
        /// This member has no explicit value, so it continues from UniqueIdAuto: UniqueAuto is 2,
        /// UniqueID is 3 and Default is 4, and inserting a member above them renumbers them.
        /// </summary>
        UniqueAuto,
        UniqueID,           
        Default
    }

    public enum ServiceExplorerLevel
    {
        Full,
        ServiceInstance,
        ServiceObject,
        // The smart wizards ask for a service instance by this level for its name; it reads as Full.
        SDOnly
    }

    public enum ServiceExtendRequest
    {
        Create,
        Update,
        Delete
    }

    public interface IMetadata
    {
        MetaDataDefinition Metadata { get; }
    }

    public interface IXmlTextSerialization
    {
        void ReadXml(System.Xml.XmlTextReader reader);
    }

    public enum ChangeAction
    {
        Add,
        Changed,
        Delete
    }
}
