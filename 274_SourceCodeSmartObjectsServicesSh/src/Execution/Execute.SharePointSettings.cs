/*
 * Reads, creates, updates and deletes SharePoint integration settings for a service call, taking
 * every input from the first service object's properties. Loading by id and creating each run a
 * stored procedure over a connection from GetOpenConnection and shape the reader output into a
 * one-row DataTable. Loading without an id and updating first turn the string inputs into nullable
 * values, then pass them on to GetSharePointIntegrationSettingWithoutId and
 * UpdateSharePointIntegrationSetting. Delete hands the id string to DeleteListSetting. Loading by
 * id also uses the shared host connection string and marshalling fields to check the caller's
 * category permission.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;
  using SourceCode.Categories.Client;
  using SourceCode.Data;
  using SourceCode.Hosting.Server.Interfaces;
  using SourceCode.SmartObjects.Management;
  using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

  public partial class Execute
  {
    /// <summary>
    /// To load SharePoint setting by id.
    /// </summary>
    /// <param name="Service">The service.</param>
    /// <returns>datatable of returnvalues</returns>
    internal DataTable ExecuteLoadWithId(ServiceInstance Service)
    {
      // Declared outside the try so the finally block can dispose it; it stays null if
      // GetOpenConnection throws, which is why the finally checks for null.
      SqlConnection connection = null;
      DataTable dtReturn;
      try
      {
        int newValue = 0;
        SqlCommand sqlCmd = null;
        SqlDataReader oReader = null;
        // No Open call follows before ExecuteReader, so the connection must come back from
        // GetOpenConnection already open.
        connection = GetOpenConnection();

        // The using block disposes the command only; the reader is not closed here and goes away
        // when the connection is disposed in the finally block.
        using (sqlCmd = new SqlCommand("[Integration].[ProcessListSharePointSetting]", connection))
        {
          sqlCmd.CommandType = CommandType.StoredProcedure;
          sqlCmd.Parameters.Clear();
          // The Id property value is sent as it is; if it is null, ADO.NET leaves the parameter
          // out and the procedure's own default (if any) applies.
          sqlCmd.Parameters.AddWithValue("@Id", Service.ServiceObjects[0].Properties["Id"].Value);
          oReader = sqlCmd.ExecuteReader();

          // The schema is built after the reader opens but before any row is read, so a query that
          // returns no rows still yields a table with all 24 columns and zero rows.
          dtReturn = new DataTable("resultTable");
          // Invariant culture keeps string comparisons and sorting in the table the same whatever
          // the server's regional settings.
          dtReturn.Locale = System.Globalization.CultureInfo.InvariantCulture;
          dtReturn.Columns.Add("Id", typeof(Guid));
          dtReturn.Columns.Add("SiteURL", typeof(string));
          dtReturn.Columns.Add("ListId", typeof(Guid));
          dtReturn.Columns.Add("ListDisplayName", typeof(string));
          dtReturn.Columns.Add("CreateStartForm", typeof(bool));
          dtReturn.Columns.Add("StartFormURL", typeof(string));
          dtReturn.Columns.Add("CreateEditForm", typeof(bool));
          dtReturn.Columns.Add("EditFormURL", typeof(string));
          dtReturn.Columns.Add("CreateDisplayForm", typeof(bool));
          dtReturn.Columns.Add("DisplayFormURL", typeof(string));
          dtReturn.Columns.Add("CreateSmartObjects", typeof(bool));
          dtReturn.Columns.Add("CreateForms", typeof(bool));
          dtReturn.Columns.Add("CreateWorkflows", typeof(bool));
          dtReturn.Columns.Add("FormSubmitted", typeof(bool));
          dtReturn.Columns.Add("FormForSubmit", typeof(Guid));
          dtReturn.Columns.Add("EventOccured", typeof(bool));
          dtReturn.Columns.Add("Manual", typeof(bool));
          dtReturn.Columns.Add("SmartObjectName", typeof(string));
          dtReturn.Columns.Add("CategoryId", typeof(int));
          dtReturn.Columns.Add("Office365", typeof(bool));
          dtReturn.Columns.Add("DocumentLibrary", typeof(bool));
          dtReturn.Columns.Add("FormResetVersion", typeof(int));
          dtReturn.Columns.Add("DefaultFormName", typeof(string));
          // Typed as string while the code below stores bool values in it, so the DataTable
          // converts them, e.g. true is stored as "True".
          dtReturn.Columns.Add("UserCanDeleteAll", typeof(string));

          // The table holds no rows at this point, so this only fixes the empty schema as the
          // baseline state.
          dtReturn.AcceptChanges();

          // Only the first result row is used; any further rows from the procedure are ignored.
          if (oReader.Read())
          {
            DataRow drOne = dtReturn.NewRow();
            // Id is parsed without a null check, so the procedure must return a non-null Id; a
            // database NULL turns into "" through ToString and new Guid("") throws
            // FormatException.
            drOne["Id"] = new Guid(oReader["Id"].ToString());
            drOne["SiteURL"] = oReader["SiteURL"].ToString();
            // A database NULL (DBNull) turns into an empty string through ToString, so each
            // guarded column is left as DBNull in the row when the source column is NULL.
            if (!string.IsNullOrEmpty(oReader["ListId"].ToString()))
            {
              drOne["ListId"] = new Guid(oReader["ListId"].ToString());
            }

            if (!string.IsNullOrEmpty(oReader["ListDisplayName"].ToString()))
            {
              drOne["ListDisplayName"] = oReader["ListDisplayName"].ToString();
            }

            if (!string.IsNullOrEmpty(oReader["CreateStartForm"].ToString()))
            {
              // A SQL bit column comes back as a bool whose ToString is "True" or "False", and
              // bool.Parse accepts both.
              drOne["CreateStartForm"] = bool.Parse(oReader["CreateStartForm"].ToString());
            }

            // Unlike the guarded columns, the URL columns are copied with no check, so a NULL URL
            // becomes an empty string rather than DBNull.
            drOne["StartFormURL"] = oReader["StartFormURL"].ToString();

            if (!string.IsNullOrEmpty(oReader["CreateEditForm"].ToString()))
            {
              drOne["CreateEditForm"] = bool.Parse(oReader["CreateEditForm"].ToString());
            }

            drOne["EditFormURL"] = oReader["EditFormURL"].ToString();

            if (!string.IsNullOrEmpty(oReader["CreateDisplayForm"].ToString()))
            {
              drOne["CreateDisplayForm"] = bool.Parse(oReader["CreateDisplayForm"].ToString());
            }

            drOne["DisplayFormURL"] = oReader["DisplayFormURL"].ToString();

            if (!string.IsNullOrEmpty(oReader["CreateSmartObjects"].ToString()))
            {
              drOne["CreateSmartObjects"] = bool.Parse(oReader["CreateSmartObjects"].ToString());
            }

            if (!string.IsNullOrEmpty(oReader["CreateForms"].ToString()))
            {
              drOne["CreateForms"] = bool.Parse(oReader["CreateForms"].ToString());
            }

            if (!string.IsNullOrEmpty(oReader["CreateWorkflows"].ToString()))
            {
              drOne["CreateWorkflows"] = bool.Parse(oReader["CreateWorkflows"].ToString());
            }

            if (!string.IsNullOrEmpty(oReader["FormSubmitted"].ToString()))
            {
              drOne["FormSubmitted"] = bool.Parse(oReader["FormSubmitted"].ToString());
            }

            if (!string.IsNullOrEmpty(oReader["FormForSubmit"].ToString()))
            {
              drOne["FormForSubmit"] = new Guid(oReader["FormForSubmit"].ToString());
            }

            if (!string.IsNullOrEmpty(oReader["EventOccured"].ToString()))
            {
              drOne["EventOccured"] = bool.Parse(oReader["EventOccured"].ToString());
            }

            if (!string.IsNullOrEmpty(oReader["Manual"].ToString()))
            {
              drOne["Manual"] = bool.Parse(oReader["Manual"].ToString());
            }

            if (!string.IsNullOrEmpty(oReader["SmartObjectName"].ToString()))
            {
              drOne["SmartObjectName"] = oReader["SmartObjectName"].ToString();
            }

            // Defaults to true and stays true when CategoryId is NULL or not an integer; only the
            // category check below can replace it.
            drOne["UserCanDeleteAll"] = true;

            if (!string.IsNullOrEmpty(oReader["CategoryId"].ToString()))
            {
              // The raw reader value is stored and converted to int by the column type; conversion
              // fails here if the stored value is not numeric.
              drOne["CategoryId"] = oReader["CategoryId"];
              // Reads the value back out of the row to get the category id into newValue for the
              // permission check; for example, a stored 12 gives newValue 12.
              if (int.TryParse(drOne["CategoryId"].ToString(), out newValue))
              {
                // A separate category-server connection is opened with the host server connection
                // string for this one permission check.
                var oCS = new CategoryServer();
                oCS.CreateConnection();
                oCS.Connection.Open(_hostServerConnectionString);

                // Wrapping the already-open connection in using makes sure it is disposed after
                // the check, even if the identity lookup or permission call throws.
                using (oCS.Connection)
                {
                  // The identity service is fetched from the hosting layer; the as-cast gives null
                  // if the hosted service is not an IIdentityService.
                  var idService = _serviceMarshalling.GetHostedService(typeof(IIdentityService)) as IIdentityService;
                  // The current session owner is looked up as a user identity to get the numeric
                  // id that the category permission check needs.
                  int identityId = idService.GetIdentityIdFromName(_serverMarshalling.GetSessionManagerContext().CurrentSessionOwner, IdentityType.User);
                  // The constants 1 and 33554432L are passed as they are; the result replaces the
                  // default true for UserCanDeleteAll.
                  var userActionPermission = oCS.CheckAuthorizedForCategoryData(identityId, 1, newValue, 33554432L, false);
                  drOne["UserCanDeleteAll"] = userActionPermission;
                }
              }
            }

            // Always false in the loaded row, whatever the stored setting holds, because no
            // Office365 column is read from the reader.
            drOne["Office365"] = false;

            if (!string.IsNullOrEmpty(oReader["DocumentLibrary"].ToString()))
            {
              drOne["DocumentLibrary"] = bool.Parse(oReader["DocumentLibrary"].ToString());
            }

            if (!string.IsNullOrEmpty(oReader["FormResetVersion"].ToString()))
            {
              // The column is already integer-typed, so this parse turns the reader value's text
              // back into an int, e.g. "3" becomes 3.
              drOne["FormResetVersion"] = int.Parse(oReader["FormResetVersion"].ToString());
            }

            if (!string.IsNullOrEmpty(oReader["DefaultFormName"].ToString()))
            {
              drOne["DefaultFormName"] = oReader["DefaultFormName"].ToString();
            }

            // The row is added only when the reader returned a row, so callers must handle an
            // empty result table.
            dtReturn.Rows.Add(drOne);
          }

        }

        // Returning data from here
        return dtReturn;
      }
      finally
      {
        // The return value has already been evaluated, so clearing the local here has no effect on
        // the table the caller receives.
        dtReturn = null;
        if (connection != null)
        {
          // Disposing the connection also closes the reader still open on it, which frees the
          // connection for later calls.
          connection.Dispose();
        }
      }
    }

    /// <summary>
    /// To load SharePoint setting without id.
    /// </summary>
    /// <param name="Service">The service.</param>
    /// <returns>datatable of returnvalues</returns>
    internal DataTable ExecuteLoadWithoutId(ServiceInstance Service)
    {
      // Every input starts as null to mean "not supplied", and each is set only when its property
      // carries a value; the nulls go through unchanged to the query helper.
      bool? isStartFormActive = null;
      bool? isEditFormActive = null;
      bool? isDisplayFormActive = null;
      bool? isSmartObjectCreated = null;
      bool? isFormsCreated = null;
      bool? isWorkflowsCreated = null;
      bool? isFormSubmit = null;
      Guid? FormForSubmit = null;
      bool? eventOccured = null;
      bool? isManual = null;
      int? objCategoryId = null;
      bool? isOffice365 = null;
      bool? isDocumentLibrary = null;
      int? formResetVersion = null;
      Guid? ListId = null;
      string DefaultFormName = null;

      // Null and empty strings both count as not supplied; any other text must be "true" or
      // "false" (case is ignored) or bool.Parse throws FormatException.
      if (Service.ServiceObjects[0].Properties["CreateStartForm"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateStartForm"].Value.ToString()))
      {
        isStartFormActive = bool.Parse(Service.ServiceObjects[0].Properties["CreateStartForm"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["CreateEditForm"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateEditForm"].Value.ToString()))
      {
        isEditFormActive = bool.Parse(Service.ServiceObjects[0].Properties["CreateEditForm"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["CreateDisplayForm"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateDisplayForm"].Value.ToString()))
      {
        isDisplayFormActive = bool.Parse(Service.ServiceObjects[0].Properties["CreateDisplayForm"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["CreateSmartObjects"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateSmartObjects"].Value.ToString()))
      {
        isSmartObjectCreated = bool.Parse(Service.ServiceObjects[0].Properties["CreateSmartObjects"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["CreateForms"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateForms"].Value.ToString()))
      {
        isFormsCreated = bool.Parse(Service.ServiceObjects[0].Properties["CreateForms"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["CreateWorkflows"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateWorkflows"].Value.ToString()))
      {
        isWorkflowsCreated = bool.Parse(Service.ServiceObjects[0].Properties["CreateWorkflows"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["FormSubmitted"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["FormSubmitted"].Value.ToString()))
      {
        isFormSubmit = bool.Parse(Service.ServiceObjects[0].Properties["FormSubmitted"].Value.ToString());
      }

      // Only null is screened here, so an empty or non-GUID string reaches Guid.Parse and raises
      // FormatException.
      if (Service.ServiceObjects[0].Properties["FormForSubmit"].Value != null)
      {
        FormForSubmit = Guid.Parse(Service.ServiceObjects[0].Properties["FormForSubmit"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["EventOccured"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["EventOccured"].Value.ToString()))
      {
        eventOccured = bool.Parse(Service.ServiceObjects[0].Properties["EventOccured"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["Manual"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["Manual"].Value.ToString()))
      {
        isManual = bool.Parse(Service.ServiceObjects[0].Properties["Manual"].Value.ToString());
      }

      // Parsed with int.Parse after a null check only, e.g. "12" becomes 12 while "" or "abc"
      // throws FormatException.
      if (Service.ServiceObjects[0].Properties["CategoryId"].Value != null)
      {
        objCategoryId = int.Parse(Service.ServiceObjects[0].Properties["CategoryId"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["Office365"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["Office365"].Value.ToString()))
      {
        isOffice365 = bool.Parse(Service.ServiceObjects[0].Properties["Office365"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["DocumentLibrary"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["DocumentLibrary"].Value.ToString()))
      {
        isDocumentLibrary = bool.Parse(Service.ServiceObjects[0].Properties["DocumentLibrary"].Value.ToString());
      }

      // Same null-only check as CategoryId, so the value must be integer text whenever it is
      // present.
      if (Service.ServiceObjects[0].Properties["FormResetVersion"].Value != null)
      {
        formResetVersion = int.Parse(Service.ServiceObjects[0].Properties["FormResetVersion"].Value.ToString());
      }

      // Same null-only check as FormForSubmit; present values must be valid GUID text.
      if (Service.ServiceObjects[0].Properties["ListId"].Value != null)
      {
        ListId = Guid.Parse(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
      }

      // Passed on as-is when present, including an empty string; only a missing value becomes
      // null.
      if (Service.ServiceObjects[0].Properties["DefaultFormName"].Value != null)
      {
        DefaultFormName = Service.ServiceObjects[0].Properties["DefaultFormName"].Value.ToString();
      }

      // SiteURL has trailing slashes removed before the lookup, e.g. "sites/hr//" becomes
      // "sites/hr", so settings saved without the slash still match. The other strings are passed
      // unchanged, and Office365 is forwarded here, unlike the load by id, which forces it to
      // false.
      return GetSharePointIntegrationSettingWithoutId(Service.ServiceObjects[0].Properties["SiteURL"].Value != null ? Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString().TrimEnd('/') : null, ListId, Service.ServiceObjects[0].Properties["ListDisplayName"].Value != null ? Service.ServiceObjects[0].Properties["ListDisplayName"].Value.ToString() : null, isStartFormActive, Service.ServiceObjects[0].Properties["StartFormURL"].Value != null ? Service.ServiceObjects[0].Properties["StartFormURL"].Value.ToString() : null, isEditFormActive, Service.ServiceObjects[0].Properties["EditFormURL"].Value != null ? Service.ServiceObjects[0].Properties["EditFormURL"].Value.ToString() : null, isDisplayFormActive, Service.ServiceObjects[0].Properties["DisplayFormURL"].Value != null ? Service.ServiceObjects[0].Properties["DisplayFormURL"].Value.ToString() : null, isSmartObjectCreated, isFormsCreated, isWorkflowsCreated, isFormSubmit, FormForSubmit, eventOccured, isManual, Service.ServiceObjects[0].Properties["SmartObjectName"].Value != null ? Service.ServiceObjects[0].Properties["SmartObjectName"].Value.ToString() : null, objCategoryId, isOffice365, isDocumentLibrary, formResetVersion, DefaultFormName);
    }

    /// <summary>
    /// To create sharepoint setting.
    /// </summary>
    /// <param name="Service">The service.</param>
    /// <returns>datatable of returnvalues</returns>
    internal DataTable ExecuteCreate(ServiceInstance Service)
    {
      // Same connection handling as the load by id: the finally block disposes the connection when
      // it was obtained.
      SqlConnection connection = null;
      DataTable dtReturn;
      try
      {
        SqlCommand sqlCmd = null;
        SqlDataReader oReader = null;
        connection = GetOpenConnection();

        using (sqlCmd = new SqlCommand("[Integration].[ProcessSaveSharePointSettings]", connection))
        {
          sqlCmd.CommandType = CommandType.StoredProcedure;
          sqlCmd.Parameters.Clear();
          // The conditional yields the property value both when it is set and when it is null, so
          // a missing input reaches the procedure as a null parameter value, which ADO.NET leaves
          // out in favour of the procedure's default.
          sqlCmd.Parameters.AddWithValue("@Id", (Service.ServiceObjects[0].Properties["Id"].Value != null) ? Service.ServiceObjects[0].Properties["Id"].Value : null);
          sqlCmd.Parameters.AddWithValue("@SiteURL", (Service.ServiceObjects[0].Properties["SiteURL"].Value != null) ? Service.ServiceObjects[0].Properties["SiteURL"].Value : null);
          sqlCmd.Parameters.AddWithValue("@ListId", (Service.ServiceObjects[0].Properties["ListId"].Value != null) ? Service.ServiceObjects[0].Properties["ListId"].Value : null);
          sqlCmd.Parameters.AddWithValue("@ListDisplayName", (Service.ServiceObjects[0].Properties["ListDisplayName"].Value != null) ? Service.ServiceObjects[0].Properties["ListDisplayName"].Value : null);
          // Values are passed as the raw property objects without parsing, so type conversion to
          // the procedure's parameter types is left to ADO.NET and SQL Server.
          sqlCmd.Parameters.AddWithValue("@CreateStartForm", (Service.ServiceObjects[0].Properties["CreateStartForm"].Value != null) ? Service.ServiceObjects[0].Properties["CreateStartForm"].Value : null);
          sqlCmd.Parameters.AddWithValue("@StartFormURL", (Service.ServiceObjects[0].Properties["StartFormURL"].Value != null) ? Service.ServiceObjects[0].Properties["StartFormURL"].Value : null);
          sqlCmd.Parameters.AddWithValue("@CreateEditForm", (Service.ServiceObjects[0].Properties["CreateEditForm"].Value != null) ? Service.ServiceObjects[0].Properties["CreateEditForm"].Value : null);
          sqlCmd.Parameters.AddWithValue("@EditFormURL", (Service.ServiceObjects[0].Properties["EditFormURL"].Value != null) ? Service.ServiceObjects[0].Properties["EditFormURL"].Value : null);
          sqlCmd.Parameters.AddWithValue("@CreateDisplayForm", (Service.ServiceObjects[0].Properties["CreateDisplayForm"].Value != null) ? Service.ServiceObjects[0].Properties["CreateDisplayForm"].Value : null);
          sqlCmd.Parameters.AddWithValue("@DisplayFormURL", (Service.ServiceObjects[0].Properties["DisplayFormURL"].Value != null) ? Service.ServiceObjects[0].Properties["DisplayFormURL"].Value : null);
          sqlCmd.Parameters.AddWithValue("@CreateSmartObjects", (Service.ServiceObjects[0].Properties["CreateSmartObjects"].Value != null) ? Service.ServiceObjects[0].Properties["CreateSmartObjects"].Value : null);
          sqlCmd.Parameters.AddWithValue("@CreateForms", (Service.ServiceObjects[0].Properties["CreateForms"].Value != null) ? Service.ServiceObjects[0].Properties["CreateForms"].Value : null);
          sqlCmd.Parameters.AddWithValue("@CreateWorkflows", (Service.ServiceObjects[0].Properties["CreateWorkflows"].Value != null) ? Service.ServiceObjects[0].Properties["CreateWorkflows"].Value : null);
          sqlCmd.Parameters.AddWithValue("@FormSubmitted", (Service.ServiceObjects[0].Properties["FormSubmitted"].Value != null) ? Service.ServiceObjects[0].Properties["FormSubmitted"].Value : null);
          sqlCmd.Parameters.AddWithValue("@FormForSubmit", (Service.ServiceObjects[0].Properties["FormForSubmit"].Value != null) ? Service.ServiceObjects[0].Properties["FormForSubmit"].Value : null);
          sqlCmd.Parameters.AddWithValue("@EventOccured", (Service.ServiceObjects[0].Properties["EventOccured"].Value != null) ? Service.ServiceObjects[0].Properties["EventOccured"].Value : null);
          sqlCmd.Parameters.AddWithValue("@Manual", (Service.ServiceObjects[0].Properties["Manual"].Value != null) ? Service.ServiceObjects[0].Properties["Manual"].Value : null);
          sqlCmd.Parameters.AddWithValue("@SmartObjectName", (Service.ServiceObjects[0].Properties["SmartObjectName"].Value != null) ? Service.ServiceObjects[0].Properties["SmartObjectName"].Value : null);
          sqlCmd.Parameters.AddWithValue("@DocumentLibrary", (Service.ServiceObjects[0].Properties["DocumentLibrary"].Value != null) ? Service.ServiceObjects[0].Properties["DocumentLibrary"].Value : null);
          sqlCmd.Parameters.AddWithValue("@FormResetVersion", (Service.ServiceObjects[0].Properties["FormResetVersion"].Value != null) ? Service.ServiceObjects[0].Properties["FormResetVersion"].Value : null);
          sqlCmd.Parameters.AddWithValue("@DefaultFormName", (Service.ServiceObjects[0].Properties["DefaultFormName"].Value != null) ? Service.ServiceObjects[0].Properties["DefaultFormName"].Value : null);

          // The procedure is expected to return the saved setting's Id in its first result row.
          oReader = sqlCmd.ExecuteReader();
          // Guid.Empty stays as the result if the procedure returns no row, so callers can tell
          // "no id returned" apart from a real id.
          Guid id = Guid.Empty;

          if (oReader.Read())
          {
            // As in the load by id, a NULL Id in the returned row would make new Guid("") throw
            // FormatException.
            id = new Guid(oReader["Id"].ToString());
          }

          // The create result holds only the Id and a fixed Office365 flag, not the full setting.
          dtReturn = new DataTable("resultTable");
          dtReturn.Locale = System.Globalization.CultureInfo.InvariantCulture;
          dtReturn.Columns.Add("Id", typeof(Guid));
          dtReturn.Columns.Add("Office365", typeof(bool));
          dtReturn.AcceptChanges();

          DataRow drOne = dtReturn.NewRow();
          drOne["Id"] = id;
          // Office365 is always false in the create result, matching the load by id.
          drOne["Office365"] = false;

          // Exactly one row is always added, even when no id came back, in which case it carries
          // Guid.Empty.
          dtReturn.Rows.Add(drOne);
        }

        // Returning data from here
        return dtReturn;
      }
      finally
      {
        dtReturn = null;
        if (connection != null)
        {
          connection.Dispose();
        }
      }
    }

    /// <summary>
    /// To update sharepoint setting.
    /// </summary>
    /// <param name="Service">The service.</param>
    /// <returns>datatable of returnvalues</returns>
    internal DataTable ExecuteUpdate(ServiceInstance Service)
    {
      // Each input starts as null to mean "not supplied"; only inputs with a usable value are
      // parsed, and the rest are passed as null to the update helper.
      Guid? id = null;
      string siteUrl = null;
      string defaultFormName = null;
      bool? isStartFormActive = null;
      bool? isEditFormActive = null;
      bool? isDisplayFormActive = null;
      bool? isSmartObjectCreated = null;
      bool? isFormsCreated = null;
      bool? isWorkflowsCreated = null;
      bool? isFormSubmit = null;
      Guid? formForSubmit = null;
      bool? eventOccured = null;
      bool? isManual = null;
      int? objCategoryId = null;
      bool? isOffice365 = null;
      bool? isDocumentLibrary = null;
      int? formResetVersion = null;
      Guid? listId = null;
      string siteCollectionUser = _serverMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
      // Null and empty both leave siteUrl null; unlike the load without id, trailing slashes are
      // not trimmed here.
      if (Service.ServiceObjects[0].Properties["SiteURL"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString()))
      {
        siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString();
      }

      // Null or empty Id leaves id null; non-empty text that is not a valid GUID makes new Guid
      // throw FormatException.
      if (Service.ServiceObjects[0].Properties["Id"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["Id"].Value.ToString()))
      {
        id = new Guid(Service.ServiceObjects[0].Properties["Id"].Value.ToString());
      }

      // The boolean inputs follow the same rule as in the load without id: null or empty is
      // skipped, and other text must be "true" or "false" or bool.Parse throws.
      if (Service.ServiceObjects[0].Properties["CreateStartForm"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateStartForm"].Value.ToString()))
      {
        isStartFormActive = bool.Parse(Service.ServiceObjects[0].Properties["CreateStartForm"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["CreateEditForm"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateEditForm"].Value.ToString()))
      {
        isEditFormActive = bool.Parse(Service.ServiceObjects[0].Properties["CreateEditForm"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["CreateDisplayForm"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateDisplayForm"].Value.ToString()))
      {
        isDisplayFormActive = bool.Parse(Service.ServiceObjects[0].Properties["CreateDisplayForm"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["CreateSmartObjects"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateSmartObjects"].Value.ToString()))
      {
        isSmartObjectCreated = bool.Parse(Service.ServiceObjects[0].Properties["CreateSmartObjects"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["CreateForms"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateForms"].Value.ToString()))
      {
        isFormsCreated = bool.Parse(Service.ServiceObjects[0].Properties["CreateForms"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["CreateWorkflows"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["CreateWorkflows"].Value.ToString()))
      {
        isWorkflowsCreated = bool.Parse(Service.ServiceObjects[0].Properties["CreateWorkflows"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["FormSubmitted"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["FormSubmitted"].Value.ToString()))
      {
        isFormSubmit = bool.Parse(Service.ServiceObjects[0].Properties["FormSubmitted"].Value.ToString());
      }

      // Only null is screened, so an empty string here throws FormatException from Guid.Parse.
      if (Service.ServiceObjects[0].Properties["FormForSubmit"].Value != null)
      {
        formForSubmit = Guid.Parse(Service.ServiceObjects[0].Properties["FormForSubmit"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["EventOccured"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["EventOccured"].Value.ToString()))
      {
        eventOccured = bool.Parse(Service.ServiceObjects[0].Properties["EventOccured"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["Manual"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["Manual"].Value.ToString()))
      {
        isManual = bool.Parse(Service.ServiceObjects[0].Properties["Manual"].Value.ToString());
      }

      // int.Parse after a null check only, e.g. "7" becomes 7 while "" throws.
      if (Service.ServiceObjects[0].Properties["CategoryId"].Value != null)
      {
        objCategoryId = int.Parse(Service.ServiceObjects[0].Properties["CategoryId"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["Office365"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["Office365"].Value.ToString()))
      {
        isOffice365 = bool.Parse(Service.ServiceObjects[0].Properties["Office365"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["DocumentLibrary"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["DocumentLibrary"].Value.ToString()))
      {
        isDocumentLibrary = bool.Parse(Service.ServiceObjects[0].Properties["DocumentLibrary"].Value.ToString());
      }

      if (Service.ServiceObjects[0].Properties["FormResetVersion"].Value != null)
      {
        formResetVersion = int.Parse(Service.ServiceObjects[0].Properties["FormResetVersion"].Value.ToString());
      }

      // Same null-only check as FormForSubmit; present values must parse as a GUID.
      if (Service.ServiceObjects[0].Properties["ListId"].Value != null)
      {
        listId = Guid.Parse(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
      }

      // Contains is checked before indexing so an update call that does not define DefaultFormName
      // still works; the null checks then cover a missing property object or value.
      if (Service.ServiceObjects[0].Properties.Contains("DefaultFormName") && Service.ServiceObjects[0].Properties["DefaultFormName"] != null && Service.ServiceObjects[0].Properties["DefaultFormName"].Value != null)
      {
        // An empty DefaultFormName is left null here, whereas the load without id passes an empty
        // string on as it is.
        if (!string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["DefaultFormName"].Value.ToString()))
        {
          defaultFormName = Service.ServiceObjects[0].Properties["DefaultFormName"].Value.ToString();
        }
      }

      // List name, URL and SmartObject name strings are passed through unchanged when present and
      // as null when missing; the helper's returned table is returned directly.
      return UpdateSharePointIntegrationSetting(id, siteUrl, listId, (Service.ServiceObjects[0].Properties["ListDisplayName"].Value != null) ? Service.ServiceObjects[0].Properties["ListDisplayName"].Value.ToString() : null, isStartFormActive, (Service.ServiceObjects[0].Properties["StartFormURL"].Value != null) ? Service.ServiceObjects[0].Properties["StartFormURL"].Value.ToString() : null, isEditFormActive, (Service.ServiceObjects[0].Properties["EditFormURL"].Value != null) ? Service.ServiceObjects[0].Properties["EditFormURL"].Value.ToString() : null, isDisplayFormActive, (Service.ServiceObjects[0].Properties["DisplayFormURL"].Value != null) ? Service.ServiceObjects[0].Properties["DisplayFormURL"].Value.ToString() : null, isSmartObjectCreated, isFormsCreated, isWorkflowsCreated, isFormSubmit, formForSubmit, eventOccured, isManual, (Service.ServiceObjects[0].Properties["SmartObjectName"].Value != null) ? Service.ServiceObjects[0].Properties["SmartObjectName"].Value.ToString() : null, objCategoryId, isOffice365, isDocumentLibrary, formResetVersion, defaultFormName);

    }

    /// <summary>
    /// To delete SharePoint List Setting.
    /// </summary>
    /// <param name="Service">The service.</param>
    internal void ExecuteDelete(ServiceInstance Service)
    {
      // Extract the setting id from the service object.
      string id = Service.ServiceObjects[0].Properties["Id"].Value != null ? Service.ServiceObjects[0].Properties["Id"].Value.ToString() : string.Empty;

      // Missing, empty or whitespace-only ids skip the delete without raising an error, so the
      // caller gets no sign that nothing was deleted.
      if (!string.IsNullOrWhiteSpace(id))
      {
        // The id is passed as the raw string, not parsed as a GUID, so checking its format is left
        // to DeleteListSetting.
        DeleteListSetting(id);
      }
    }
  }
}
