namespace SourceCode.SmartObjects.CRM5Functions.Execution
{
    using Microsoft.Crm.Sdk.Messages;
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Messages;
    using Microsoft.Xrm.Sdk.Metadata;
    using Microsoft.Xrm.Sdk.Query;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using System;
    using System.Data;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Class containing methods for retrieving entity identifiers from metadata.
    /// </summary>
    class MetaDataItemReference
    {
        #region --- Fields ---
        Configuration _config;
        #endregion

        #region --- Construction ---
        internal MetaDataItemReference(Configuration config)
        {
            _config = config;
        }
        #endregion


        #region --- Retrieve attribute values from ItemReference XML value(s) ---
        /// <summary>
        /// Get an attribute value from one o more CRM environments, define the CRM entity using the supplied ItemReference parameter.
        /// </summary>
        /// <param name="serviceInstance">The service instance object.</param>
        /// <param name="serviceObject">The service object containing the service properties.</param>
        /// <returns>Returns a DataTable with a single column containing the attribute values of the supplied CRM entities</returns>
        internal DataTable ExecuteGetCRMAttributeValueItemReferences(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            // ItemReference must be XML whose items/item elements each carry webServiceUrl,
            // organizationName, entityName, entityId and entityField; a missing child makes
            // SelectSingleNode return null and the read throws.
            string itemReferenceXML = serviceObject.Properties["ItemReference"].Value.ToString();
            string attributeName = serviceObject.Properties["AttributeName"].Value.ToString();
            IOrganizationService crmService = null;

            try
            {
                //Create XML document object
                XmlDocument referenceXML = new XmlDocument();
                //load XML to document object
                referenceXML.LoadXml(itemReferenceXML);

                // An empty items list yields a table with the column and no rows.
                XmlNodeList nodelstItems = referenceXML.SelectNodes("items/item");

                //Return results
                DataTable resultsTable = new DataTable("resultTable");
                resultsTable.Columns.Add("AttributeValue", typeof(string));
                resultsTable.AcceptChanges();

                //For each item, retrieve it's metadata
                foreach (XmlNode item in nodelstItems)
                {
                    var resultsRow = resultsTable.NewRow();

                    //CRM values
                    string crmServerURL = item.SelectSingleNode("webServiceUrl").InnerText;
                    string organizationName = item.SelectSingleNode("organizationName").InnerText;
                    string entityName = item.SelectSingleNode("entityName").InnerText;
                    Guid entityId = new Guid(item.SelectSingleNode("entityId").InnerText);
                    string entityField = item.SelectSingleNode("entityField").InnerText;

                    //User values
                    string principal = null;
                    string username = null;
                    string password = null;

                    //Check which authentication method to use
                    Utils.GetUser(serviceInstance, ref principal, ref username, ref password);

                    //Obtain Guid for impersonation
                    string impersonategGUID = null;
                    // A principal and username with no password selects impersonation: the user's
                    // GUID is looked up and passed instead of credentials, so the names are
                    // cleared before the service is built.
                    if (principal != null && username != null && password == null)
                    {
                        impersonategGUID = Utils.GetImpersonateGuid(crmServerURL, organizationName, principal, username);

                        principal = null;
                        username = null;
                    }

                    //Fetch CRM entity
                    crmService = Utils.GetCrmService(crmServerURL, organizationName, impersonategGUID, principal, username, password);

                    //Name/Guid of the entity and field 
                    string fetchXML = "<fetch mapping='logical'><entity name='" + System.Security.SecurityElement.Escape(entityName) + "'><attribute name='" + System.Security.SecurityElement.Escape(attributeName) + "'/><filter><condition attribute = '" + System.Security.SecurityElement.Escape(entityField) + "' operator='eq' value='" + entityId + "'/></filter></entity></fetch>";
                    EntityCollection entityCollection = null;
                    // The entity is matched on the field named by entityField rather than on its
                    // primary key, so several records can come back and each adds a row.
                    entityCollection = crmService.RetrieveMultiple(new FetchExpression(fetchXML));

                    //if the Collection is null, then return null for the item and add
                    if (entityCollection != null)
                    {
                        //Loop through collection of entities and add to result 
                        foreach (Entity entity in entityCollection.Entities)
                        {
                            // A record without the attribute adds no row, so the table can hold
                            // fewer rows than there are items, and rows cannot be matched to items
                            // by position.
                            if (entity.Attributes.Contains(attributeName))
                            {
                                resultsRow = resultsTable.NewRow();
                                //Handle DateTime Attributes
                                if (entity.Attributes[attributeName].GetType().Name == "DateTime")
                                {
                                    // Values are taken as UTC and shown in the server's local time
                                    // zone.
                                    DateTime utcTime = DateTime.Parse(entity.Attributes[attributeName].ToString());
                                    resultsRow["AttributeValue"] = TimeZoneInfo.ConvertTimeFromUtc(utcTime, TimeZoneInfo.Local);
                                }
                                //Handle values property, e.g. activitypointer, int, bool
                                else if (entity.Attributes[attributeName].GetType().GetProperty("Value") != null)
                                {
                                    resultsRow["AttributeValue"] = entity.Attributes[attributeName].GetType().GetProperty("Value").GetValue(entity.Attributes[attributeName], null);
                                }
                                //Handle EntityReference 
                                else if (entity.Attributes[attributeName].GetType().GetProperty("Id") != null)
                                {
                                    resultsRow["AttributeValue"] = entity.Attributes[attributeName].GetType().GetProperty("Id").GetValue(entity.Attributes[attributeName], null);
                                }
                                //Handle string
                                else
                                {
                                    // Any other type is stored through the string column's
                                    // conversion.
                                    resultsRow["AttributeValue"] = entity.Attributes[attributeName];
                                }

                                resultsTable.Rows.Add(resultsRow);
                            }
                        }
                    }
                    else
                    {
                        // Only a null collection gives an explicit null row for the item.
                        resultsRow["AttributeValue"] = null;
                        resultsTable.Rows.Add(resultsRow);
                    }


                }

                return resultsTable;
            }
            finally
            {
                crmService = null;
            }
        }
        #endregion

