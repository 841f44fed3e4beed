/*
 * Runs one SmartObject method whose server, port, object GUID, method name and list flag come from
 * `Locals` nodes of an InfoPath-style XML document, and renders the results as XML. ExecuteMethod
 * chooses a path from ExecutionMode. The main-data-source path appends results into the input
 * document's existing ReturnProperties node and returns that same document. The
 * secondary-data-source path builds a fresh SmartObjectReturn document, and for list methods it
 * adds one ReturnProperties element per returned row. The fields rootelement, xmlret and
 * xmlreturnproperties are set by the execute methods and then read by createInputCollection and
 * addReturnProp, so those helpers only work after an execute method has assigned them.
 */
using System;
using System.Xml;
using System.IO;

namespace SourceCode.Workflow.Common
{
    public class InfoPathSOMethodExecuter
    {
        /// <summary>
        /// Image inputs supply only content, so this fixed name is used as the SmartImageProperty
        /// file name.
        /// </summary>
        private readonly String _imageAttachmentFileName = "embeddedImage";

        public InfoPathSOMethodExecuter(XmlDocument smartObjectMethodInput)
        {
            // The document is kept as given. The main-data-source path writes its results directly
            // into it.
            soInput = smartObjectMethodInput;
        }

        public SOExecutionMode ExecutionMode
        {
            get { return _executionMode; }
            set { _executionMode = value; }
        }

        public XmlDocument ExecuteMethod()
        {
            // A new output document is made on every call. Only the secondary path fills and
            // returns it.
            xmlret = new XmlDocument();
            if (_executionMode == SOExecutionMode.SecondaryDataSource)
                return ExecuteSecondaryDataSource();
            else
                return ExecuteMainDataSource();
        }

        XmlDocument ExecuteMainDataSource()
        {
            rootelement = soInput.DocumentElement;
            // `//` XPaths match anywhere in the document. A missing node makes InnerXml throw a
            // NullReferenceException, and bad text makes the Convert calls or the Guid constructor
            // throw.
            String server = rootelement.SelectSingleNode("//Locals//_soServer").InnerXml;
            Int32 port = Convert.ToInt32(rootelement.SelectSingleNode("//Locals//_soPort").InnerXml);
            Guid soGuid = new Guid(rootelement.SelectSingleNode("//Locals//_soGuid").InnerXml);
            String methodName = rootelement.SelectSingleNode("//Locals//_soMethodName").InnerXml;
            Boolean isListMethod = Convert.ToBoolean(rootelement.SelectSingleNode("//Locals//_soIsListMethod").InnerXml);

            SourceCode.Workflow.Common.HostedServers.SmartObjects smart_object = new SourceCode.Workflow.Common.HostedServers.SmartObjects(server, port);

            SourceCode.SmartObjects.Client.SmartMethod smartmethod = smart_object.GetSingleMethod(soGuid, methodName);

            SourceCode.SmartObjects.Client.PropertyReferenceCollection soInputPropCollection = smart_object.GetSingleMethodInputProperties(smartmethod);

            // Each InputProperties node sets input values by child element name and executes the
            // method once. Results are always appended to the first ReturnProperties node in the
            // document, so two InputProperties nodes would append two sets of results to the same
            // node.
            foreach (XmlNode inputNode in rootelement.SelectNodes("//InputProperties"))
            {
                foreach (XmlNode node in inputNode.ChildNodes)
                {
                    smartmethod.InputProperties[node.Name].Value = node.InnerXml;
                }

                smart_object.ExecuteSingleMethod(smartmethod);
                xmlreturnproperties = rootelement.SelectSingleNode("//ReturnProperties");

                foreach (SourceCode.SmartObjects.Client.SmartProperty smartProp in smartmethod.ReturnProperties)
                {
                    XmlElement soReturnProperty = soInput.CreateElement(smartProp.Name);
                    // For File properties the name and content nodes are imported straight under
                    // ReturnProperties. The element created just above is not appended in that
                    // case.
                    if (smartProp.Type == SourceCode.SmartObjects.Client.PropertyType.File)
                    {
                        XmlDocument soAttachments = XmlHelper.CreateXmlDocument(smartProp.Value);
                        xmlreturnproperties.AppendChild(xmlreturnproperties.OwnerDocument.ImportNode(soAttachments.SelectSingleNode("file/name"), true));
                        xmlreturnproperties.AppendChild(xmlreturnproperties.OwnerDocument.ImportNode(soAttachments.SelectSingleNode("file/content"), true));
                    }
                    else
                    {
                        soReturnProperty.InnerXml = getSOPropertyValue(smartProp);

                        xmlreturnproperties.AppendChild(soReturnProperty);
                    }
                }
            }
            smart_object.Dispose();
            // The same input document is returned, now holding the appended return values.
            return soInput;
        }

