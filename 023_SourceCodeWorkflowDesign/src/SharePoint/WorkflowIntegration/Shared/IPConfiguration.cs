/*
 * Prepares an InfoPath form template (XSN) so it can exchange data with the workflow.
 * ConfigureTaskFormXSN opens the template as a Solution and adds two XML-file data objects built
 * from embedded resource files and schemas. It then adds a web service connection that fetches
 * task actions, a submit-to-host connection, and a _k2 group with SN, ID and a nested comment
 * structure in the main data source, then publishes the result. Each new connection name comes
 * from Utilities.GetNewName, checked against the existing connections. GetSolutionURN opens a
 * template only to read its URN.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Views;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.Resources;
using Utilities = SourceCode.Workflow.Design.InfoPath.FormTemplate.Utilities;
using SourceCode.Workflow.Common;
namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    public class IPConfiguration : IDisposable
    {
        private bool _isDisposed;
        /// <summary>
        /// Base name for the task actions connection, passed to GetNewName together with the
        /// solution's existing connections.
        /// </summary>
        private string _defaultGetActionsDCName = "Get Workflow Task Actions Service";
        /// <summary>
        /// Operation whose SOAP action is looked up on the web service in
        /// AddGetK2ActionsConnection.
        /// </summary>
        public string _getActionsOperation = "GetK2Actions";
        public string _relativeUrl = "SharePointIntegrationServices/K2SPService.asmx";
        #region consructor/destructor
        public IPConfiguration()
        {

        }

        /// <summary>
        /// Runs only when Dispose was not called; it passes false, so Dispose(bool) clears the
        /// strings without the object's own Dispose having run.
        /// </summary>
        ~IPConfiguration()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
            _isDisposed = true;
        }
        #endregion
        /// <summary>
        /// Dispose(true) runs once; the flag makes repeated calls return early.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        /// <summary>
        /// Clears the string fields, and is reached both from Dispose and from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _defaultGetActionsDCName = null;
            _getActionsOperation = null;
            _getActionsOperation = null;
        }
        
		#region IsDisposed
		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}
		#endregion
        /// <summary>
        /// The solution is opened before any step reads its data connections, main data source or
        /// format version. The two data objects are added first, so the later GetNewName calls
        /// choose names against them too. Publishing writes to a fixed local folder rather than to
        /// xsnPath, and the using block disposes the solution afterward, even if a step throws.
        /// </summary>
        public void ConfigureTaskFormXSN(string xsnPath)
        {
            using (Solution solution = new Solution(new NetworkLocation(xsnPath, true)))
            {
                solution.Open(true);
                // Context has only one schema, so the empty second schema makes
                // AddDataObjectFromResourceFile leave the metadata schema null.
                AddDataObjectFromResourceFile(solution, "Context.xml", Resource.Context, "Context",
                                              Resource.Context_xsd,
                                              "");
                AddDataObjectFromResourceFile(solution, "ItemMetaData.xml", Resource.ItemMetaData, "ItemMetaData",
                                              Resource.ItemMetaData_xsd, Resource.ItemMetaData1_xsd);
                // The site URL is empty here, and InfoPathWebService supplies the service URL,
                // namespace and SOAP action from that value.
                AddGetK2ActionsConnection(solution, "");
                AddSubmitToHostDataConnection(solution);
                AddCommentsNodeToDataSource(solution);
                NetworkLocation location = new NetworkLocation(@"C:\Temp", true);
                solution.Publish(location);              
            }
        }
        /// <summary>
        /// Stores fileContent as a UTF-8 resource file in the solution and registers a DataObject
        /// that reads it through an XmlFileAdapter. LoadXml runs first, so malformed content throws
        /// before the solution is changed.
        /// </summary>
        private void AddDataObjectFromResourceFile(Solution solution, string fileName, string fileContent, string resourceName, string schema1, string schema2)
        {
            XmlDocument contextXml = new XmlDocument();
            // Only the resource file's root local name is used; it becomes the root element
            // name of the new DataObject.
            contextXml.LoadXml(fileContent);
            byte[] xmlFileContent = System.Text.Encoding.UTF8.GetBytes(fileContent);
            ResourceFile file = new ResourceFile(fileName, xmlFileContent);
            solution.ResourceFiles.Add(file);

            // The name is checked against the data connections, not the resource files, so it is
            // unique among connections.
            string name = Utilities.GetNewName(resourceName,solution.DataConnections);
            XmlSchema schema = null;
            XmlSchema schemaMeta = null;
            using (StringReader schemaSR1 = new StringReader(schema1))
            {
                // Problems found while reading the schema are routed to
                // Utilities.RaiseXmlValidationErrors.
                schema = XmlSchema.Read(schemaSR1, new ValidationEventHandler(Utilities.RaiseXmlValidationErrors));
            }
            // Only a non-empty second schema is parsed; otherwise schemaMeta stays null. A null
            // schema2 is not equal to string.Empty, so it would reach StringReader, which throws
            // ArgumentNullException.
            if (schema2 != string.Empty)
            {
                using (StringReader schemaSR2 = new StringReader(schema2))
                {
                    schemaMeta = XmlSchema.Read(schemaSR2, new ValidationEventHandler(Utilities.RaiseXmlValidationErrors));
                }
            }

            XmlFileAdapter contextAdapter = new XmlFileAdapter(name, file);
            // The DataObject's root name is the resource document's root local name; for example,
            // a root <ns:Context> gives Context.
            DataObject contextData = new DataObject(name, true, contextXml.DocumentElement.LocalName, schema, schemaMeta, contextAdapter);
            solution.DataConnections.Add(contextData);


        }
        /// <summary>
        /// Builds a query connection from the SOAP action of the configured operation, the service
        /// URL and an in-memory input document. The DataObject is rooted at myFields and receives
        /// three schemas: a request/response form schema, the service's schema for the solution's
        /// format version, and the IO params schema.
        /// </summary>
        private void AddGetK2ActionsConnection(Solution solution, string webServiceSiteURL)
        {
            InfoPathWebService webService = new InfoPathWebService(webServiceSiteURL);
            string action = webService.GetSoapAction(_getActionsOperation);

            string name = Utilities.GetNewName(_defaultGetActionsDCName, solution.DataConnections);
            string url = webService.ServiceUrl;
            WebServiceAdapter getActionsAdapter = new WebServiceAdapter(name, url, action, CreateGetActionsInputSourceFile(solution, webService));
            DataObject dataResource = new DataObject(name, false, "myFields",
                                                     Utilities.CreateDataFormSolutionSchema("GetInfoPathTaskActions",
                                                                                            "GetInfoPathTaskActionsResponse",
                                                                                            webService.Namespace), webService.CreateSchema(solution.FormatVersion), CreateGetActionsIOParamsSchemaFile(solution, webService),
                                                                                            getActionsAdapter);
            solution.DataConnections.Add(dataResource);
        }
        private void AddSubmitToHostDataConnection(Solution solution)
        {
            // The submit adapter's name is Host Submit, made unique by GetNewName among the
            // existing connections.
            SubmitToHostAdapter submit = new SubmitToHostAdapter(Utilities.GetNewName("Host Submit", solution.DataConnections));
            solution.DataConnections.Add(submit);
        }
        /// <summary>
        /// Adds a group named InfoPathHelper.K2NodeName under the main data source root, with one
        /// string element per K2FieldList entry; each key becomes the name and its value the third
        /// constructor argument. It throws before making any change if the main data source is not
        /// editable.
        /// </summary>
        private void AddSimpleNodesToDataSource(Solution solution)
        {
            K2FieldList k2Fields = new K2FieldList();
            if (!solution.MainDataSource.IsEditable)
            {
                throw new Exception("The form template cannot integrate with the workflow because the main data source is not editable. The necessary workflow elements must be added to the main data source manually, or the <any> node must be added to the root element of the main data source schema.");
            }

            string nodeXPath = GetNodeXPath(solution.MainDataSource.GetTemplateXml());
            DataSourceGroup group = new DataSourceGroup(InfoPathHelper.K2NodeName, nodeXPath);
            foreach (string key in k2Fields.Keys)
            {
                group.Items.Add(new DataSourceElement(key, typeof(string), k2Fields[key]));
            }


            solution.MainDataSource.Add(group);

            
        }
        /// <summary>
        /// Adds a _k2 group under the root with SN (string) and ID (Int32), then K2Comments under
        /// _k2, then a Comment group under K2Comments with four string fields. Each later XPath
        /// points into the group added before it, so the Add order follows the nesting. The child
        /// steps always use the my prefix, whatever the root's prefix is. For a root my:myFields
        /// the parent paths are my:myFields, my:myFields/my:_k2 and
        /// my:myFields/my:_k2/my:K2Comments.
        /// </summary>
        private void AddCommentsNodeToDataSource(Solution solution)
        {
            string templateXml = solution.MainDataSource.GetTemplateXml();

            DataSourceGroup group = new DataSourceGroup("_k2", GetNodeXPath(templateXml));
            group.Items.Add(new DataSourceElement("SN", typeof(string)));
            group.Items.Add(new DataSourceElement("ID", typeof(Int32)));
            solution.MainDataSource.Add(group);

            DataSourceGroup commentsRoot = new DataSourceGroup("K2Comments", GetNodeXPath(templateXml) + "/my:_k2");
            solution.MainDataSource.Add(commentsRoot);

            DataSourceGroup comments = new DataSourceGroup("Comment", GetNodeXPath(templateXml) + "/my:_k2/my:K2Comments", true);
            comments.Items.Add(new DataSourceElement("DateTime", typeof(string)));
            comments.Items.Add(new DataSourceElement("UserName", typeof(string)));
            comments.Items.Add(new DataSourceElement("Body", typeof(string)));
            comments.Items.Add(new DataSourceElement("Action", typeof(string)));
            solution.MainDataSource.Add(comments);
        }
        /// <summary>
        /// Opens a template only to read its URN. The finally block closes and disposes the
        /// solution even when Open or Urn throws, and does nothing if the constructor itself
        /// failed.
        /// </summary>
        public string GetSolutionURN(string solutionPath)
        {
            Solution testSolution = null;
            try
            {
                testSolution = new Solution(new NetworkLocation(solutionPath, true));
                testSolution.Open(true);
                return testSolution.Urn;
            }
            finally
            {
                if (testSolution != null)
                {
                    testSolution.Close();
                    testSolution.Dispose();
                }
            }
        }

        #region Input/Output file creation/helper functions

        /// <summary>
        /// Builds the sample input for the actions query. It has a dfs myFields root that declares
        /// the service, editable, SOAP envelope, XSI and XSD namespaces. Under it, queryFields
        /// holds a GetInfoPathTaskActions request with empty workflowConnectionString and
        /// worklistItemSerialNumber elements, and dataFields holds the response chain down to
        /// taskActions/taskAction/name.
        /// </summary>
        private XmlDocument CreateGetActionsInputSourceFile(Solution solution, InfoPathWebService service)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement root = doc.AppendChild(doc.CreateElement(Utilities.DfsNamespace.Name, "myFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            Utilities.AddNamespaceToElement(doc.DocumentElement, null, service.Namespace);
            Utilities.AddNamespaceToElement(doc.DocumentElement, null, solution.MainDataSource.EditableNamespace);
            Utilities.AddNamespaceToElement(doc.DocumentElement, null, Utilities.SoapEnvelopeNamespace);
            Utilities.AddNamespaceToElement(doc.DocumentElement, null, Utilities.XsiNamespace);
            Utilities.AddNamespaceToElement(doc.DocumentElement, null, Utilities.XsdNamespace);

            XmlElement queryFields = root.AppendChild(doc.CreateElement(Utilities.DfsNamespace.Name, "queryFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            XmlElement GetActionsRequest = queryFields.AppendChild(doc.CreateElement(service.Namespace.Name, "GetInfoPathTaskActions", service.Namespace.Namespace)) as XmlElement;
            (GetActionsRequest.AppendChild(doc.CreateElement(service.Namespace.Name, "workflowConnectionString", service.Namespace.Namespace)) as XmlElement).InnerText = string.Empty;
            (GetActionsRequest.AppendChild(doc.CreateElement(service.Namespace.Name, "worklistItemSerialNumber", service.Namespace.Namespace)) as
XmlElement).InnerText = string.Empty;
            // The taskActions, taskAction and name elements are created with no namespace,
            // matching the unqualified names declared in CreateGetActionsIOParamsSchemaFile.
            root.AppendChild(doc.CreateElement(Utilities.DfsNamespace.Name, "dataFields", Utilities.DfsNamespace.Namespace)).AppendChild(doc.CreateElement(service.Namespace.Name, "GetInfoPathTaskActionsResponse", service.Namespace.Namespace)).AppendChild(doc.CreateElement(service.Namespace.Name, "GetInfoPathTaskActionsResult", service.Namespace.Namespace)).AppendChild(doc.CreateElement("taskActions")).AppendChild(doc.CreateElement("taskAction")).AppendChild(doc.CreateElement("name"));

            return doc;
        }

        /// <summary>
        /// Builds a schema with no target namespace: a taskActions element whose sequence refers to
        /// taskAction zero or more times, and a global taskAction whose all group allows at most
        /// one name element.
        /// </summary>
        private XmlSchema CreateGetActionsIOParamsSchemaFile(Solution solution, InfoPathWebService service)
        {
            XmlSchema returnSchema = new XmlSchema();
            returnSchema.Namespaces.Add(solution.MainDataSource.EditableNamespace.Name, solution.MainDataSource.EditableNamespace.Namespace);
            returnSchema.Namespaces.Add(Utilities.DfsNamespace.Name, Utilities.DfsNamespace.Namespace);
            returnSchema.Namespaces.Add(service.Namespace.Name, service.Namespace.Namespace);
            returnSchema.Namespaces.Add(Utilities.SoapEnvelopeNamespace.Name, Utilities.SoapEnvelopeNamespace.Namespace);
            returnSchema.Namespaces.Add(Utilities.XsiNamespace.Name, Utilities.XsiNamespace.Namespace);

            XmlSchemaComplexType complexType = null;
            XmlSchemaSequence sequence = null;

            complexType = new XmlSchemaComplexType();
            sequence = new XmlSchemaSequence();

            XmlSchemaElement rootElement = new XmlSchemaElement();
            rootElement.Name = "taskActions";
            rootElement.SchemaType = complexType;
            complexType.Particle = sequence;
            returnSchema.Items.Add(rootElement);

            XmlSchemaElement taskAction = new XmlSchemaElement();
            // Refers by name to the global taskAction declared further down; the reference is
            // resolved by name, not by the order of schema items.
            taskAction.RefName = new XmlQualifiedName("taskAction");
            taskAction.MinOccurs = 0;
            taskAction.MaxOccursString = "unbounded";
            sequence.Items.Add(taskAction);

            complexType = new XmlSchemaComplexType();
            XmlSchemaAll all = new XmlSchemaAll();

            XmlSchemaElement taskActionsElement = new XmlSchemaElement();
            taskActionsElement.Name = "taskAction";
            taskActionsElement.SchemaType = complexType;
            complexType.Particle = all;
            returnSchema.Items.Add(taskActionsElement);

            XmlSchemaElement name = new XmlSchemaElement();
            name.Name = "name";
            name.MinOccurs = 0;
            name.MaxOccurs = 1;
            all.Items.Add(name);

            XmlSchemaElement serialNumber = new XmlSchemaElement();
            serialNumber.Name = "name";
            serialNumber.SchemaTypeName = new XmlQualifiedName("string", Utilities.XsdNamespace.Namespace);
            returnSchema.Items.Add(serialNumber);

            return returnSchema;
        }

        /// <summary>
        /// Returns the root element's qualified name, which serves as the parent XPath for data
        /// source groups. For &lt;my:myFields&gt; the result is my:myFields, and an unprefixed root
        /// returns its plain name. Malformed xml makes LoadXml throw.
        /// </summary>
        private static	string GetNodeXPath(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);

			string value = doc.DocumentElement.Name;
			// Builds prefix:localName when the root element has a prefix.
			if(doc.DocumentElement.Prefix != string.Empty)
				value = doc.DocumentElement.Prefix + ":" + doc.DocumentElement.LocalName;

			return value;
		}
        #endregion
    }
}
