// Stand-in: the report server's management service client, written from the install package's calls.
namespace SourceCode.Install.SSRS.ReportServer
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// SOAP client of the catalog: folders, shared data sources and reports, and the data sources a
    /// report links to.
    /// </summary>
    [WebServiceBinding(Name = "ReportingService2010Soap", Namespace = Namespace)]
    public class ReportingService2010 : SoapHttpClientProtocol
    {
        internal const string Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer";

        [SoapDocumentMethod(Namespace + "/ListChildren", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("CatalogItems")]
        public CatalogItem[] ListChildren(string ItemPath, bool Recursive)
        {
            return (CatalogItem[])Invoke("ListChildren", new object[] { ItemPath, Recursive })[0];
        }

        [SoapDocumentMethod(Namespace + "/CreateFolder", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateFolder(string Folder, string Parent, Property[] Properties)
        {
            return (CatalogItem)Invoke("CreateFolder", new object[] { Folder, Parent, Properties })[0];
        }

        [SoapDocumentMethod(Namespace + "/CreateDataSource", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateDataSource(string DataSource, string Parent, bool Overwrite, DataSourceDefinition Definition, Property[] Properties)
        {
            return (CatalogItem)Invoke("CreateDataSource", new object[] { DataSource, Parent, Overwrite, Definition, Properties })[0];
        }

        [SoapDocumentMethod(Namespace + "/SetDataSourceContents", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetDataSourceContents(string DataSource, DataSourceDefinition Definition)
        {
            Invoke("SetDataSourceContents", new object[] { DataSource, Definition });
        }

        [SoapDocumentMethod(Namespace + "/CreateCatalogItem", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateCatalogItem(string ItemType, string Name, string Parent, bool Overwrite, [XmlElement(DataType = "base64Binary")] byte[] Definition, Property[] Properties, out Warning[] Warnings)
        {
            object[] results = Invoke("CreateCatalogItem", new object[] { ItemType, Name, Parent, Overwrite, Definition, Properties });
            Warnings = (Warning[])results[1];
            return (CatalogItem)results[0];
        }

        [SoapDocumentMethod(Namespace + "/GetItemDataSources", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("DataSources")]
        public DataSource[] GetItemDataSources(string ItemPath)
        {
            return (DataSource[])Invoke("GetItemDataSources", new object[] { ItemPath })[0];
        }

        [SoapDocumentMethod(Namespace + "/SetItemDataSources", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetItemDataSources(string ItemPath, DataSource[] DataSources)
        {
            Invoke("SetItemDataSources", new object[] { ItemPath, DataSources });
        }
    }
}
