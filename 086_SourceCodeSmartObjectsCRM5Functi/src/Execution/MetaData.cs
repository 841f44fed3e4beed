/*
 * Reads, updates, creates and deletes CRM records at the level of individual attribute values,
 * using the same Utils-based authentication and service-object inputs in every method. A read
 * builds a FetchXML query for one attribute of one record and flattens the returned value to a
 * single string column, converting dates from UTC to the server's local time. Updates and creates
 * turn an XML list of typed name/value entries into Entity attributes, converting dates from
 * server-local time to UTC. An update entry whose value is the sentinel "SCNULL" clears that
 * attribute. Each method is independent: no state is carried between calls, and exceptions
 * propagate to the caller.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Security;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace SourceCode.SmartObjects.CRM5Functions.Execution
{
    /// <summary>
    /// Every method opens its own organization service from the service object's properties. The
    /// only state held by the instance is the configuration passed to the constructor.
    /// </summary>
    internal class MetaData
    {
        private Configuration _config;
        internal MetaData(Configuration config)
        {
            _config = config;
        }

        #region Methods

        /// <summary>
        /// MetaData.GetCRMAttributeValue service method execution method.
        /// </summary>
        /// <param name="serviceInstance">Service Instance</param>
        /// <param name="serviceObject">Service object containing method to execute.</param>
        /// <returns>Output Parameters Service Object</returns>
        internal DataTable ExecuteGetCRMAttributeValue(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            //Parameter Retrieval
            string _CrmServerURL = (serviceObject.Properties["CRMServerURL"].Value).ToString();
            string _OrganizationName = (serviceObject.Properties["OrganizationName"].Value).ToString();
            string _EntityType = (serviceObject.Properties["EntityType"].Value).ToString();
            // EntityId must be a valid GUID string, or new Guid throws a FormatException before
            // any connection is made.
            Guid _EntityId = new Guid((serviceObject.Properties["EntityId"].Value).ToString());
            string _EntityIdField = (serviceObject.Properties["EntityIdField"].Value).ToString();
            string _AttributeName = (serviceObject.Properties["AttributeName"].Value).ToString();

            IOrganizationService _service = null;
            DataTable resultTable = null;

            try
            {
                #region Authentication

                string UserName = null, Password = null, Domain = null;
                Utils.GetUser(serviceInstance, ref UserName, ref Password, ref Domain);

                string passport = null;
                if (UserName != null && Password != null && Domain == null)
                {
                    passport = Utils.GetImpersonateGuid(_CrmServerURL,
                        _OrganizationName, UserName, Password);
                    UserName = null;
                    Password = null;
                }

                _service = Utils.GetCrmService(_CrmServerURL,
                    _OrganizationName, passport, UserName, Password, Domain);

                #endregion
                // The entity name, attribute name and id field are XML-escaped before being placed
                // in the query. The GUID is inserted in its default hyphenated form. For example,
                // entity "account", attribute "name" and id field "accountid" produce a query for
                // the name of the account whose accountid equals the given GUID.
                string _fetchXML = "<fetch mapping='logical'>" +
        "<entity name='" + SecurityElement.Escape(_EntityType) + "'>" +
        "<attribute name='" + SecurityElement.Escape(_AttributeName) + "'/>" +
        "<filter>" +
            "<condition attribute = '" + SecurityElement.Escape(_EntityIdField) + "' operator='eq' value='" + _EntityId + "'/>" +
        "</filter>" +
        "</entity>" +
        "</fetch>";

                EntityCollection _resultSet = null;
                {
                    // RetrieveMultiple runs the FetchXML and returns the matching records, each
                    // carrying only the requested attribute.
                    _resultSet = _service.RetrieveMultiple(new FetchExpression(_fetchXML));
                }

                resultTable = new DataTable("resultTable");
                resultTable.Columns.Add("AttributeValue", typeof(string));
                resultTable.AcceptChanges();

                // A single row object is created before the loop and filled in by whichever branch
                // below runs.
                DataRow resultRow = resultTable.NewRow();

                if (_resultSet != null)
                {
                    foreach (Entity _CRMItem in _resultSet.Entities)
                    {
                        //Adding item
                        if (_CRMItem.Attributes.Contains(_AttributeName))
                        {
                            // Treats the stored DateTime as UTC and converts it to the server's
                            // local zone. It first round-trips the value through its string form
                            // with the current culture. For example, 12:00 UTC on a server at
                            // UTC+2 is returned as 14:00.
                            if (_CRMItem.Attributes[_AttributeName].GetType().Name == "DateTime")
                            {
                                string newDt = _CRMItem.Attributes[_AttributeName].ToString();
                                DateTime tgtDt = DateTime.Parse(newDt);
                                DateTime locDt = TimeZoneInfo.ConvertTimeFromUtc(tgtDt, TimeZoneInfo.Local);
                                resultRow["AttributeValue"] = locDt;
                            }
                            else if (_CRMItem.Attributes[_AttributeName].GetType().GetProperty("Value") != null)
                            {
                                // Wrapper types that expose a Value property, such as Money and
                                // OptionSetValue, are unwrapped through reflection. For example,
                                // OptionSetValue(3) yields 3, and Money(9.5) yields 9.5.
                                resultRow["AttributeValue"] = _CRMItem.Attributes[_AttributeName].GetType().GetProperty("Value").GetValue(_CRMItem.Attributes[_AttributeName], null);
                            }
                            else if (_CRMItem.Attributes[_AttributeName].GetType().GetProperty("Id") != null)
                            {
                                // Types without a Value property but with an Id property, such as
                                // EntityReference, are reduced to their GUID, so a lookup returns
                                // the id of the referenced record and not its name.
                                resultRow["AttributeValue"] = _CRMItem.Attributes[_AttributeName].GetType().GetProperty("Id").GetValue(_CRMItem.Attributes[_AttributeName], null);
                            }
                            else
                            {
                                // Plain values such as strings, integers, booleans and GUIDs are
                                // stored directly. The string column converts them to text.
                                resultRow["AttributeValue"] = _CRMItem.Attributes[_AttributeName];
                            }
                            resultTable.Rows.Add(resultRow);
                        }
                    }
                }
                else
                {
                    // Only a null result set produces this single null row. An empty result set
                    // falls into the branch above and adds nothing.
                    resultRow["AttributeValue"] = null;
                    resultTable.Rows.Add(resultRow);
                }
            }
            finally
            {
                _service = null;
            }

            return resultTable;
        }

        /// <summary>
        /// MetaData.UpdateCRMAttributeValue service method execution method.
        /// </summary>
        /// <param name="serviceInstance">Service Instance</param>
        /// <param name="serviceObject">Service object containing method to execute.</param>
        internal void ExecuteUpdateCRMAttributeValue(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            //Parameter Retrieval
            string _CrmServerURL = (serviceObject.Properties["CRMServerURL"].Value).ToString();
            string _OrganizationName = (serviceObject.Properties["OrganizationName"].Value).ToString();
            string _EntityType = (serviceObject.Properties["EntityType"].Value).ToString();
            Guid _EntityId = new Guid((serviceObject.Properties["EntityId"].Value).ToString());
            string _EntityIdField = (serviceObject.Properties["EntityIdField"].Value).ToString();
            string _AttributesXml = (serviceObject.Properties["AttributesXml"].Value).ToString();

            IOrganizationService _service = null;
            Entity _CRMEntity = null;
            try
            {
                #region Authentication

                string UserName = null, Password = null, Domain = null;
                Utils.GetUser(serviceInstance, ref UserName, ref Password, ref Domain);

                string passport = null;
                if (UserName != null && Password != null && Domain == null)
                {
                    passport = Utils.GetImpersonateGuid(_CrmServerURL,
                        _OrganizationName, UserName, Password);
                    UserName = null;
                    Password = null;
                }

                _service = Utils.GetCrmService(_CrmServerURL,
                    _OrganizationName, passport, UserName, Password, Domain);

                #endregion
                //Parse XML Attribute List
                _CRMEntity = new Entity(_EntityType);
                // Setting the id field to the parsed GUID identifies which record Update changes.
                // EntityIdField must be that entity's primary key attribute.
                _CRMEntity[_EntityIdField] = _EntityId;
                // Each child of the root element needs a Type attribute and Name and Value child
                // elements. The Value element is read first in every loop pass, so a child without
                // Value fails even when the sentinel branch would apply.
                IEnumerable<XElement> AttributeList = XDocument.Parse(_AttributesXml).Root.Elements();

                foreach (XElement xRoutes in AttributeList)
                {
                    // The comparison is exact and case-sensitive. A Value of exactly "SCNULL" sets
                    // the attribute to null, which clears it in CRM whatever its Type, while
                    // "scnull" is treated as ordinary data.
                    if (String.Compare(xRoutes.Element("Value").Value, "SCNULL") == 0)
                    {
                        _CRMEntity[xRoutes.Element("Name").Value] = null;
                    }
                    else
                    {
                        switch (xRoutes.Attribute("Type").Value)
                        {
                            case "DateTime":
                                string newDt = xRoutes.Element("Value").Value;
                                DateTime locDt = DateTime.Parse(newDt);
                                // The text is parsed as server-local time and converted to UTC
                                // before sending. For example, 14:00 on a server at UTC+2 is
                                // stored as 12:00 UTC, which mirrors the conversion in the read
                                // method above.
                                DateTime tgtDt = TimeZoneInfo.ConvertTimeToUtc(locDt, TimeZoneInfo.Local);
                                _CRMEntity[xRoutes.Element("Name").Value] = tgtDt;
                                break;
                            // Customer and Lookup values are sent as an entity reference to the
                            // attribute's target entity.
                            case "Customer":
                            case "Lookup":
                                _CRMEntity[xRoutes.Element("Name").Value] = Utils.GetLookupReference(_service, _EntityType, xRoutes.Element("Name").Value, xRoutes.Element("Value").Value);
                                break;
                            case "Boolean":
                                _CRMEntity[xRoutes.Element("Name").Value] = (bool)Boolean.Parse(xRoutes.Element("Value").Value);
                                break;
                            case "Money":
                                _CRMEntity[xRoutes.Element("Name").Value] = new Money(Decimal.Parse(xRoutes.Element("Value").Value));
                                break;
                            case "Picklist":
                            case "State":
                            case "Status":
                                // Picklist, State and Status all become OptionSetValue, so the
                                // Value must be an integer option value. For example, "0" becomes
                                // OptionSetValue(0).
                                _CRMEntity[xRoutes.Element("Name").Value] = new OptionSetValue(Int32.Parse(xRoutes.Element("Value").Value));
                                break;
                            case "Integer":
                                _CRMEntity[xRoutes.Element("Name").Value] = Int32.Parse(xRoutes.Element("Value").Value);
                                break;
                            case "Float":
                            case "Double":
                                _CRMEntity[xRoutes.Element("Name").Value] = double.Parse(xRoutes.Element("Value").Value);
                                break;
                            case "Decimal":
                                _CRMEntity[xRoutes.Element("Name").Value] = decimal.Parse(xRoutes.Element("Value").Value);
                                break;
                            case "Uniqueidentifier":
                            case "PrimaryKey":
                                // Uniqueidentifier and PrimaryKey both need GUID text, and new
                                // Guid throws a FormatException for anything else.
                                _CRMEntity[xRoutes.Element("Name").Value] = new Guid(xRoutes.Element("Value").Value);
                                break;
                            case "Memo":
                            case "Text":
                            case "String":
                                _CRMEntity[xRoutes.Element("Name").Value] = xRoutes.Element("Value").Value;
                                break;
                            default:
                                // Memo, Text, String and any unlisted Type all store the raw
                                // element text unchanged.
                                _CRMEntity[xRoutes.Element("Name").Value] = xRoutes.Element("Value").Value;
                                break;
                        }
                    }
                }

                // Sends only the id and the listed attributes, so attributes absent from the XML
                // keep their current values in CRM.
                _service.Update(_CRMEntity);
            }
            finally
            {
                _CRMEntity = null;
                _service = null;
            }
        }

        /// <summary>
        /// MetaData.AddCRMAttribute service method execution method.
        /// </summary>
        /// <param name="serviceInstance">Service Instance</param>
        /// <param name="serviceObject">Service object containing method to execute.</param>
        /// <returns>Output Parameters Service Object</returns>
        internal DataTable ExecuteAddCRMAttribute(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            //Parameter Retrieval
            string _CrmServerURL = (serviceObject.Properties["CRMServerURL"].Value).ToString();
            string _OrganizationName = (serviceObject.Properties["OrganizationName"].Value).ToString();
            string _EntityType = (serviceObject.Properties["EntityType"].Value).ToString();
            string _AttributesXml = (serviceObject.Properties["AttributesXml"].Value).ToString();

            IOrganizationService _service = null;
            DataTable resultTable = null;
            Entity _CRMEntity = null;


            try
            {
                #region Authentication

                string UserName = null, Password = null, Domain = null;
                Utils.GetUser(serviceInstance, ref UserName, ref Password, ref Domain);

                string passport = null;
                if (UserName != null && Password != null && Domain == null)
                {
                    passport = Utils.GetImpersonateGuid(_CrmServerURL, _OrganizationName, UserName, Password);
                    UserName = null;
                    Password = null;
                }

                _service = Utils.GetCrmService(_CrmServerURL, _OrganizationName, passport, UserName, Password, Domain);

                #endregion

                //Setting Results
                resultTable = new DataTable("resultTable");
                resultTable.Columns.Add("EntityId", typeof(string));
                resultTable.AcceptChanges();

                //Parse XML Attribute List
                _CRMEntity = new Entity(_EntityType);
                // Uses the same entry shape as the update method, but there is no "SCNULL" check
                // here. That text would be parsed according to its Type like any other value.
                IEnumerable<XElement> AttributeList = XDocument.Parse(_AttributesXml).Root.Elements();

                foreach (XElement xRoutes in AttributeList)
                {
                    switch (xRoutes.Attribute("Type").Value)
                    {
                        case "DateTime":
                            string newDt = xRoutes.Element("Value").Value;
                            DateTime locDt = DateTime.Parse(newDt);
                            // Local-to-UTC conversion as in the update method, so a create and a
                            // later read return the same local time.
                            DateTime tgtDt = TimeZoneInfo.ConvertTimeToUtc(locDt, TimeZoneInfo.Local);
                            _CRMEntity[xRoutes.Element("Name").Value] = tgtDt;
                            break;
                        case "Customer":
                        case "Lookup":
                            _CRMEntity[xRoutes.Element("Name").Value] = Utils.GetLookupReference(_service, _EntityType, xRoutes.Element("Name").Value, xRoutes.Element("Value").Value);
                            break;
                        case "Boolean":
                            _CRMEntity[xRoutes.Element("Name").Value] = (bool)Boolean.Parse(xRoutes.Element("Value").Value);
                            break;
                        case "Money":
                            _CRMEntity[xRoutes.Element("Name").Value] = new Money(Decimal.Parse(xRoutes.Element("Value").Value));
                            break;
                        case "Picklist":
                        case "State":
                        case "Status":
                            _CRMEntity[xRoutes.Element("Name").Value] = new OptionSetValue(Int32.Parse(xRoutes.Element("Value").Value));
                            break;
                        case "Integer":
                            _CRMEntity[xRoutes.Element("Name").Value] = Int32.Parse(xRoutes.Element("Value").Value);
                            break;
                        case "Float":
                        case "Double":
                            _CRMEntity[xRoutes.Element("Name").Value] = double.Parse(xRoutes.Element("Value").Value);
                            break;
                        case "Decimal":
                            _CRMEntity[xRoutes.Element("Name").Value] = decimal.Parse(xRoutes.Element("Value").Value);
                            break;
                        case "Uniqueidentifier":
                        case "PrimaryKey":
                            _CRMEntity[xRoutes.Element("Name").Value] = new Guid(xRoutes.Element("Value").Value);
                            break;
                        case "Memo":
                        case "Text":
                        case "String":
                            _CRMEntity[xRoutes.Element("Name").Value] = xRoutes.Element("Value").Value;
                            break;
                        default:
                            _CRMEntity[xRoutes.Element("Name").Value] = xRoutes.Element("Value").Value;
                            break;
                    }
                }

                // CRM generates the new record's GUID because no id attribute is set on the
                // entity.
                Guid _opp = _service.Create(_CRMEntity);

                //Adding item
                DataRow resultRow = resultTable.NewRow();
                // Format "B" returns the new GUID hyphenated and wrapped in curly braces, 38
                // characters long.
                resultRow["EntityId"] = _opp.ToString("B");
                resultTable.Rows.Add(resultRow);
                resultTable.AcceptChanges();
            }
            finally
            {
                _CRMEntity = null;
                _service = null;
            }

            return resultTable;
        }
        
        /// <summary>
        /// MetaData.DeleteCRMEntityMethod service method execution method.
        /// </summary>
        /// <param name="serviceInstance">Service Instance</param>
        /// <param name="serviceObject">Service object containing method to execute.</param>
        internal void ExecuteDeleteCRMEntityMethod(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            //Parameter Retrieval
            string _CrmServerURL = (serviceObject.Properties["CRMServerURL"].Value).ToString();
            string _OrganizationName = (serviceObject.Properties["OrganizationName"].Value).ToString();
            string _EntityType = (serviceObject.Properties["EntityType"].Value).ToString();
            Guid _EntityId = new Guid((serviceObject.Properties["EntityId"].Value).ToString());

            try
            {
                #region Authentication

                string UserName = null, Password = null, Domain = null;
                Utils.GetUser(serviceInstance, ref UserName, ref Password, ref Domain);

                string passport = null;
                if (UserName != null && Password != null && Domain == null)
                {
                    passport = Utils.GetImpersonateGuid(_CrmServerURL, _OrganizationName, UserName, Password);
                    
                    UserName = null;
                    Password = null;
                }

                IOrganizationService _service = Utils.GetCrmService(_CrmServerURL,
                    _OrganizationName, passport, UserName, Password, Domain);

                #endregion

                // Deletes the record by its logical entity name and GUID. Any error from CRM
                // propagates, because the try block has no catch.
                _service.Delete(_EntityType, _EntityId);
            }
            finally
            {
            }
        }
        #endregion

    }
}
