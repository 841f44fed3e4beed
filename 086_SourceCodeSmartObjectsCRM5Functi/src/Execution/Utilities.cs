/*
 * Wraps a set of CRM operations that a service object can invoke: listing creatable entity types,
 * starting an on-demand workflow, listing on-demand workflows, creating a record from an
 * attributes XML document, and deleting a record. Every method follows the same path. It reads the
 * server URL and organization name from the service object's properties, asks Utils.GetUser for
 * credentials, swaps a principal/username pair for an impersonation GUID when no password is
 * present, and obtains an IOrganizationService from Utils.GetCrmService. It then issues one
 * request and shapes the response into a DataTable, or returns nothing for the create-less
 * operations. No state is shared between calls.
 */
namespace SourceCode.SmartObjects.CRM5Functions.Execution
{
    using Microsoft.Crm.Sdk.Messages;
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Messages;
    using Microsoft.Xrm.Sdk.Query;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using System;
    using System.Data;
    using System.Xml.Linq;

    class Utilities
    {
        #region --- Fields ---
        Configuration _config;
        #endregion

        #region --- Construction ---
        internal Utilities(Configuration config)
        {
            _config = config;
        }
        #endregion

        #region --- Retrieve all expected entities ---

        /// <summary>
        /// Returns one row per entity type that passes the filters below, with its metadata id and
        /// display label, sorted by label. When nothing qualifies, it returns a single placeholder
        /// row.
        /// </summary>
        internal DataTable ExecuteGetAllEntities(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            // Properties are read before the try block, so a missing or null property value throws
            // from ToString before any CRM connection is made.
            string crmServerURL = serviceObject.Properties["CRMServerURL"].Value.ToString();
            string organizationName = serviceObject.Properties["OrganizationName"].Value.ToString();

            try
            {
                //User values
                string principal = null;
                string username = null;
                string password = null;

                //Check which authentication method to use
                Utils.GetUser(serviceInstance, ref principal, ref username, ref password);

                //Obtain Guid for impersonation
                string impersonategGUID = null;
                // A principal and username without a password means impersonation. The GUID is
                // resolved first, then principal and username are cleared, so GetCrmService
                // receives only the GUID and a null password rather than a full credential set.
                if (principal != null && username != null && password == null)
                {
                    impersonategGUID = Utils.GetImpersonateGuid(crmServerURL, organizationName, principal, username);

                    principal = null;
                    username = null;
                }

                //Get CRM service 
                IOrganizationService crmService = Utils.GetCrmService(crmServerURL, organizationName, impersonategGUID, principal, username, password);

                RetrieveAllEntitiesRequest request = new Microsoft.Xrm.Sdk.Messages.RetrieveAllEntitiesRequest();
                // False asks for the published metadata definitions rather than unpublished
                // customizations.
                request.RetrieveAsIfPublished = false;
                // Entity-level metadata only: attribute and relationship details are not
                // requested, because only labels, ids and flags are read below.
                request.EntityFilters = Microsoft.Xrm.Sdk.Metadata.EntityFilters.Entity;
                Microsoft.Xrm.Sdk.Messages.RetrieveAllEntitiesResponse response = (Microsoft.Xrm.Sdk.Messages.RetrieveAllEntitiesResponse)crmService.Execute(request);

                DataTable resultsTable = new DataTable("resultTable");
                // The rows below write "MetadataId", and DataTable column lookup falls back to a
                // case-insensitive match, so those writes land in this "MetadataID" column.
                resultsTable.Columns.Add("MetadataID", typeof(System.Guid));
                resultsTable.Columns.Add("DisplayName", typeof(string));
                resultsTable.AcceptChanges();

                int entityResultCount = 0;
                foreach (Microsoft.Xrm.Sdk.Metadata.EntityMetadata entity in response.EntityMetadata)
                {
                    // Becomes true only when an entity has a user-localized label, is not a child
                    // entity, is customizable or one of the listed system types, and is not one of
                    // the two excluded names.
                    bool then = false;
                    // Entities with no label in the user's language are left out entirely, so
                    // every included row carries a readable name.
                    if (entity.DisplayName.UserLocalizedLabel != null)
                    {
                        if (entity.IsChildEntity.Value == false)
                        {
                            //Filter on entities that we may create
                            if (entity.IsCustomizable.Value || entity.LogicalName == "contracttemplate"
                                || entity.LogicalName == "pricelevel" || entity.LogicalName == "subject"
                                || entity.LogicalName == "businessunit" || entity.LogicalName == "contracttemplate"
                                || entity.LogicalName == "pricelevel" || entity.LogicalName == "subject")
                            {
                                // Compared in lower case, so these two custom entity names are
                                // excluded regardless of their casing in metadata.
                                if (entity.LogicalName.ToLower() != "new_k2associations" && entity.LogicalName.ToLower() != "new_k2settings")
                                {
                                    then = true;
                                }
                            }
                        }
                    }

                    // Only entities that passed every filter produce a row, and only those rows
                    // are counted.
                    if (then)
                    {
                        System.Data.DataRow resultsRow = resultsTable.NewRow();

                        resultsRow["MetadataId"] = entity.MetadataId;
                        // Prefers the user-localized label and falls back to the logical name when
                        // a label is absent.
                        string displayName = entity.DisplayName != null ? (entity.DisplayName.UserLocalizedLabel != null ? entity.DisplayName.UserLocalizedLabel.Label : entity.LogicalName) : entity.LogicalName;
                        resultsRow["DisplayName"] = displayName;

                        resultsTable.Rows.Add(resultsRow);
                        entityResultCount += 1;
                    }
                }
                //If no entities are found, return a null row.
                if (entityResultCount == 0)
                {
                    // The placeholder row lets callers always receive at least one row, with both
                    // columns empty, instead of an empty table.
                    System.Data.DataRow resultsRow = resultsTable.NewRow();
                    resultsRow["MetadataId"] = null;
                    resultsRow["DisplayName"] = null;
                    resultsTable.Rows.Add(resultsRow);
                }

                //Sort results by display name
                DataView dView = resultsTable.DefaultView;
                // The sort happens on the view, and ToTable copies the rows in sorted order into a
                // new table, which replaces the unsorted one.
                dView.Sort = "[DisplayName] ASC";
                resultsTable = dView.ToTable();

                return resultsTable;
            }
            finally
            {
            }
        }
        #endregion