        #region --- Update attributes in entities retrieved from ItemReference XML value(s)
        /// <summary>
        /// Update the attribute values of one o more CRM environment entities, define the entity using the supplied ItemReference parameter.
        /// </summary>
        /// <param name="serviceInstance">The service instance object.</param>
        /// <param name="serviceObject">The service object containing the service properties.</param>
        internal void ExecuteUpdateCRMAttributeValueItemReferences(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            // AttributesXml is a root element whose children each have a Type attribute plus Name
            // and Value child elements.
            string itemReferenceXML = serviceObject.Properties["ItemReference"].Value.ToString();
            string attributesXML = serviceObject.Properties["AttributesXml"].Value.ToString();
            IOrganizationService crmService = null;

            try
            {
                //Create XML document object
                XmlDocument referenceXML = new XmlDocument();
                //load XML to document object
                referenceXML.LoadXml(itemReferenceXML);

                XmlNodeList nodelstItems = referenceXML.SelectNodes("items/item");

                //Return results
                DataTable resultsTable = new DataTable("resultTable");
                resultsTable.Columns.Add("AttributeValue", typeof(string));
                resultsTable.AcceptChanges();

                //For each item, retrieve it's metadata
                foreach (XmlNode item in nodelstItems)
                {
                    var resultsRow = resultsTable.NewRow();

                    //CRM values
                    string crmServerURL = item.SelectSingleNode("webServiceUrl").InnerText;
                    string organizationName = item.SelectSingleNode("organizationName").InnerText;
                    string entityName = item.SelectSingleNode("entityName").InnerText;
                    Guid entityId = new Guid(item.SelectSingleNode("entityId").InnerText);
                    string entityField = item.SelectSingleNode("entityField").InnerText;

                    //User values
                    string principal = null;
                    string username = null;
                    string password = null;

                    //Check which authentication method to use
                    Utils.GetUser(serviceInstance, ref principal, ref username, ref password);

                    //Obtain Guid for impersonation
                    string impersonategGUID = null;
                    // Same impersonation rule as the read: no password means impersonate and drop
                    // the names.
                    if (principal != null && username != null && password == null)
                    {
                        impersonategGUID = Utils.GetImpersonateGuid(crmServerURL, organizationName, principal, username);

                        principal = null;
                        username = null;
                    }

                    //Get CRM service 
                    crmService = Utils.GetCrmService(crmServerURL, organizationName, impersonategGUID, principal, username, password);

                    //Update CRM entity
                    Entity crmEntity = new Entity(entityName);
                    // The record id is carried in the attribute named by entityField, so that
                    // field must identify the record for Update to find it.
                    crmEntity[entityField] = entityId;

                    //Get attributes from property xml
                    XDocument propertiesXML = XDocument.Parse(attributesXML);
                    // The attributes XML is parsed again for every item, so every referenced
                    // record gets the same values.
                    foreach (XElement element in propertiesXML.Root.Elements())
                    {
                        //Check to see if the property value is set
                        if (string.Compare((string)element.Element("Value").Value, "SCNULL") == 0)
                        {
                            crmEntity[(string)element.Element("Name").Value] = null;
                        }
                        else
                        {
                            //Type based on what has been selected in property schema even though the underlying schema type will be string
                            switch (element.Attribute("Type").Value)
                            {
                                case "DateTime":
                                    // Input is read as local time and stored as UTC, the reverse
                                    // of the read path.
                                    crmEntity[(string)element.Element("Name").Value] = TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse((string)element.Element("Value").Value), TimeZoneInfo.Local); //UTC//
                                    break;
                                case "Customer":
                                case "Lookup":
                                    // Customer and Lookup values must be Guid text, and are stored
                                    // as an entity reference to the attribute's target entity.
                                    crmEntity[(string)element.Element("Name").Value] = Utils.GetLookupReference(crmService, entityName, (string)element.Element("Name").Value, (string)element.Element("Value").Value);
                                    break;
                                case "Boolean":
                                    crmEntity[(string)element.Element("Name").Value] = Boolean.Parse((string)element.Element("Value").Value);
                                    break;
                                case "Money":
                                    crmEntity[(string)element.Element("Name").Value] = new Money(decimal.Parse((string)element.Element("Value").Value));
                                    break;
                                case "Picklist":
                                case "State":
                                case "Status":
                                    // Picklist, State and Status must be integer option values
                                    // wrapped in OptionSetValue.
                                    crmEntity[(string)element.Element("Name").Value] = new OptionSetValue(int.Parse((string)element.Element("Value").Value));
                                    break;
                                case "Integer":
                                    crmEntity[(string)element.Element("Name").Value] = int.Parse((string)element.Element("Value").Value);
                                    break;
                                case "Float":
                                case "Double":
                                    crmEntity[(string)element.Element("Name").Value] = double.Parse((string)element.Element("Value").Value);
                                    break;
                                case "Decimal":
                                    crmEntity[(string)element.Element("Name").Value] = decimal.Parse((string)element.Element("Value").Value);
                                    break;
                                case "Uniqueidentifier":
                                case "PrimaryKey":
                                    crmEntity[(string)element.Element("Name").Value] = new Guid((string)element.Element("Value").Value);
                                    break;
                                case "Memo":
                                case "Text":
                                case "String":
                                    crmEntity[(string)element.Element("Name").Value] = (string)element.Element("Value").Value;
                                    break;
                                default:
                                    // Unknown types are passed on as the raw string.
                                    crmEntity[(string)element.Element("Name").Value] = (string)element.Element("Value").Value;
                                    break;
                            }
                        }
                    }//End Attributes XML

                    //Assuming we've made it this far, update the entity
                    crmService.Update(crmEntity);
                }//End Each Item

                //Return nothing for an operation
                return;
            }
            finally
            {
                crmService = null;
            }
        }
        #endregion

