/*
 * Defines a pair of members that write an object's state to a stream and read it back from one.
 */
namespace SourceCode.SmartObjects.ServiceBroker
{
    using System.Security.Principal;
    using System.IO;
    using SourceCode.Data.SmartObjectsClient;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Logging;

    public interface ICachable
    {
        void Save(Stream stream);

        void Load(Stream stream);
    }
}