        #region --- Start an on demand workflow ---
        /// <summary>
        /// Starts an on demand workflow, the id the job to complete the request is returned. 
        /// </summary>
        /// <param name="serviceInstance">The service instance object.</param>
        /// <param name="serviceObject">The service object containing the service properties.</param>
        /// <returns>Returns a DataTable with a single column containing the job id of the required workflow.</returns>
        internal DataTable ExecuteStartCRMWorkflow(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            // Both ids are parsed from text before the try block, so a malformed GUID throws
            // FormatException before any credentials are looked up or requests sent.
            string crmServerURL = serviceObject.Properties["CRMServerURL"].Value.ToString();
            string organizationName = serviceObject.Properties["OrganizationName"].Value.ToString();
            Guid entityId = new Guid(serviceObject.Properties["EntityId"].Value.ToString());
            Guid workflowId = new Guid(serviceObject.Properties["WorkflowId"].Value.ToString());
            DataTable resultsTable = null;

            try
            {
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

                //Get CRM service 
                IOrganizationService crmService = Utils.GetCrmService(crmServerURL, organizationName, impersonategGUID, principal, username, password);

                // request a CRM execute CRM workflow and retrieve the CRM job id for results
                Microsoft.Crm.Sdk.Messages.ExecuteWorkflowRequest request = new Microsoft.Crm.Sdk.Messages.ExecuteWorkflowRequest();
                // The workflow definition to run and the single record it runs against; the
                // workflow must be runnable on demand for that record's entity type.
                request.WorkflowId = workflowId;
                request.EntityId = entityId;
                Microsoft.Crm.Sdk.Messages.ExecuteWorkflowResponse response = new Microsoft.Crm.Sdk.Messages.ExecuteWorkflowResponse();
                response = (Microsoft.Crm.Sdk.Messages.ExecuteWorkflowResponse)crmService.Execute(request);
                // The response carries the id of the asynchronous job created to run the workflow,
                // not a result of the workflow itself.
                Guid jobId = response.Id;

                // add the CRM job id to the results table for return
                resultsTable = new DataTable("resultTable");
                resultsTable.Columns.Add("JobId", typeof(System.Guid));
                resultsTable.AcceptChanges();

                DataRow resultsRow = resultsTable.NewRow();
                // The "B" format writes the braced, hyphenated form of the GUID.
                resultsRow["JobId"] = jobId.ToString("B");
                resultsTable.Rows.Add(resultsRow);
                resultsTable.AcceptChanges();
            }
            finally
            {
            }

            // Exceptions propagate out of the try, so this line is reached only after the table
            // has been built with its single job row.
            return resultsTable;
        }
        #endregion