        #region --- Add attributes to an entity retrieved from ItemReference XML value(s)
        /// <summary>
        /// Create a CRM entity and add attributes. Returns a data table back with a column of entity ids corresponding to when a entity was created on each server retrieved from a value of an item reference XML, define the entity using the supplied ItemReference parameter.
        /// </summary>
        /// <param name="serviceInstance">The service instance object.</param>
        /// <param name="serviceObject">The service object containing the service properties.</param>
        /// <returns>A table of created entity ids.</returns>
        internal DataTable ExecuteAddCRMAttributeItemReferences(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            // Each item creates one record of entityName in its own server and organisation, using
            // the same attributes.
            string itemReferenceXML = serviceObject.Properties["ItemReference"].Value.ToString();
            string attributesXML = serviceObject.Properties["AttributesXml"].Value.ToString();
            IOrganizationService crmService = null;

            try
            {
                //Create XML document object
                XmlDocument referenceXML = new XmlDocument();
                //load XML to document object
                referenceXML.LoadXml(itemReferenceXML);

                XmlNodeList nodelstItems = referenceXML.SelectNodes("items/item");

                //Return results
                DataTable resultsTable = new DataTable("resultTable");
                // This column is never filled; created ids go in the EntityId column added below.
                resultsTable.Columns.Add("AttributeValue", typeof(string));
                resultsTable.AcceptChanges();

                //For each item, retrieve it's metadata
                foreach (XmlNode item in nodelstItems)
                {
                    //CRM values
                    string crmServerURL = item.SelectSingleNode("webServiceUrl").InnerText;
                    string organizationName = item.SelectSingleNode("organizationName").InnerText;
                    string entityName = item.SelectSingleNode("entityName").InnerText;

                    //User values
                    string principal = null;
                    string username = null;
                    string password = null;

                    //Check which authentication method to use
                    Utils.GetUser(serviceInstance, ref principal, ref username, ref password);

                    //Obtain Guid for impersonation
                    string impersonategGUID = null;
                    if (principal != null && username != null && password == null)
                    {
                        impersonategGUID = Utils.GetImpersonateGuid(crmServerURL, organizationName, principal, username);

                        principal = null;
                        username = null;
                    }

                    //Get CRM org service
                    crmService = Utils.GetCrmService(crmServerURL, organizationName, impersonategGUID, principal, username, password);

                    //Create CRM entity
                    Entity crmEntity = new Entity(entityName);

                    //Get attributes from property xml
                    XDocument propertiesXML = XDocument.Parse(attributesXML);
                    // Type handling matches the update path except that SCNULL is not special here
                    // and is stored as text.
                    foreach (XElement element in propertiesXML.Root.Elements())
                    {
                        //Type based on what has been selected in property schema even though the underlying schema type will be string
                        switch (element.Attribute("Type").Value)
                        {
                            case "DateTime":
                                crmEntity[(string)element.Element("Name").Value] = TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse((string)element.Element("Value").Value), TimeZoneInfo.Local); //UTC//
                                break;
                            case "Customer":
                            case "Lookup":
                                crmEntity[(string)element.Element("Name").Value] = Utils.GetLookupReference(crmService, entityName, (string)element.Element("Name").Value, (string)element.Element("Value").Value);
                                break;
                            case "Boolean":
                                crmEntity[(string)element.Element("Name").Value] = Boolean.Parse((string)element.Element("Value").Value);
                                break;
                            case "Money":
                                crmEntity[(string)element.Element("Name").Value] = new Money(decimal.Parse((string)element.Element("Value").Value));
                                break;
                            case "Picklist":
                            case "State":
                            case "Status":
                                crmEntity[(string)element.Element("Name").Value] = new OptionSetValue(int.Parse((string)element.Element("Value").Value));
                                break;
                            case "Integer":
                                crmEntity[(string)element.Element("Name").Value] = int.Parse((string)element.Element("Value").Value);
                                break;
                            case "Float":
                            case "Double":
                                crmEntity[(string)element.Element("Name").Value] = double.Parse((string)element.Element("Value").Value);
                                break;
                            case "Decimal":
                                crmEntity[(string)element.Element("Name").Value] = decimal.Parse((string)element.Element("Value").Value);
                                break;
                            case "Uniqueidentifier":
                            case "PrimaryKey":
                                crmEntity[(string)element.Element("Name").Value] = new Guid((string)element.Element("Value").Value);
                                break;
                            case "Memo":
                            case "Text":
                            case "String":
                                crmEntity[(string)element.Element("Name").Value] = (string)element.Element("Value").Value;
                                break;
                            default:
                                crmEntity[(string)element.Element("Name").Value] = (string)element.Element("Value").Value;
                                break;
                        }
                    }

                    //Create our entity
                    Guid entityId = crmService.Create(crmEntity);
                    // EntityId is only added once a record has been created, so an empty items
                    // list returns a table without it.
                    if (!resultsTable.Columns.Contains("EntityId"))
                    {
                        resultsTable.Columns.Add("EntityId");
                    }
                    resultsTable.AcceptChanges();

                    System.Data.DataRow resultsRow = resultsTable.NewRow();
                    // The "B" format wraps the Guid in braces, e.g.
                    // {00000000-0000-0000-0000-000000000000}.
                    resultsRow["EntityId"] = entityId.ToString("B");

                    resultsTable.Rows.Add(resultsRow);
                    resultsTable.AcceptChanges();
                }//End Each Item

                return resultsTable;
            }
            finally
            {
                crmService = null;
            }
        }
        #endregion

        #region --- Delete entities retrieved from ItemReference XML value(s)
        /// <summary>
        /// Deletes row(s) that were requested to be deleted by id, define the CRM using the supplied ItemReference parameter.
        /// </summary>
        /// <param name="serviceInstance">The service instance object.</param>
        /// <param name="serviceObject">The service object containing the service properties.</param>
        internal void ExecuteDeleteCRMEntityMethodItemReferences(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            // Each item needs webServiceUrl, organizationName, entityName and entityId;
            // entityField is not read here.
            string itemReferenceXML = serviceObject.Properties["ItemReference"].Value.ToString();

            try
            {
                //Create XML document object
                XmlDocument referenceXML = new XmlDocument();

                //load XML to document object
                referenceXML.LoadXml(itemReferenceXML);

                XmlNodeList nodelstItems = referenceXML.SelectNodes("items/item");

                foreach (XmlNode item in nodelstItems)
                {
                    //CRM values
                    string crmServerURL = item.SelectSingleNode("webServiceUrl").InnerText;
                    string organizationName = item.SelectSingleNode("organizationName").InnerText;
                    string entityName = item.SelectSingleNode("entityName").InnerText;
                    Guid entityId = new Guid(item.SelectSingleNode("entityId").InnerText);

                    //User values
                    string principal = null;
                    string username = null;
                    string password = null;

                    //Check which authentication method to use
                    Utils.GetUser(serviceInstance, ref principal, ref username, ref password);

                    //Obtain Guid for impersonation
                    string impersonategGUID = null;
                    if (principal != null && username != null && password == null)
                    {
                        impersonategGUID = Utils.GetImpersonateGuid(crmServerURL, organizationName, principal, username);

                        principal = null;
                        username = null;
                    }

                    IOrganizationService crmService = Utils.GetCrmService(crmServerURL, organizationName, impersonategGUID, principal, username, password);
                    // Deletes run in item order; a failure stops the loop and earlier deletions
                    // remain.
                    crmService.Delete(entityName, entityId);
                }
            }
            finally
            {

            }
        }
        #endregion

    }
}