        XmlDocument ExecuteSecondaryDataSource()
        {
            if (soInput != null)
            {
                // Fields are read the same way as on the main path. Here isListMethod chooses
                // between single execution and a list reader.
                rootelement = this.soInput.DocumentElement;
                String server = rootelement.SelectSingleNode("//Locals//_soServer").InnerXml;
                Int32 port = Convert.ToInt32(rootelement.SelectSingleNode("//Locals//_soPort").InnerXml);
                Guid soGuid = new Guid(rootelement.SelectSingleNode("//Locals//_soGuid").InnerXml);
                String methodName = rootelement.SelectSingleNode("//Locals//_soMethodName").InnerXml;
                Boolean isListMethod = Convert.ToBoolean(rootelement.SelectSingleNode("//Locals//_soIsListMethod").InnerXml);
                XmlElement soReturn = this.xmlret.CreateElement("SmartObjectReturn");
                this.xmlret.AppendChild(soReturn);

                if (!isListMethod)
                {
                    SourceCode.Workflow.Common.HostedServers.SmartObjects smart_object;
                    // A server value containing "port=" in any letter case is treated as a full
                    // connection string, and the separate port is ignored. Otherwise the server
                    // and port are combined.
                    if (server.ToLower().Contains("port="))
                        smart_object = new SourceCode.Workflow.Common.HostedServers.SmartObjects(server);
                    else
                        smart_object = new SourceCode.Workflow.Common.HostedServers.SmartObjects(server, port);

                    SourceCode.SmartObjects.Client.SmartMethod smartmethod = smart_object.GetSingleMethod(soGuid, methodName);

                    // Copies the document's input values onto the method's input properties. With
                    // false, file, image and hyperlink nodes are also converted.
                    createInputCollection(smart_object.GetSingleMethodInputProperties(smartmethod), false);

                    // xmlreturnproperties must be assigned before createOutPutPropertiesXML,
                    // because addReturnProp appends every property to this field.
                    xmlreturnproperties = this.xmlret.CreateElement("ReturnProperties");
                    soReturn.AppendChild(this.xmlreturnproperties);
                    smart_object.ExecuteSingleMethod(smartmethod);
                    createOutPutPropertiesXML(smartmethod);

                    if (smart_object != null)
                        smart_object.Dispose();
                }
                else
                {
                    // The list path parses the server value as a connection string and does not
                    // use the port.
                    SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder builder = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder(server);

                    SourceCode.SmartObjects.Client.SmartObjectClientServer soServer = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
                    soServer.CreateConnection();
                    soServer.Connection.Open(builder.ConnectionString);

                    SourceCode.SmartObjects.Client.SmartObject smartObject = soServer.GetSmartObject(soGuid);
                    SourceCode.SmartObjects.Client.SmartListMethod smartMethod = smartObject.ListMethods[methodName];

                    // Inputs are first written to this collection from GetMethod. Below, non-null
                    // values are copied into the list method's own input properties before
                    // execution. With isListMethod true, file and image nodes are skipped
                    // entirely.
                    SourceCode.SmartObjects.Client.PropertyReferenceCollection inputProperties = smartObject.GetMethod(methodName).InputProperties;


                    createInputCollection(inputProperties, true);

                    if (soServer.Connection.IsConnected && smartObject != null)
                    {
                        smartObject.MethodToExecute = methodName;
                        if (smartObject.ListMethods.Contains(methodName) && smartObject.ListMethods[methodName] != null)
                        {

                            SourceCode.SmartObjects.Client.PropertyReferenceCollection returnProperties = smartMethod.ReturnProperties;

                            foreach (SourceCode.SmartObjects.Client.SmartProperty sp in inputProperties)
                            {
                                if (sp.Value != null)
                                {
                                    smartObject.ListMethods[methodName].InputProperties[sp.Name].Value = sp.Value;
                                }

                            }

                            // Each reader row adds a new ReturnProperties sibling under
                            // SmartObjectReturn. For example, three rows give three
                            // ReturnProperties elements, each holding one element per named return
                            // property.
                            if (returnProperties != null && returnProperties.Count > 0)
                            {
                                using (SourceCode.SmartObjects.Client.SmartObjectReader sqlr = soServer.ExecuteListReader(smartObject))
                                {

                                    while (sqlr.Read())
                                    {
                                        xmlreturnproperties = this.xmlret.CreateElement("ReturnProperties");
                                        soReturn.AppendChild(xmlreturnproperties);

                                        foreach (SourceCode.SmartObjects.Client.SmartProperty prop in returnProperties)
                                        {
                                            if (prop.Name != null)
                                            {
                                                // The column is looked up by prop.ToString(). The
                                                // formatted value is stored back on the property so
                                                // that the checks below can test it.
                                                prop.Value = GetSOPropertyValue(sqlr[prop.ToString()]);

                                                XmlElement xmlPropertyName = this.xmlret.CreateElement(prop.Name);

                                                if (prop.Value != null)
                                                {
                                                    if (prop.Type == SourceCode.SmartObjects.Client.PropertyType.File)
                                                    {
                                                        XmlDocument soAttachments = XmlHelper.CreateXmlDocument(prop.Value);
                                                        xmlPropertyName.AppendChild(xmlPropertyName.OwnerDocument.ImportNode(soAttachments.SelectSingleNode("file/name"), true));
                                                        xmlPropertyName.AppendChild(xmlPropertyName.OwnerDocument.ImportNode(soAttachments.SelectSingleNode("file/content"), true));
                                                    }
                                                    else
                                                    {
                                                        xmlPropertyName.InnerXml = getSOPropertyValue(prop);
                                                    }
                                                }
                                                else
                                                {
                                                    // A null value still produces an empty element, so
                                                    // every row has the same set of property elements.
                                                    xmlPropertyName.InnerXml = string.Empty;
                                                }


                                                xmlreturnproperties.AppendChild(xmlPropertyName);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The connection is closed only when the list path completes without an
                    // exception.
                    soServer.Connection.Close();
                }

            }
            else
            {

                // When there is no input document, an empty SmartObjectReturn/ReturnProperties
                // skeleton is returned instead of throwing.
                XmlElement soReturn = this.xmlret.CreateElement("SmartObjectReturn");
                this.xmlret.AppendChild(soReturn);

                xmlreturnproperties = this.xmlret.CreateElement("ReturnProperties");
                soReturn.AppendChild(this.xmlreturnproperties);
            }
            return xmlret;
        }

        /// <summary>
        /// DateTime values use the "s" sortable pattern yyyy-MM-ddTHH:mm:ss, and anything else uses
        /// ToString. A null fieldValue throws a NullReferenceException.
        /// </summary>
        private String GetSOPropertyValue(object fieldValue)
        {
            if (fieldValue is DateTime)
            {
                return (((DateTime)fieldValue).ToString("s"));
            }
            else
            {
                return fieldValue.ToString();
            }
        }

        /// <summary>
        /// Appends one element named after the property to xmlreturnproperties, and skips
        /// properties with a null name. File and Image types always get name and content children,
        /// whatever Value holds. A SmartFileProperty's base64 content is decoded and repackaged
        /// through IPAttachment, while image content is copied as-is. Other types get the encoded
        /// value, or are left empty when Value is null.
        /// </summary>
        void addReturnProp(SourceCode.SmartObjects.Client.SmartProperty soProp)
        {
            if (soProp.Name != null)
            {
                XmlElement xmlPropertyName = this.xmlret.CreateElement(soProp.Name);

                if (soProp.Type == SourceCode.SmartObjects.Client.PropertyType.File || soProp.Type == SourceCode.SmartObjects.Client.PropertyType.Image)
                {
                    XmlElement fileNameXMLAttribute = this.xmlret.CreateElement("name");
                    XmlElement fileContentXMLAttribute = this.xmlret.CreateElement("content");

                    if (soProp is SourceCode.SmartObjects.Client.SmartFileProperty)
                    {
                        fileNameXMLAttribute.InnerText = ((SourceCode.SmartObjects.Client.SmartFileProperty)soProp).FileName;
                        byte[] fileContent = Encoding.Base64.Base64StringToByteArray(((SourceCode.SmartObjects.Client.SmartFileProperty)soProp).Content);

                        SharePoint.Document.InfoPath.IPAttachment attachment = new SharePoint.Document.InfoPath.IPAttachment();
                        fileContentXMLAttribute.InnerText = attachment.CreateIPAttachment(fileNameXMLAttribute.InnerText, fileContent);
                    }
                    else
                    {
                        fileNameXMLAttribute.InnerText = ((SourceCode.SmartObjects.Client.SmartImageProperty)soProp).FileName;
                        fileContentXMLAttribute.InnerText = ((SourceCode.SmartObjects.Client.SmartImageProperty)soProp).Content;
                    }

                    xmlPropertyName.AppendChild(fileNameXMLAttribute);
                    xmlPropertyName.AppendChild(fileContentXMLAttribute);
                }
                else if (soProp.Value != null)
                {
                    if (soProp.Type == SourceCode.SmartObjects.Client.PropertyType.File)
                    {
                        XmlDocument soAttachments = XmlHelper.CreateXmlDocument(soProp.Value);
                        xmlPropertyName.AppendChild(xmlPropertyName.OwnerDocument.ImportNode(soAttachments.SelectSingleNode("file/name"), true));
                        xmlPropertyName.AppendChild(xmlPropertyName.OwnerDocument.ImportNode(soAttachments.SelectSingleNode("file/content"), true));
                    }
                    else
                    {
                        xmlPropertyName.InnerXml = getSOPropertyValue(soProp);
                    }
                }
                else
                {
                    xmlPropertyName.InnerXml = string.Empty;
                }


                xmlreturnproperties.AppendChild(xmlPropertyName);
            }
        }

        private static string getSOPropertyValue(SourceCode.SmartObjects.Client.SmartProperty soProp)
        {
            // YesNo values are lowercased, so "True" becomes "true". HTML-encoding keeps text such
            // as "a<b" intact as "a&lt;b" when it is assigned to InnerXml. A null value gives an
            // empty string.
            var val = soProp.Type == SourceCode.SmartObjects.Client.PropertyType.YesNo ? soProp.Value?.ToLower() : soProp.Value;

            return val != null ? System.Web.HttpUtility.HtmlEncode(val) : string.Empty;
        }

        void createOutPutPropertiesXML(SourceCode.SmartObjects.Client.SmartMethod smartmethod)
        {
            foreach (SourceCode.SmartObjects.Client.SmartProperty smartProp in smartmethod.ReturnProperties)
            {
                addReturnProp(smartProp);
            }
        }

        /// <summary>
        /// Enumerates the children of the first InputProperties node, and throws if no such node
        /// exists. Whitespace-only nodes are skipped. A file node's content child is decoded as an
        /// InfoPath attachment and stored as a file name plus base64 content. Image nodes take the
        /// fixed name and their content text. A hyperlink node sets both Display and Link to its
        /// inner XML. Any other node gets XmlConvert.DecodeName of its text, which turns "_x0020_"
        /// into a space.
        /// </summary>
        void createInputCollection(SourceCode.SmartObjects.Client.PropertyReferenceCollection soInputPropCollection, bool isListMethod)
        {
            foreach (XmlNode node in rootelement.SelectSingleNode("//InputProperties"))
            {
                if (isNotEmptyNode(node))
                {
                    if (isComplexFileType(soInputPropCollection, node))
                    {
                        if (!isListMethod)
                        {
                            //Setting the SO InputProperty File Type with File Name and Attachment Content respectively.
                            //InfoPath Control binds 2 nodes Name and Content of the attachment.
                            //Using the File Name and Attachment Content we recreate the content and pass it along to the SO as the SmartObject File Type is create from the XML.
                            SourceCode.Workflow.Common.SharePoint.Document.InfoPath.Attachment ipAttachment = new SharePoint.Document.InfoPath.Attachment(node.SelectSingleNode("content").InnerText);
                            byte[] attachment = ipAttachment.File;

                            ((SourceCode.SmartObjects.Client.SmartFileProperty)soInputPropCollection[node.LocalName]).FileName = ipAttachment.FileName;
                            ((SourceCode.SmartObjects.Client.SmartFileProperty)soInputPropCollection[node.LocalName]).Content = System.Convert.ToBase64String(attachment);
                        }
                    }
                    else if (isComplexImageType(soInputPropCollection, node))
                    {
                        if (!isListMethod)
                        {
                            ((SourceCode.SmartObjects.Client.SmartImageProperty)soInputPropCollection[node.LocalName]).FileName = _imageAttachmentFileName;
                            ((SourceCode.SmartObjects.Client.SmartImageProperty)soInputPropCollection[node.LocalName]).Content = node.SelectSingleNode("content").InnerText;
                        }

                    }
                    else if (isComplexHyperLinkType(soInputPropCollection, node) && !isListMethod)
                    {
                        if (!isListMethod)
                        {
                            ((SourceCode.SmartObjects.Client.SmartHyperlinkProperty)soInputPropCollection[node.LocalName]).Display = node.InnerXml;
                            ((SourceCode.SmartObjects.Client.SmartHyperlinkProperty)soInputPropCollection[node.LocalName]).Link = node.InnerXml;
                        }

                    }
                    else
                    {
                        soInputPropCollection[node.LocalName].Value = System.Xml.XmlConvert.DecodeName(node.InnerText);
                    }
                }
            }
        }

        #region Method Validation
        private static Boolean isNotEmptyNode(XmlNode inputNode)
        {
            // Nodes whose inner XML is empty or only whitespace count as empty.
            return inputNode.InnerXml.Trim() != "";
        }

        private static Boolean isComplexFileType(SourceCode.SmartObjects.Client.PropertyReferenceCollection soInputPropCollection, XmlNode inputNode)
        {
            // A plain text value is also a child node, so the property type from the collection is
            // what actually tells these cases apart.
            return inputNode.HasChildNodes && soInputPropCollection[inputNode.LocalName] is SourceCode.SmartObjects.Client.SmartFileProperty;
        }

        private static Boolean isComplexImageType(SourceCode.SmartObjects.Client.PropertyReferenceCollection soInputPropCollection, XmlNode inputNode)
        {
            return inputNode.HasChildNodes && soInputPropCollection[inputNode.LocalName] is SourceCode.SmartObjects.Client.SmartImageProperty;
        }

        private Boolean isComplexHyperLinkType(SourceCode.SmartObjects.Client.PropertyReferenceCollection soInputPropCollection, XmlNode inputNode)
        {
            return inputNode.HasChildNodes && soInputPropCollection[inputNode.LocalName] is SourceCode.SmartObjects.Client.SmartHyperlinkProperty;
        }

        #endregion

        #region Private Variables

        private XmlDocument xmlret;

        private readonly XmlDocument soInput;

        /// <summary>
        /// The node that addReturnProp appends to. It is reassigned per row on the list path.
        /// </summary>
        private XmlNode xmlreturnproperties;
        /// <summary>
        /// Set by each execute method. createInputCollection queries it, so it must be assigned
        /// first.
        /// </summary>
        private XmlNode rootelement;
        private SOExecutionMode _executionMode;

        #endregion

    }
}