        #region --- Get CRM Workflows ---
        /// <summary>
        /// Retrieves a list of on demand process workflows from CRM.
        /// </summary>
        /// <param name="serviceInstance">The service instance object.</param>
        /// <param name="serviceObject">The service object containing the service properties.</param>
        /// <returns>Returns a DataTable containing a list of on demand process workflows.</returns>
        internal DataTable ExecuteGetCRMWorkflows(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            string crmServerURL = serviceObject.Properties["CRMServerURL"].Value.ToString();
            string organizationName = serviceObject.Properties["OrganizationName"].Value.ToString();
            DataTable resultsTable = null;
            IOrganizationService crmService = null;

            try
            {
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

                //Get CRM service 
                crmService = Utils.GetCrmService(crmServerURL, organizationName, impersonategGUID, principal, username, password);

                // retrieve a list of all CRM workflows that are processes and on demand
                resultsTable = new DataTable("resultTable");
                resultsTable.Columns.Add("WorkflowId", typeof(System.Guid));
                resultsTable.Columns.Add("WorkflowName", typeof(string));
                resultsTable.AcceptChanges();

                // All columns are requested although only the record id and "name" are read below.
                QueryExpression workflowQuery = new QueryExpression
                {
                    EntityName = "workflow",
                    ColumnSet = new ColumnSet(true),
                    Criteria = new FilterExpression(),
                };
                workflowQuery.Criteria.AddCondition("type", ConditionOperator.Equal, 1); // processes only
                workflowQuery.Criteria.AddCondition("ondemand", ConditionOperator.Equal, true); // on demand only
                EntityCollection workflows = crmService.RetrieveMultiple(workflowQuery);

                // When no workflow matches, the table keeps its two columns but has no rows,
                // unlike ExecuteGetAllEntities, which adds a placeholder row.
                foreach (Entity workflow in workflows.Entities)
                {
                    DataRow resultsRow = resultsTable.NewRow();

                    resultsRow["WorkflowId"] = workflow.Id;

                    // Reads the name through the attribute indexer, so each returned workflow is
                    // expected to carry a "name" value.
                    var workflowName = workflow.Attributes["name"].ToString();
                    resultsRow["WorkflowName"] = workflowName;

                    resultsTable.Rows.Add(resultsRow);
                }
            }
            finally
            {
                // Clearing the local reference does not close anything; it only drops the method's
                // hold on the service object.
                crmService = null;
            }

            return resultsTable;
        }
        #endregion

