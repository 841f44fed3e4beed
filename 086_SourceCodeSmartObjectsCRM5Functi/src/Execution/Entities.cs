/*
 * Exposes the CRM entity operations of this service as four execution methods: list all entity
 * definitions, update a record, create a record and delete a record. Each method reads its inputs
 * from the properties of the service object, resolves credentials through Utils, connects with
 * Utils.GetCrmService and then makes one main organization service call. The update and create
 * methods share one conversion: an XML list of typed name/value entries becomes attributes on an
 * Entity. The list and create methods return their results as a DataTable, while update and delete
 * return nothing and signal failure only by letting exceptions propagate.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace SourceCode.SmartObjects.CRM5Functions.Execution
{
    /// <summary>
    /// Holds no per-call state besides the configuration. Every method authenticates again and
    /// opens its own organization service, so calls do not depend on each other or on call order.
    /// </summary>
    internal class Entities
    {
        /// <summary>
        /// Assigned once by the constructor and kept for the lifetime of the instance.
        /// </summary>
        private Configuration _config;
        internal Entities(Configuration config)
        {
            _config = config;
        }

        #region Methods

        /// <summary>
        /// Entities.GetAllEntities service method execution method.
        /// </summary>
        /// <param name="serviceInstance">Service Instance</param>
        /// <param name="serviceObject">Service object containing method to execute.</param>
        /// <returns>Output Parameters Service Object</returns>
        internal DataTable ExecuteGetAllEntities(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            //Parameter Retrieval
            string _CrmServerURL = (serviceObject.Properties["CRMServerURL"].Value).ToString();
            // Each input is read by calling ToString on the property value. A property with no
            // value therefore raises a NullReferenceException before any connection to CRM is
            // attempted.
            string _OrganizationName = (serviceObject.Properties["OrganizationName"].Value).ToString();
		
            DataTable resultTable = null;
			
            // There is no catch block, so a failure in authentication, in the metadata request or
            // in building the table reaches the caller unchanged.
            try
            {
				#region Authentication

				string UserName = null, Password = null, Domain = null;
				// Utils.GetUser fills the three credential variables through ref parameters. Any
				// of them can stay null, and the branch below depends on which ones are set.
				Utils.GetUser(serviceInstance, ref UserName, ref Password, ref Domain);

				string passport = null;
				// A user name and password with no domain are exchanged for a passport string, and
				// then both are cleared so that only the passport reaches GetCrmService. For
				// example, user "a" with password "p" and no domain takes this path. The same user
				// with domain "D" skips it and passes all three values on directly.
				if (UserName != null && Password != null && Domain == null)
				{
					passport = Utils.GetImpersonateGuid(_CrmServerURL,
						_OrganizationName, UserName, Password);
					UserName = null;
					Password = null;
				}

				// Receives either the passport or the raw credentials, never both, because the
				// branch above nulls the user name and password whenever it produces a passport.
				IOrganizationService _service = Utils.GetCrmService(_CrmServerURL,
					_OrganizationName, passport, UserName, Password, Domain);

				#endregion
                RetrieveAllEntitiesRequest metaDataRequest = new RetrieveAllEntitiesRequest();

                // Asks only for published metadata, and EntityFilters.Entity limits the response
                // to entity-level definitions without attribute or relationship details, which
                // keeps the response small.
                metaDataRequest.RetrieveAsIfPublished = false;

                //Load only the entities
                metaDataRequest.EntityFilters = EntityFilters.Entity;

                //Execute the request.
                RetrieveAllEntitiesResponse metaDataResponse = (RetrieveAllEntitiesResponse)_service.Execute(metaDataRequest);

                resultTable = new DataTable("resultTable");

                // Column types fix what the DataTable will accept: MetadataID must hold a Guid,
                // and both names are strings.
                resultTable.Columns.Add("MetadataID", typeof(Guid));
                resultTable.Columns.Add("DisplayName", typeof(string));
                resultTable.Columns.Add("SystemName", typeof(string));

                // Commits the schema-only table so that rows added later are the only pending
                // changes.
                resultTable.AcceptChanges();

                int resultTableRowAddIndex = 0;

                foreach (EntityMetadata entity in metaDataResponse.EntityMetadata)
                {
                    bool validEntity = false;
                    // Keeps an entity only if it has a user-localized display label and its
                    // lower-cased logical name is neither of the two excluded names. For example,
                    // "New_K2Settings" lower-cases to an excluded name and is dropped, while
                    // "account" with the label "Account" is kept.
                    if (entity.DisplayName.UserLocalizedLabel != null && entity.LogicalName.ToLower() != "new_k2associations" && entity.LogicalName.ToLower() != "new_k2settings")
                    {
                        validEntity = true;
                    }

                    if (validEntity)
                    {
                        DataRow resultRow = resultTable.NewRow();

                        resultRow["MetadataId"] = entity.MetadataId;
                        // Uses the localized label when one is present and otherwise falls back to
                        // the logical name. Given the filter above, entities that reach this line
                        // already have a label.
                        string displayName = (entity.DisplayName != null) ? ((entity.DisplayName.UserLocalizedLabel != null) ? entity.DisplayName.UserLocalizedLabel.Label : entity.LogicalName) : entity.LogicalName;
                        resultRow["DisplayName"] = displayName;
                        resultRow["SystemName"] = entity.LogicalName;

                        resultTable.Rows.Add(resultRow);

                        // Counts the rows actually added, so that the method can tell when the
                        // filter kept nothing.
                        resultTableRowAddIndex += 1;
                    }
                }
                // When no entity passes the filter, the method adds one row with all fields null.
                // Callers then receive a single empty row rather than a table with no rows.
                if (resultTableRowAddIndex == 0)
                {
                    DataRow resultRow = resultTable.NewRow();
                    resultRow["MetadataId"] = null;
                    resultRow["DisplayName"] = null;
                    resultRow["SystemName"] = null;

                    resultTable.Rows.Add(resultRow);

                }
                DataView dv = resultTable.DefaultView;
                // DataView.ToTable copies the rows in the view's sort order, so the returned table
                // is a new table ordered alphabetically by display name. For example, rows
                // labelled "Contact" and "Account" come back with "Account" first.
                dv.Sort = "[DisplayName] ASC";
                resultTable = dv.ToTable();
            }
            finally
            {
            }

            return resultTable;
        }

        /// <summary>
        /// Entities.UpdateCRMAttributeValue service method execution method.
        /// </summary>
        /// <param name="serviceInstance">Service Instance</param>
        /// <param name="serviceObject">Service object containing method to execute.</param>
        internal void ExecuteUpdateCRMAttributeValue(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            //Parameter Retrieval
            string _CrmServerURL = (serviceObject.Properties["CRMServerURL"].Value).ToString();
            string _OrganizationName = (serviceObject.Properties["OrganizationName"].Value).ToString();
            string _EntityType = (serviceObject.Properties["EntityType"].Value).ToString();
            // new Guid throws a FormatException if EntityId is not a valid GUID string, so a
            // malformed id stops the method before authentication starts.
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
                // Setting the id field to the parsed GUID tells Update which existing record to
                // change. EntityIdField must name that entity's primary key attribute.
                _CRMEntity[_EntityIdField] = _EntityId;
                // Every child of the root element is processed, whatever its name. Each child
                // needs a Type attribute and Name and Value child elements. For example, a child
                // with Type="Money", Name "revenue" and Value "12.5" becomes entity["revenue"] =
                // new Money(12.5m). If a later child repeats a Name, it replaces the earlier
                // value.
                IEnumerable<XElement> AttributeList = XDocument.Parse(_AttributesXml).Root.Elements();

                foreach (XElement xRoutes in AttributeList)
                {
                    // A child without a Type attribute causes a NullReferenceException. Any Type
                    // not listed below falls through to the default case and is stored as plain
                    // text.
                    switch (xRoutes.Attribute("Type").Value)
                    {
                        case "DateTime":
                            // Parsed with the current culture and stored exactly as parsed, with
                            // no time zone conversion.
                            _CRMEntity[xRoutes.Element("Name").Value] = DateTime.Parse(xRoutes.Element("Value").Value);
                            break;
                        case "Lookup":
                            // Utils.GetLookupReference receives the service, the entity type, the
                            // attribute name and the raw text value, and its result is stored as
                            // the attribute.
                            _CRMEntity[xRoutes.Element("Name").Value] = Utils.GetLookupReference(_service, _EntityType, xRoutes.Element("Name").Value, xRoutes.Element("Value").Value);
                            break;
                        case "Boolean":
                            _CRMEntity[xRoutes.Element("Name").Value] = (bool)Boolean.Parse(xRoutes.Element("Value").Value);
                            break;
                        case "Money":
                            // The text is parsed as a decimal with the current culture and wrapped
                            // in Money. For example, "250" becomes Money with the value 250.
                            _CRMEntity[xRoutes.Element("Name").Value] = new Money(Decimal.Parse(xRoutes.Element("Value").Value));
                            break;
                        case "Status":
                            // Status values, like Picklist values below, must be integer option
                            // values. For example, "1" becomes OptionSetValue(1).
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
                        case "PrimaryKey":
                            _CRMEntity[xRoutes.Element("Name").Value] = new Guid(xRoutes.Element("Value").Value);
                            break;
                        case "Picklist":
                            _CRMEntity[xRoutes.Element("Name").Value] = new OptionSetValue(Int32.Parse(xRoutes.Element("Value").Value));
                            break;
                        case "Memo":
                        case "Text":
                        case "String":
                        default:
                            // Memo, Text, String and any unrecognised Type all store the raw
                            // element text unchanged.
                            _CRMEntity[xRoutes.Element("Name").Value] = xRoutes.Element("Value").Value;
                            break;
                    }
                }
                //Update in CRM
                _service.Update(_CRMEntity);
            }
            finally
            {
                _CRMEntity = null;
                _service = null;
            }
        }

        /// <summary>
        /// Entities.AddCRMAttribute service method execution method.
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
                // The table always has exactly one string column, which receives the id of the
                // created record.
                resultTable.Columns.Add("EntityId", typeof(string));
                resultTable.AcceptChanges();

                //Parse XML Attribute List
                _CRMEntity = new Entity(_EntityType);            
                IEnumerable<XElement> AttributeList = XDocument.Parse(_AttributesXml).Root.Elements();

                foreach (XElement xRoutes in AttributeList)
                {
                    switch (xRoutes.Attribute("Type").Value)
                    {
                        case "DateTime":
                            _CRMEntity[xRoutes.Element("Name").Value] = DateTime.Parse(xRoutes.Element("Value").Value);
                            break;
                        case "Lookup":
                            _CRMEntity[xRoutes.Element("Name").Value] = Utils.GetLookupReference(_service, _EntityType, xRoutes.Element("Name").Value, xRoutes.Element("Value").Value);
                            break;
                        case "Boolean":
                            _CRMEntity[xRoutes.Element("Name").Value] = (bool)Boolean.Parse(xRoutes.Element("Value").Value);
                            break;
                        case "Money":
                            _CRMEntity[xRoutes.Element("Name").Value] = new Money(Decimal.Parse(xRoutes.Element("Value").Value));
                            break;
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
                        case "PrimaryKey":
                            _CRMEntity[xRoutes.Element("Name").Value] = new Guid(xRoutes.Element("Value").Value);
                            break;
                        case "Picklist":
                            _CRMEntity[xRoutes.Element("Name").Value] = new OptionSetValue(Int32.Parse(xRoutes.Element("Value").Value));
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

                // Create returns the GUID that CRM assigns to the new record. No id attribute is
                // set beforehand, so CRM generates it.
                Guid _opp = _service.Create(_CRMEntity);

                //Adding item
                DataRow resultRow = resultTable.NewRow();
                // Format "B" writes the GUID with hyphens inside curly braces, which is 38
                // characters in total.
                resultRow["EntityId"] = _opp.ToString("B");
                resultTable.Rows.Add(resultRow);
                // Commits the single added row, so the table is returned with no pending changes.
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
        /// Entities.DeleteCRMEntityMethod service method execution method.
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
                    passport = Utils.GetImpersonateGuid(_CrmServerURL,
                        _OrganizationName, UserName, Password);
                    UserName = null;
                    Password = null;
                }

                IOrganizationService _service = Utils.GetCrmService(_CrmServerURL,
                    _OrganizationName, passport, UserName, Password, Domain);

                #endregion

                // Deletes the record identified by its logical entity name and GUID. No further
                // CRM call is made in this method.
                _service.Delete(_EntityType, _EntityId);
            }
            finally
            {
            }
        }
        #endregion

    }
}
