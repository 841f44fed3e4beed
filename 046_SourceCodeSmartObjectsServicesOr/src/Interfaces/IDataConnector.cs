/*
 * Declares what a data connector must provide: loading and setting up configuration, setting up
 * the service, describing or discovering the schema as XML, type mappings, and executing a method
 * for a service object.
 */
using System;
using System.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Oracle.Interfaces
{
	/// <summary>
	/// IDataConnector interface.
	/// </summary>
	[CLSCompliant(true)]
	public interface IDataConnector
	{
		void GetConfiguration();
		void SetupConfiguration();
		void SetupService();
		void DescribeSchema();
    XmlDocument DiscoverSchema();

    void GetTypeMappings();

    /// <summary>
    /// Takes the input values, the required properties, the properties to return and the method
    /// type together, so one call covers each method kind.
    /// </summary>
    void Execute(Property[] inputs, RequiredProperties required, Property[] returns, MethodType methodType, ServiceObject serviceObject);
	}
}