        #region --- Add attributes and values to an entity ---
        /// <summary>
        /// Create a CRM entity and add attributes. Returns a data table back with a column containing the id of the created entity.
        /// </summary>
        /// <param name="serviceInstance">The service instance object.</param>
        /// <param name="serviceObject">The service object containing the service properties.</param>
        /// <returns>A table of created entity ids.</returns>
        internal DataTable ExecuteAddCRMAttribute(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            // EntityType is the logical name of the record to create. AttributesXml holds the
            // field values to set on it.
            string crmServerURL = serviceObject.Properties["CRMServerURL"].Value.ToString();
            string organizationName = serviceObject.Properties["OrganizationName"].Value.ToString();
            string entityType = serviceObject.Properties["EntityType"].Value.ToString();
            string attributesXML = serviceObject.Properties["AttributesXml"].Value.ToString();
            IOrganizationService crmService = null;
            DataTable resultsTable = null;
            Entity crmEntity = null;

            try
            {
                //Get CRM user and Guid for impersonation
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
                resultsTable = new DataTable("resultTable");
                resultsTable.Columns.Add("EntityId", typeof(string));
                resultsTable.AcceptChanges();

                // No id is assigned, so the server generates one on Create.
                crmEntity = new Entity(entityType);

                //Get attributes from property xml
                XDocument propertiesXML = XDocument.Parse(attributesXML);
                foreach (XElement element in propertiesXML.Root.Elements())
                {
                    //Type based on what has been selected in property schema even though the underlying schema type will be string
                    switch (element.Attribute("Type").Value)
                    {
                        case "DateTime":
                            // Parsed with the current culture and passed on as parsed, with no
                            // conversion between local time and UTC.
                            crmEntity[(string)element.Element("Name").Value] = DateTime.Parse((string)element.Element("Value").Value);
                            break;
                        case "Lookup":
                            // The value text and attribute name go to Utils.GetLookupReference
                            // together with the entity type, which builds the reference value
                            // stored on the field. "Customer" has no case here and falls through
                            // to the default string branch.
                            crmEntity[(string)element.Element("Name").Value] = Utils.GetLookupReference(crmService, entityType, (string)element.Element("Name").Value, (string)element.Element("Value").Value);
                            break;
                        case "Boolean":
                            crmEntity[(string)element.Element("Name").Value] = Boolean.Parse((string)element.Element("Value").Value);
                            break;
                        case "Money":
                            // A decimal wrapped in Money; for example "12.50" becomes Money with
                            // Value 12.50.
                            crmEntity[(string)element.Element("Name").Value] = new Money(decimal.Parse((string)element.Element("Value").Value));
                            break;
                        case "Status":
                            // The integer option value is wrapped in OptionSetValue; for example
                            // "3" becomes OptionSetValue(3). "State" has no case here and is
                            // stored as plain text by the default branch.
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
                        case "PrimaryKey":
                            // Primary key text must be a valid GUID, otherwise FormatException is
                            // thrown.
                            crmEntity[(string)element.Element("Name").Value] = new Guid((string)element.Element("Value").Value);
                            break;
                        case "Picklist":
                            // Handled identically to Status: the integer option value is wrapped
                            // in OptionSetValue.
                            crmEntity[(string)element.Element("Name").Value] = new OptionSetValue(int.Parse((string)element.Element("Value").Value));
                            break;
                        case "Memo":
                        case "Text":
                        case "String":
                            crmEntity[(string)element.Element("Name").Value] = (string)element.Element("Value").Value;
                            break;
                        default:
                            // Unrecognized types keep the raw Value text, so the server decides
                            // whether a string is acceptable for that field.
                            crmEntity[(string)element.Element("Name").Value] = (string)element.Element("Value").Value;
                            break;
                    }
                }

                //Create our entity
                Guid entityId = crmService.Create(crmEntity);

                System.Data.DataRow resultsRow = resultsTable.NewRow();
                resultsRow["EntityId"] = entityId.ToString("B");

                resultsTable.Rows.Add(resultsRow);
                resultsTable.AcceptChanges();

                return resultsTable;
            }
            finally
            {
                // Only local references are cleared; any exception from parsing or Create still
                // propagates to the caller.
                crmEntity = null;
                crmService = null;
            }
        }
        #endregion

        #region --- Delete existing entity ---
        /// <summary>
        /// Deletes the requested entity, based on the entity's Guid.
        /// </summary>
        /// <param name="serviceInstance">The service instance object.</param>
        /// <param name="serviceObject">The service object containing the service properties.</param>
        internal void ExecuteDeleteCRMEntityMethod(ServiceInstance serviceInstance, ServiceObject serviceObject)
        {
            string crmServerURL = serviceObject.Properties["CRMServerURL"].Value.ToString();
            string organizationName = serviceObject.Properties["OrganizationName"].Value.ToString();
            string entityType = serviceObject.Properties["EntityType"].Value.ToString();
            // Parsed before the try, so an invalid id fails with FormatException before any
            // connection is made.
            Guid entityId = new Guid(serviceObject.Properties["EntityId"].Value.ToString());

            try
            {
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
                // Deletes the single record identified by entity logical name and id. Nothing is
                // returned, and any service failure propagates to the caller.
                crmService.Delete(entityType, entityId);
            }
            finally
            {

            }
        }
        #endregion
    }
}
