/*
 * Runs the method of an sObject service object against Salesforce and returns its outcome as the
 * helper's result table. Execute reads the method type from the first method's metadata and hands
 * off to one handler per operation. Create, the load variants, the list variants, ConvertLead,
 * ListDeleted and ListUpdated fill the table through the AddRow and AddRows overloads, and Update,
 * Delete, Undelete and Merge return null. List builds a SOQL query from the requested return
 * properties, the method filter and the package's ordering and paging, and it may also store a
 * total record count on the broker. Load and List finish by fetching blob content for every row in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Converters;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Filters;
using SourceCode.SmartObjects.Services.Helpers.Execute;
using ExecuteHelperExtensions = SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions.ExecuteHelperExtensions;
using MetaDataExtensions = SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions.MetaDataExtensions;
using DateTimeExtensions = SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions.DateTimeExtensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Executers
{
    internal class SObjectExecuter : ResourceExecuter
    {
        /// <summary>
        /// These four values are worked out once per executer, on first use, from the current
        /// execution helper.
        /// </summary>
        private readonly Lazy<ReturnProperty> _blobProperty;
        private readonly Lazy<ReturnProperty> _fileNameProperty;
        private readonly Lazy<string> _idProperty;
        private readonly Lazy<int> _isDeletedColumnIndex;

        internal SObjectExecuter(Broker salesforceBroker) : base(salesforceBroker)
        {
            _idProperty = new Lazy<string>(() => ExecuteHelper.GetIdPropertyName());
            _blobProperty = new Lazy<ReturnProperty>(() => ExecuteHelper.GetPropertyOnSalesforcePropertyType<ReturnProperty>(SObjectServiceObject.PropertyType.Blob));
            _fileNameProperty = new Lazy<ReturnProperty>(InitializeFileNameColumnIndex);
            // AddBlobValues and GetBlobValue treat a negative index here as "no IsDeleted column".
            _isDeletedColumnIndex = new Lazy<int>(() => ExecuteHelper.GetReturnPropertyColumnIndex("IsDeleted"));
        }

        private ReturnProperty BlobProperty
        {
            get { return _blobProperty.Value; }
        }

        /// <summary>
        /// Not cached: every read looks the input up again, and when the input is missing or its
        /// converted value is null it falls back to the default end date.
        /// </summary>
        private DateTime? EndDate
        {
            get
            {
                InputProperty endDateInputProperty = ExecuteHelper.GetPropertyOnSalesforcePropertyType<InputProperty>(SObjectServiceObject.PropertyType.EndDate);
                DateTime? endDate = null;
                if (endDateInputProperty == null)
                    endDate = endDate.GetDefaultEndDate();
                else
                {
                    endDate = endDateInputProperty.GetConvertedValue<DateTime?>();
                    if (endDate == null)
                        endDate = endDate.GetDefaultEndDate();
                }
                return endDate;
            }
        }

        private ReturnProperty FileNameProperty
        {
            get { return _fileNameProperty.Value; }
        }

        private string IdPropertyName
        {
            get { return _idProperty.Value; }
        }

        private bool? IncludeDeleted
        {
            get { return ExecuteHelper.GetInputValue<bool?>(SObjectServiceObject.PropertyType.IncludedDeleted); }
        }

        private int IsDeletedColumnIndex
        {
            get { return _isDeletedColumnIndex.Value; }
        }

        /// <summary>
        /// Reads the "sobject" entry from the service object's metadata; Create, Load, Update,
        /// Delete, ListDeleted and ListUpdated all address Salesforce through it.
        /// </summary>
        private string SObjectUrl
        {
            get { return Convert.ToString(ServiceObject.MetaData.ServiceProperties["sobject"], CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Like EndDate, computed on every read, with the default start date used when the input is
        /// absent or converts to null.
        /// </summary>
        private DateTime? StartDate
        {
            get
            {
                InputProperty startDateInputProperty = ExecuteHelper.GetPropertyOnSalesforcePropertyType<InputProperty>(SObjectServiceObject.PropertyType.StartDate);
                DateTime? startDate = null;
                if (startDateInputProperty == null)
                    startDate = startDate.GetDefaultStartDate();
                else
                {
                    startDate = startDateInputProperty.GetConvertedValue<DateTime?>();
                    if (startDate == null)
                        startDate = startDate.GetDefaultStartDate();
                }
                return startDate;
            }
        }

        /// <summary>
        /// Only the first method's metadata decides the operation. A missing method type makes
        /// Value throw, and any type without a case here, like the four operations that return
        /// nothing, ends with null.
        /// </summary>
        internal override DataTable Execute()
        {
            SObjectServiceObject.MethodType? methodType = ServiceObject.Methods[0].MetaData.GetEnumServiceElement<SObjectServiceObject.MethodType>();
            switch (methodType.Value)
            {
                case SObjectServiceObject.MethodType.Create:
                    return Create();
                case SObjectServiceObject.MethodType.Load:
                case SObjectServiceObject.MethodType.LoadWithoutContent:
                    return Load();
                case SObjectServiceObject.MethodType.Update:
                    Update();
                    break;
                case SObjectServiceObject.MethodType.Delete:
                    Delete();
                    break;
                case SObjectServiceObject.MethodType.Undelete:
                    Undelete();
                    break;
                case SObjectServiceObject.MethodType.List:
                case SObjectServiceObject.MethodType.ListWithoutContent:
                    return List();
                case SObjectServiceObject.MethodType.ListDeleted:
                    return ListDeleted();
                case SObjectServiceObject.MethodType.ListUpdated:
                    return ListUpdated();
                case SObjectServiceObject.MethodType.ConvertLead:
                    return ConvertLead();
                case SObjectServiceObject.MethodType.Merge:
                    Merge();
                    break;
            }
            return null;
        }

        /// <summary>
        /// Nothing happens unless the service object has a blob property and that property is among
        /// the requested return properties.
        /// </summary>
        private void AddBlobValues()
        {
            if (this.BlobProperty == null || ExecuteHelper.ContainsReturnProperty(this.BlobProperty.Name) == false)
                return;

            // One task is started per result row and all of them are awaited before any cell is
            // written. The writes then happen on this thread, so the DataTable is never changed
            // from several tasks at once. If any load fails, WaitAll throws and no blob cell is
            // filled.
            List<Task<Tuple<DataRow, string>>> tasks = new List<Task<Tuple<DataRow, string>>>();
            foreach (DataRow dataRow in ExecuteHelper.ResultTable.Rows)
                tasks.Add(GetBlobValue(dataRow));
            Task.WaitAll(tasks.ToArray());
            foreach (Task<Tuple<DataRow, string>> task in tasks)
                task.Result.Item1[this.BlobProperty.Index] = task.Result.Item2;
        }

        /// <summary>
        /// Each single-row overload skips null input, so a null response leaves the result table
        /// unchanged.
        /// </summary>
        private void AddRow(CreateResponse item)
        {
            if (item == null)
                return;

            ExecuteHelper.NewResultRow();
            ExecuteHelper.SetResultValue(IdPropertyName, item.Id);
            ExecuteHelper.AddResultRow();
        }

        private void AddRow(DeletedRecord item)
        {
            if (item == null)
                return;

            ExecuteHelper.NewResultRow();
            ExecuteHelper.SetResultValue(IdPropertyName, item.Id);
            ExecuteHelper.SetResultValue("DeletedDate", item.DeletedDate);
            ExecuteHelper.AddResultRow();
        }

        /// <summary>
        /// A lead conversion fills one row with the lead id in the Id property plus the account,
        /// contact and opportunity ids returned.
        /// </summary>
        private void AddRow(LeadConvertResponse item)
        {
            if (item == null)
                return;

            ExecuteHelper.NewResultRow();
            ExecuteHelper.SetResultValue(IdPropertyName, item.LeadId);
            ExecuteHelper.SetResultValue("AccountId", item.AccountId);
            ExecuteHelper.SetResultValue("ContactId", item.ContactId);
            ExecuteHelper.SetResultValue("OpportunityId", item.OpportunityId);
            ExecuteHelper.AddResultRow();
        }

        private void AddRow(string id)
        {
            if (id == null)
                return;

            ExecuteHelper.NewResultRow();
            ExecuteHelper.SetResultValue(IdPropertyName, id);
            ExecuteHelper.AddResultRow();
        }

        /// <summary>
        /// Expects a JSON object, since every child is cast to JProperty. Each property's value is
        /// written to the return property with the same name.
        /// </summary>
        private void AddRow(JToken item)
        {
            if (item == null)
                return;

            ExecuteHelper.NewResultRow();
            foreach (JToken jToken in item)
            {
                JProperty jProperty = (JProperty)jToken;
                ReturnProperty returnProperty = ExecuteHelper.GetReturnProperty(jProperty.Name);
                ExecuteHelper.SetResultValue(returnProperty, jProperty);
            }
            ExecuteHelper.AddResultRow();
        }

        private void AddRows(IEnumerable<JToken> items)
        {
            if (items == null)
                return;

            foreach (JToken item in items)
                AddRow(item);
        }

        /// <summary>
        /// Each updated record id becomes a row holding only the Id column. A null response, a null
        /// list or an empty list adds no rows.
        /// </summary>
        private void AddRows(UpdatedRecordsResponse results)
        {
            if (results == null || results.UpdatedRecords == null || results.UpdatedRecords.Count == 0)
                return;

            foreach (string item in results.UpdatedRecords)
                AddRow(item);
        }

        /// <summary>
        /// Deleted records add their id and deleted date. As with updated records, any null or
        /// empty input adds nothing.
        /// </summary>
        private void AddRows(DeletedRecordsResponse results)
        {
            if (results == null || results.DeletedRecords == null || results.DeletedRecords.Count == 0)
                return;

            foreach (DeletedRecord item in results.DeletedRecords)
                AddRow(item);
        }

        private DataTable ConvertLead()
        {
            LeadConvertRequest leadConvertRequest = ExecuteHelper.ToLeadConvertRequest();
            LeadConvertResponse response = SalesforceBroker.SalesforceClient.ApexManager.ConvertLead(leadConvertRequest);
            AddRow(response);
            return ExecuteHelper.ResultTable;
        }

        private DataTable Create()
        {
            CreateResponse response = SalesforceBroker.SalesforceClient.SObjectManager.CreateSObject(SObjectUrl, ExecuteHelper.SerializeToJson());
            AddRow(response);
            return ExecuteHelper.ResultTable;
        }

        /// <summary>
        /// Builds the query from the return properties, the method filter, the package's ordering
        /// and its paging. Properties Id and Name on Account give "SELECT Id, Name FROM Account".
        /// </summary>
        private string CreateSoqlQuery()
        {
            Method method = ServiceObject.Methods[0];

            StringBuilder soqlQueryBuilder = new StringBuilder();
            soqlQueryBuilder.Append("SELECT ");
            string separator = string.Empty;
            foreach (ReturnProperty returnProperty in ExecuteHelper.ReturnProperties)
            {
                soqlQueryBuilder.AppendFormat("{0}{1}", separator, returnProperty.Name);
                // The separator is empty only for the first property and becomes ", " after it.
                if (String.IsNullOrEmpty(separator))
                    separator = ", ";
            }

            soqlQueryBuilder.AppendFormat(" FROM {0}", ServiceObject.Name);
            string soqlWhereString = null;
            if (string.IsNullOrEmpty(method.Filter) == false)
            {
                // The filter is turned into a SOQL WHERE clause and then cleared from the method,
                // and the same clause text is reused below for the count query.
                soqlWhereString = new SalesforceFilter(method.Filter).ToString();
                soqlQueryBuilder.AppendFormat(" WHERE {0}", soqlWhereString);
                method.Filter = null;
            }

            if (SalesforceBroker.ServicePackage.OrderBy != null && SalesforceBroker.ServicePackage.OrderBy.Count > 0)
            {
                soqlQueryBuilder.Append(" ORDER BY ");
                foreach (KeyValuePair<string, string> orderBy in SalesforceBroker.ServicePackage.OrderBy)
                    soqlQueryBuilder.AppendFormat(" {0} {1},", orderBy.Key, orderBy.Value);

                // Each ordering entry is written with a trailing comma, and the last comma is
                // dropped here. After that the package's ordering is cleared.
                soqlQueryBuilder.Remove(soqlQueryBuilder.Length - 1, 1);
                SalesforceBroker.ServicePackage.OrderBy.Clear();
            }

            // Paging is put in the query only for a positive page number and a page size from 1 to
            // 1000; otherwise no LIMIT or OFFSET is added and HandledPaging stays as it was.
            if (SalesforceBroker.ServicePackage.PageNumber > 0 && SalesforceBroker.ServicePackage.PageSize > 0 && SalesforceBroker.ServicePackage.PageSize <= 1000) 
            {
                // Page numbers start at 1. With a page size of 50 and page 3, the offset is 50 * 2
                // = 100, giving "LIMIT 50 OFFSET 100".
                int offset = SalesforceBroker.ServicePackage.PageSize * (SalesforceBroker.ServicePackage.PageNumber - 1);
                soqlQueryBuilder.AppendFormat(" LIMIT {0}", SalesforceBroker.ServicePackage.PageSize);
                soqlQueryBuilder.AppendFormat(" OFFSET {0}", offset);
                SalesforceBroker.HandledPaging = true;

                if (SalesforceBroker.ServicePackage.IncludeTotalRecordCount == true)
                {
                    // The total count query reuses the FROM and WHERE parts but leaves out
                    // ordering and paging, so it counts every matching record. It runs only when
                    // paging was applied and a total was asked for.
                    StringBuilder soqlQueryBuilder2 = new StringBuilder();
                    soqlQueryBuilder2.AppendFormat("SELECT COUNT() FROM {0}", ServiceObject.Name);
                    if (string.IsNullOrEmpty(soqlWhereString) == false)
                        soqlQueryBuilder2.AppendFormat(" WHERE {0}", soqlWhereString);

                    int count = SalesforceBroker.SalesforceClient.SObjectManager.CountSoqlResults(IncludeDeleted, soqlQueryBuilder2.ToString());
                    SalesforceBroker.TotalRecordCount = count;
                }
            }

            return soqlQueryBuilder.ToString();
        }

        /// <summary>
        /// Deletes the record whose id comes from the Id input property.
        /// </summary>
        private void Delete()
        {
            SalesforceBroker.SalesforceClient.SObjectManager.DeleteSObject(SObjectUrl, ExecuteHelper.GetInputPropertyOnInputName(IdPropertyName).GetConvertedValue<string>());
        }

        /// <summary>
        /// Builds a FileProperty for one row. When the row has an IsDeleted column set to true,
        /// nothing is loaded and the string form of an empty FileProperty is returned. In all other
        /// cases the file name column, if one exists, is copied in, and the blob is loaded from the
        /// URL held in the row's blob cell.
        /// </summary>
        private async Task<Tuple<DataRow, string>> GetBlobValue(DataRow dataRow)
        {
            FileProperty fileProperty = new FileProperty();
            if (IsDeletedColumnIndex < 0 || Convert.ToBoolean(dataRow[IsDeletedColumnIndex], CultureInfo.InvariantCulture) == false)
            {
                if (FileNameProperty != null)
                    fileProperty.FileName = Convert.ToString(dataRow[FileNameProperty.Index], CultureInfo.InvariantCulture);

                string blobFieldUrl = Convert.ToString(dataRow[BlobProperty.Index], CultureInfo.InvariantCulture);
                fileProperty.Content = await Task.Run(()=> SalesforceBroker.SalesforceClient.SObjectManager.LoadBlob(blobFieldUrl));
            }
            return new Tuple<DataRow, string>(dataRow, Convert.ToString(fileProperty.Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Uses the property typed as Name first and, failing that, the one typed as
        /// ContentFileName; null means blob rows get no file name.
        /// </summary>
        private ReturnProperty InitializeFileNameColumnIndex()
        {
            ReturnProperty fileNameColumnIndex = ExecuteHelper.GetPropertyOnSalesforcePropertyType<ReturnProperty>(SObjectServiceObject.PropertyType.Name);
            if (fileNameColumnIndex != null)
                return fileNameColumnIndex;

            fileNameColumnIndex = ExecuteHelper.GetPropertyOnSalesforcePropertyType<ReturnProperty>(SObjectServiceObject.PropertyType.ContentFileName);
            if (fileNameColumnIndex != null)
                return fileNameColumnIndex;

            return null;
        }

        /// <summary>
        /// Runs the SOQL query (including deleted records when the IncludeDeleted input asks for
        /// it), adds one row per JSON record, and then replaces each blob cell's URL with the
        /// loaded content.
        /// </summary>
        private DataTable List()
        {
            string soqlQuery = CreateSoqlQuery();

            IEnumerable<JToken> results = SalesforceBroker.SalesforceClient.SObjectManager.ExecuteSoql(IncludeDeleted, soqlQuery);
            AddRows(results);
            AddBlobValues();
            return ExecuteHelper.ResultTable;
        }

        private DataTable ListDeleted()
        {
            DeletedRecordsResponse response = SalesforceBroker.SalesforceClient.SObjectManager.ListDeletedSObject(SObjectUrl, StartDate, EndDate);
            AddRows(response);
            return ExecuteHelper.ResultTable;
        }

        private DataTable ListUpdated()
        {
            UpdatedRecordsResponse response = SalesforceBroker.SalesforceClient.SObjectManager.ListUpdatedSObject(SObjectUrl, StartDate, EndDate);
            AddRows(response);
            return ExecuteHelper.ResultTable;
        }

        private DataTable Load()
        {
            // Loads one record by the Id input value and, as List does, replaces the blob URL with
            // its content.
            JToken response = SalesforceBroker.SalesforceClient.SObjectManager.LoadSObject(SObjectUrl, ExecuteHelper.GetInputValue<string>(IdPropertyName));
            AddRow(response);
            AddBlobValues();
            return ExecuteHelper.ResultTable;
        }

        private void Merge()
        {
            MergeRequest mergeRequest = ExecuteHelper.ToMergeRequest();
            SalesforceBroker.SalesforceClient.ApexManager.Merge(mergeRequest);
        }

        private void Undelete()
        {
            SalesforceBroker.SalesforceClient.ApexManager.Undelete((ExecuteHelper.GetInputValue<string>(IdPropertyName)));
        }

        /// <summary>
        /// Reads the id before clearing the Id property's value, so the id still reaches
        /// UpdateSObject while the serialized body leaves it out.
        /// </summary>
        private void Update()
        {
            InputProperty idInputProperty = ExecuteHelper.GetInputPropertyOnInputName(IdPropertyName);
            string id = idInputProperty.GetConvertedValue<string>();
            // Stop the Id property from appearing as field to be updated.
            idInputProperty.Property.Value = null;
            SalesforceBroker.SalesforceClient.SObjectManager.UpdateSObject(SObjectUrl, id, ExecuteHelper.SerializeToJson());
        }
    }
}
