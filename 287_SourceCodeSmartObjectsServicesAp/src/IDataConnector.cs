/*
 * Declares the calls a data connector offers: fetching and setting configuration, setting up the
 * service, describing and discovering schema, mapping types, and executing a method. Execute
 * returns nothing, so its results can only flow through its arguments or through side effects.
 */
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Xml;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    public interface IDataConnector
    {
        void GetConfiguration();

        void SetupConfiguration();

        void SetupService();

        void DescribeSchema();

        XmlDocument DiscoverSchema();

        void GetTypeMappings();

        void Execute(
            Property[] inputs,
            RequiredProperties required,
            Property[] returns,
            MethodType methodType,
            ServiceObject serviceObject);
    }
}
