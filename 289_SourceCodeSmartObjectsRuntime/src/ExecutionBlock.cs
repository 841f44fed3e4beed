namespace SourceCode.SmartObjects.Runtime
{
    using System;

    /// <summary>
    /// One execution block wraps a service instance; the block number is held as the element's
    /// execblock attribute in Name.
    /// </summary>
    public class ExecutionBlock : ContainerXmlTextSerializable
    {
        private ServiceInstance _serviceInstance = new ServiceInstance();

        internal ExecutionBlock()
        {
            // Gives the service instance a back reference to this block.
            this.ServiceInstance.Container = this;
        }

        /// <summary>
        /// Gets the service instance.
        /// </summary>
        public ServiceInstance ServiceInstance
        {
            get { return this._serviceInstance; }
        }

        /// <summary>
        /// Gets the service instance type.
        /// </summary>
        public string ServiceType
        {
            get { return this.ServiceInstance.ServiceType; }
        }

        /// <summary>
        /// Gets the service instances guid.
        /// </summary>
        public Guid ServiceInstanceGuid
        {
            get { return this.ServiceInstance.Guid; }
        }

        /// <summary>
        /// Gets the service object name.
        /// </summary>
        public string ServiceObjectName
        {
            // Throws when the service instance has no service objects.
            get { return this.ServiceInstance.ServiceObjects[0].Name; }
        }

        /// <summary>
        /// Gets the execution block number.
        /// </summary>
        internal int ExecutionBlockNumber
        {
            // Name comes from the execblock attribute; a null Name converts to 0 and non-numeric
            // text throws FormatException.
            get { return Convert.ToInt32(this.Name); }
        }

        /// <summary>
        /// Read the Execution Block Xml.
        /// </summary>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("serviceinstance"))
            {
                this.Name = reader.GetAttribute("execblock");
                this.ServiceInstance.ReadXml(reader);
            }
        }
    }
}
