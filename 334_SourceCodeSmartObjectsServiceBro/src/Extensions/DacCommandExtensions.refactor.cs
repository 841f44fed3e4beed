namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
    using SourceCode.Data.DacClient;
    using SourceCode.SmartObjects.ServiceBrokerStore;
    using System;
    using System.Xml;

    /// <summary>
    /// Class DacCommandExtensions.
    /// </summary>
    static class DacCommandExtensions
    {
        /// <summary>
        /// Creates the base XML serializable instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dacCommand">The dac command.</param>
        /// <returns>T.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static T CreateBaseXmlSerializableInstance<T>(this DacCommand dacCommand) where T : IBaseXmlSerializable, new()
        {
            // This check comes before the call to ExecuteXmlReader, so a null command fails with
            // an argument error at this point.
            dacCommand.ThrowIfNull(nameof(dacCommand));

            // The reader is disposed as soon as the object has been read, so the result must not
            // depend on reading further from it.
            using (XmlReader reader = dacCommand.ExecuteXmlReader())
            {
                return reader.ReadObject<T>();
            }
        }
    }
}
