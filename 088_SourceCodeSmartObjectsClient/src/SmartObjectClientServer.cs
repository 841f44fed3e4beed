using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System.Data;
using System.IO;
using SourceCode.Serialization;
using System.IO.Compression;
using System.Xml.Serialization;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client.Properties;
using System.Data.Common;
using System.Diagnostics;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Entry Point for all SmartObject Runtime/Design/Metadata operations
    /// </summary>
    public class SmartObjectClientServer : BaseAPI
    {
        /// <summary>
        /// This is the definition-format version sent with every fetch and used to load every
        /// returned instance. Server and client must agree on it.
        /// </summary>
        public const SmartObjectVersion CURRENTSMOVERSION = SmartObjectVersion.R1_4612;

        private const string EXECUTE = "Execute";
        private const string SERVERQUALIFIEDNAME = "SourceCode.SmartObjects.Runtime.SmartObjectClientServer";
        /// <summary>
        /// This is the request-archive version written at the start of every execute and count
        /// request.
        /// </summary>
        private const sbyte CURRENTVERSION = 4;

        private readonly object _lock = new object();
        private SmartObjectsCache _socache = new SmartObjectsCache();
        /// <summary>
        /// Caching is on by default, so repeated GetSmartObject calls return the same cached
        /// instance.
        /// </summary>
        private bool _useSmartObjectCaching = true;

        /// <summary>
        /// This is set when an open reader is returned and cleared by ResetReader. While it is set,
        /// every new list, SQL or count call is refused.
        /// </summary>
        private bool _hasActiveReader = false;

        public SmartObjectClientServer() { }


        /// <summary>
        /// A cached list of all the SmartObjects created via the client and therefore are checked out 
        /// </summary>
        public SmartObjectsCache SmartObjectsCache
        {
            get { return _socache; }
        }

        /// <summary>
        /// Specifies whether SmartObject caching should be enabled.
        /// Caching prevents refetching the SmartObject metadata from the server EVERYTIME it is requested.
        /// The downside to caching is metadata changes will not be checked for and conflicts may occur.
        /// However, the SmartObject cache will be automatically cleared when the session ends.
        /// </summary>
        public bool UseSmartObjectCaching
        {
            get { return _useSmartObjectCaching; }
            set { _useSmartObjectCaching = value; }
        }
        #region Public Functions

        #region Inserting and Updating Data
        /// <summary>
        /// Executes a SmartObject method (Setter or Scalar) which takes a list of SmartObjects 
        /// (within a SmartObject List) as input.
        /// </summary>
        /// <param name="smartObject">Contains the SmartObject to execute</param>
        /// <param name="inputList">List of SmartObjects from which to retrieve some input parameter data</param>
        /// <returns>A SmartObject with output data</returns>
        public SmartObject ExecuteBulkScalar(SmartObject smartObject, SmartObjectList inputList)
        {
            // GetIndexByName returns -1 for an unknown method, and that case is turned into an
            // exception here. The method is checked before any rows are built.
            int indexOfMethod = smartObject.Methods.GetIndexByName(smartObject.MethodToExecute);
            if (indexOfMethod == -1)
            {
                throw new Exception(String.Format("Method '{0}' does not exist on SmartObject '{1}'", 
                    smartObject.MethodToExecute, smartObject.Metadata.DisplayName));
            }

            SmartMethod smartObjectMethod = smartObject.Methods[indexOfMethod];
            DataTable inputTable = smartObject.GetInputTable();
            // BeginLoadData turns off notifications and constraint checks while rows are added.
            // EndLoadData turns them back on and checks all rows at once.
            inputTable.BeginLoadData();
            foreach (SmartObject sObj in inputList.SmartObjectsList)
            {
                // Every item in the list must be the same SmartObject as the one being executed,
                // compared by Name. The comparison is case-sensitive because it uses string
                // equality.
                if (sObj.Name != smartObject.Name)
                {
                    throw new Exception(String.Format("SmartObject in list '{0}' must be the same as the executing SmartObject '{1}'",
                        sObj.Metadata.DisplayName, smartObject.Metadata.DisplayName));
                }

                DataRow dataRow = inputTable.NewRow();
                // The input table's schema drives which properties are read, so each input column
                // must name a property on the list item. A missing property stops the whole batch
                // before anything is sent.
                foreach (DataColumn column in dataRow.Table.Columns)
                {
                    int indexOfProperty = sObj.Properties.GetIndexbyName(column.ColumnName);
                    if (indexOfProperty == -1)
                    {
                        throw new Exception(String.Format("Property '{0}' does not exist on SmartObject '{1}'",
                            column.ColumnName, sObj.Metadata.DisplayName));
                    }

                    dataRow[column] = SmartObject.GetSystemTypedValue(sObj.Properties[indexOfProperty]);
                }
                inputTable.Rows.Add(dataRow);
            }
            // AcceptChanges marks all rows as unchanged before the table is serialised.
            inputTable.AcceptChanges();
            inputTable.EndLoadData();
            return ExecuteBulkScalar(smartObject, inputTable);
        }

        /// <summary>
        /// Executes a SmartObject method (Setter or Scalar) which takes a DataTable   
        /// as input.
        /// </summary>
        /// <param name="smartObject">Contains the SmartObject to execute</param>
        /// <param name="inputTable">DataTable with input parameter whose schema must match the input parameters of the SmartObject</param>
        /// <returns>A SmartObject with output data</returns>
        public SmartObject ExecuteBulkScalar(SmartObject smartObject, DataTable inputTable)
        {
            return ExecuteScalar(smartObject, inputTable);
        }

        /// <summary>
        /// Executes a SmartObject method (Setter or Scalar)
        /// </summary>
        /// <param name="smartObject">Contains the SmartObject to execute</param>
        /// <returns>A SmartObject with output data</returns>
        public SmartObject ExecuteScalar(SmartObject smartObject)
        {
            return ExecuteScalar(smartObject, null);
        }
        #endregion 

        #region List/Collection

        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="smartObject">SmartObject to execute.</param>
        /// <returns>The SmartObject list.</returns>
      
        public SmartObjectList ExecuteList(SmartObject smartObject)
        {
            ExecuteListOptions options = new ExecuteListOptions();

            return ExecuteList(smartObject, options);
        }

        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="joinDetails">The joinDetails to execute.</param>
        /// <returns>The SmartObject list.</returns>
        public SmartObjectList ExecuteList(JoinDetails joinDetails)
        {
            ExecuteListOptions options = new ExecuteListOptions();

            return ExecuteList(joinDetails, options);
        }

        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="smartObject">SmartObject to execute.</param>
        /// <param name="transferRecords">Number of records to transfer from the server to the client.</param>
        /// <returns>The SmartObject list.</returns>
        
        public SmartObjectList ExecuteList(SmartObject smartObject, Int32 transferRecords)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 TransferRecords = transferRecords
                                             };
            return ExecuteList(smartObject, options);
        }

        /// <summary>
        /// Executes the specified join details.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <returns>A SmartObjectList.</returns>
        public SmartObjectList ExecuteList(JoinDetails joinDetails, string executionData)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 ExecutionData = executionData
                                             };
            return ExecuteList(joinDetails, options);
        }

        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="smartObject">SmartObject to execute.</param>
        /// <param name="options">Options for execution</param>
        /// <returns>The SmartObject list.</returns>
        public SmartObjectList ExecuteList(SmartObject smartObject, ExecuteListOptions options)
        {
            // The list is filled from a clone, so the caller's SmartObject keeps its own runtime
            // values. The reader is still built from the original, whose property objects make up
            // the column map.
            SmartObject clonedSmartObject = (SmartObject)smartObject.DeepClone();
            Dictionary<long, SmartProperty> properties;
            SmartObjectList soList;
            ExecuteListReaderOptions readerOptions = ExecuteListReaderOptions.Convert(options);

            using (SmartObjectReader reader = this.GetSmartObjectReader(smartObject, readerOptions, out properties))
            {
                // RecordsAffected sizes the list up front. AddRow takes each row's values from the
                // one reused clone, which is overwritten on every Read.
                soList = new SmartObjectList(clonedSmartObject, reader.RecordsAffected);

                int runningIndex = 0;
                while (reader.Read())
                {
                    clonedSmartObject.GetRuntimeDataList(reader, properties);
                    // Index is the zero-based position of the row in this page of results.
                    clonedSmartObject.Index = runningIndex;
                    runningIndex++;
                    soList.AddRow(clonedSmartObject);
                }
            }

            return soList;
        }

        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="joinDetails">Join details to execute.</param>
        /// <param name="options">Options for execution</param>
        /// <returns>The SmartObject list.</returns>
        public SmartObjectList ExecuteList(JoinDetails joinDetails, ExecuteListOptions options)
        {
            Dictionary<long, SmartProperty> properties;

            // The join runs against a deep clone of joinDetails.From. JoinedProperties and the
            // ResultName changes are applied to that clone and never to the caller's objects.
            SmartObject smartObject = GetJoinSmartObject(joinDetails);

            ExecuteListReaderOptions readerOptions = ExecuteListReaderOptions.Convert(options);

            SmartObjectList soList;
            using (SmartObjectReader reader = this.GetSmartObjectReader(
                joinDetails.GetContainedSmartObjects().SmartObjectsList,
                joinDetails.Serialize(),
                smartObject,
                readerOptions, out properties))
            {
                soList = new SmartObjectList(smartObject, reader.RecordsAffected);
                int runningIndex = 0;
                while (reader.Read())
                {
                    // The joined variant reads values through the property map, which covers
                    // properties of several SmartObjects.
                    smartObject.GetJoinedRuntimeDataList(reader, properties);
                    smartObject.Index = runningIndex;
                    runningIndex++;
                    soList.AddRow(smartObject);
                }
            }
            return soList;
        }


        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="smartObject">SmartObject to execute.</param>
        /// <param name="pageNumber">The page number to execute.</param>
        /// <param name="pageSize">The page size of the executed information.</param>
        /// <returns>The SmartObject list.</returns>
        public SmartObjectList ExecuteList(SmartObject smartObject, int pageNumber, int pageSize)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 PageNumber = pageNumber,
                                                 PageSize = pageSize
                                             };
            return ExecuteList(smartObject, options);
        }


        /// <summary>
        /// Executes the specified join details.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <param name="transferRecords">The transfer records.</param>
        /// <returns>A SmartObjectList.</returns>
        public SmartObjectList ExecuteList(JoinDetails joinDetails, string executionData, int transferRecords)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 ExecutionData = executionData,
                                                 TransferRecords = transferRecords
                                             };
            return ExecuteList(joinDetails, options);
        }

        /// <summary>
        /// Executes the specified join details.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>A SmartObjectList.</returns>
        public SmartObjectList ExecuteList(JoinDetails joinDetails, string executionData, int pageNumber, int pageSize)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 ExecutionData = executionData,
                                                 PageNumber = pageNumber,
                                                 PageSize = pageSize
                                             };
            return ExecuteList(joinDetails, options);
        }

        #region Execute List CSV

        /// <summary>
        /// Executes the list SmartObject method and returns the results in a csv text string.
        /// </summary>
        /// <param name="smartObject">The SmartObject to execute.</param>
        /// <returns>A string representing the results of the list SmartObject method in csv format.</returns>
        public string ExecuteListCSV(SmartObject smartObject)
        {
            ExecuteListOptions options = new ExecuteListOptions();
            return ExecuteListCSV(smartObject, options);
        }

        /// <summary>
        /// Executes the list SmartObject method and returns the results in a csv text string.
        /// </summary>
        /// <param name="smartObject">The SmartObject to execute.</param>
        /// <param name="transferRecords">The Number of records to transfer.</param>
        /// <returns>A string representing the results of the list SmartObject method in csv format.</returns>
        public string ExecuteListCSV(SmartObject smartObject, int transferRecords)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 TransferRecords = transferRecords
                                             };
            return ExecuteListCSV(smartObject, options);
        }

        /// <summary>
        /// Executes the list SmartObject method and returns the results in a csv text string.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <returns>A string representing the results of the list SmartObject method in csv format.</returns>
        public string ExecuteListCSV(JoinDetails joinDetails, string executionData)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 ExecutionData = executionData
                                             };
            return ExecuteListCSV(joinDetails, options);
        }

        /// <summary>
        /// Executes the list SmartObject method and returns the results in a csv text string.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="options">Options for execution</param>
        /// <returns>A string representing the results of the list SmartObject method in csv format.</returns>
        public string ExecuteListCSV(JoinDetails joinDetails, ExecuteListOptions options)
        {
            ExecuteListReaderOptions readerOptions = ExecuteListReaderOptions.Convert(options);

            // The reader is disposed as soon as the CSV string is built. Closing it releases the
            // single-reader slot on this client.
            using (SmartObjectReader reader = this.ExecuteListReader(joinDetails, readerOptions))
            {
                return reader.GetCSV();
            }
        }

        /// <summary>
        /// Executes the list SmartObject method and returns the results in a csv text string.
        /// </summary>
        /// <param name="smartObject">The SmartObject to execute.</param>
        /// <param name="options">Options for execution</param>
        /// <returns>A string representing the results of the list SmartObject method in csv format.</returns>
        public string ExecuteListCSV(SmartObject smartObject, ExecuteListOptions options)
        {
            ExecuteListReaderOptions readerOptions = ExecuteListReaderOptions.Convert(options);

            using (SmartObjectReader reader = this.ExecuteListReader(smartObject, readerOptions))
            {
                return reader.GetCSV();
            }
        }


        /// <summary>
        /// Executes the list SmartObject method and returns the results in a csv text string.
        /// </summary>
        /// <param name="smartObject">The SmartObject to execute.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>A string representing the results of the list SmartObject method in csv format.</returns>
        public string ExecuteListCSV(SmartObject smartObject, int pageNumber, int pageSize)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 PageNumber = pageNumber,
                                                 PageSize = pageSize
                                             };
            return ExecuteListCSV(smartObject, options);
        }

        /// <summary>
        /// Executes the list SmartObject method and returns the results in a csv text string.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <param name="transferRecords">The transfer records.</param>
        /// <returns>A string representing the results of the list SmartObject method in csv format.</returns>
        public string ExecuteListCSV(JoinDetails joinDetails, string executionData, int transferRecords)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 ExecutionData = executionData,
                                                 TransferRecords = transferRecords
                                             };
            return ExecuteListCSV(joinDetails, options);
        }

        /// <summary>
        /// Executes the list SmartObject method and returns the results in a csv text string.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>A string representing the results of the list SmartObject method in csv format.</returns>
        public string ExecuteListCSV(JoinDetails joinDetails, string executionData, int pageNumber, int pageSize)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 ExecutionData = executionData,
                                                 PageNumber = pageNumber,
                                                 PageSize = pageSize
                                             };
            return ExecuteListCSV(joinDetails, options);
        }

        #endregion

        #region Execute List DataTable

        /// <summary>
        /// Executes the list SmartObject method and returns a DataTable object with the results.
        /// </summary>
        /// <param name="smartObject">The SmartObject to execute.</param>
        /// <returns>A DataTable object representing the results of the list SmartObject method.</returns>
        public DataTable ExecuteListDataTable(SmartObject smartObject)
        {
            ExecuteListOptions options = new ExecuteListOptions();
            return ExecuteListDataTable(smartObject, options);
        }

        /// <summary>
        /// Executes the list SmartObject method and returns a DataTable object with the results.
        /// </summary>
        /// <param name="smartObject">The SmartObject to execute.</param>
        /// <param name="transferRecords">The Number of records to transfer.</param>
        /// <returns>A DataTable object representing the results of the list SmartObject method.</returns>
        public DataTable ExecuteListDataTable(SmartObject smartObject, int transferRecords)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 TransferRecords = transferRecords
                                             };
            return ExecuteListDataTable(smartObject, options);
        }

        /// <summary>
        /// Executes the list SmartObject method and returns a DataTable object with the results.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <returns>A DataTable object representing the results of the list SmartObject method.</returns>
        public DataTable ExecuteListDataTable(JoinDetails joinDetails, string executionData)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 ExecutionData = executionData
                                             };
            return ExecuteListDataTable(joinDetails, options);
        }

        /// <summary>
        /// Executes the list SmartObject method and returns a DataTable object with the results.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="options">Options for execution</param>
        /// <returns>A DataTable object representing the results of the list SmartObject method.</returns>
        public DataTable ExecuteListDataTable(JoinDetails joinDetails, ExecuteListOptions options)
        {
            ExecuteListReaderOptions readerOptions = ExecuteListReaderOptions.Convert(options);

            using (SmartObjectReader reader = this.ExecuteListReader(joinDetails, readerOptions))
            {
                // The table is fully materialised before the reader is disposed, so the returned
                // table does not depend on the open reader.
                return reader.GetDataTable();
            }
        }

        /// <summary>
        /// Executes the list SmartObject method and returns a DataTable object with the results.
        /// </summary>
        /// <param name="smartObject">The SmartObject to execute.</param>
        /// <param name="options">Options for execution</param>
        /// <returns>A DataTable object representing the results of the list SmartObject method.</returns>
        public DataTable ExecuteListDataTable(SmartObject smartObject, ExecuteListOptions options)
        {
            ExecuteListReaderOptions readerOptions = ExecuteListReaderOptions.Convert(options);

            using (SmartObjectReader reader = this.ExecuteListReader(smartObject, readerOptions))
            {
                return reader.GetDataTable();
            }
        }

        /// <summary>
        /// Executes the list SmartObject method and returns a DataTable object with the results.
        /// </summary>
        /// <param name="smartObject">The SmartObject to execute.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>A DataTable object representing the results of the list SmartObject method.</returns>
        public DataTable ExecuteListDataTable(SmartObject smartObject, int pageNumber, int pageSize)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 PageNumber = pageNumber,
                                                 PageSize = pageSize
                                             };
            return ExecuteListDataTable(smartObject, options);
        }

        /// <summary>
        /// Executes the list SmartObject method and returns a DataTable object with the results.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <param name="transferRecords">The transfer records.</param>
        /// <returns>A DataTable object representing the results of the list SmartObject method.</returns>
        public DataTable ExecuteListDataTable(JoinDetails joinDetails, string executionData, int transferRecords)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 ExecutionData = executionData,
                                                 TransferRecords = transferRecords
                                             };
            return ExecuteListDataTable(joinDetails, options);
        }

        /// <summary>
        /// Executes the list SmartObject method and returns a DataTable object with the results.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>A DataTable object representing the results of the list SmartObject method.</returns>
        public DataTable ExecuteListDataTable(JoinDetails joinDetails, string executionData, int pageNumber, int pageSize)
        {
            ExecuteListOptions options = new ExecuteListOptions
                                             {
                                                 ExecutionData = executionData,
                                                 PageNumber = pageNumber,
                                                 PageSize = pageSize
                                             };
            return ExecuteListDataTable(joinDetails, options);
        }

        #endregion

        #region Execute List as Reader


        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="smartObject">SmartObject to execute.</param>
        /// <returns>A SmartObjectReader for the list SmartObject method.  Must use the SmartObjectReader.Read() method to begin reading the data.</returns>
        public SmartObjectReader ExecuteListReader(SmartObject smartObject)
        {
            ExecuteListReaderOptions options = new ExecuteListReaderOptions();
            return ExecuteListReader(smartObject, options);
        }

        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="joinDetails">The joinDetails to execute.</param>
        /// <returns>A SmartObjectReader for the list SmartObject method.  Must use the SmartObjectReader.Read() method to begin reading the data.</returns>
        public SmartObjectReader ExecuteListReader(JoinDetails joinDetails)
        {
            ExecuteListReaderOptions options = new ExecuteListReaderOptions();
            return ExecuteListReader(joinDetails, options);
        }

        /// <summary>
        /// Executes the specified list SmartObject method.
        /// </summary>
        /// <param name="smartObject">SmartObject to execute.</param>
        /// <param name="transferRecords">Number of records to transfer from the server to the client.</param>
        /// <returns>A SmartObjectReader for the list SmartObject method.  Must use the SmartObjectReader.Read() method to begin reading the data.</returns>
        public SmartObjectReader ExecuteListReader(SmartObject smartObject, Int32 transferRecords)
        {
            ExecuteListReaderOptions options = new ExecuteListReaderOptions
                                                   {
                                                       TransferRecords = transferRecords
                                                   };

            return ExecuteListReader(smartObject, options);
        }

        /// <summary>
        /// Executes the specified list SmartObject method.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <returns>A SmartObjectReader for the list SmartObject method.  Must use the SmartObjectReader.Read() method to begin reading the data.</returns>
        public SmartObjectReader ExecuteListReader(JoinDetails joinDetails, string executionData)
        {
            ExecuteListReaderOptions options = new ExecuteListReaderOptions
                                             {
                                                 ExecutionData = executionData
                                             };
            return ExecuteListReader(joinDetails, options);
        }

        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="smartObject">SmartObject to execute.</param>
        /// <param name="options">Options for execution</param>
        /// <returns>A SmartObjectReader for the list SmartObject method.  Must use the SmartObjectReader.Read() method to begin reading the data.</returns>
        public SmartObjectReader ExecuteListReader(SmartObject smartObject, ExecuteListReaderOptions options)
        {
            Dictionary<long, SmartProperty> properties;
            return this.GetSmartObjectReader(smartObject, options, out properties);
        }

        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="joinDetails">The joinDetails to execute.</param>
        /// <param name="options">Options for execution</param>
        /// <returns>A SmartObjectReader for the list SmartObject method.  Must use the SmartObjectReader.Read() method to begin reading the data.</returns>
        public SmartObjectReader ExecuteListReader(JoinDetails joinDetails, ExecuteListReaderOptions options)
        {
            // No out map is needed here. The join reader builds its own column layout from a
            // table.
            return GetSmartObjectReader(joinDetails.GetContainedSmartObjects().SmartObjectsList,
                          joinDetails.Serialize(),
                          GetJoinSmartObject(joinDetails),
                          options);
        }

        /// <summary>
        /// Executes the specified list SmartObject method. 
        /// </summary>
        /// <param name="smartObject">SmartObject to execute.</param>
        /// <param name="pageNumber">The page number to execute.</param>
        /// <param name="pageSize">The page size of the executed information.</param>
        /// <returns>A SmartObjectReader for the list SmartObject method.  Must use the SmartObjectReader.Read() method to begin reading the data.</returns>
        public SmartObjectReader ExecuteListReader(SmartObject smartObject, int pageNumber, int pageSize)
        {
            ExecuteListReaderOptions options = new ExecuteListReaderOptions
                                                   {
                                                       PageNumber = pageNumber,
                                                       PageSize = pageSize
                                                   };
            return ExecuteListReader(smartObject, options);
        }


        /// <summary>
        /// Executes the specified list SmartObject method.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <param name="transferRecords">The transfer records.</param>
        /// <returns>A SmartObjectReader for the list SmartObject method.  Must use the SmartObjectReader.Read() method to begin reading the data.</returns>
        public SmartObjectReader ExecuteListReader(JoinDetails joinDetails, string executionData, int transferRecords)
        {
            ExecuteListReaderOptions options = new ExecuteListReaderOptions
                                                   {
                                                       ExecutionData = executionData,
                                                       TransferRecords = transferRecords
                                                   };
            return ExecuteListReader(joinDetails, options);
        }

        /// <summary>
        /// Executes the specified list SmartObject method.
        /// </summary>
        /// <param name="joinDetails">The join details.</param>
        /// <param name="executionData">The execution data.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>A SmartObjectReader for the list SmartObject method.  Must use the SmartObjectReader.Read() method to begin reading the data.</returns>
        public SmartObjectReader ExecuteListReader(JoinDetails joinDetails, string executionData, int pageNumber, int pageSize)
        {
            ExecuteListReaderOptions options = new ExecuteListReaderOptions
                                                   {
                                                       ExecutionData = executionData,
                                                       PageNumber = pageNumber,
                                                       PageSize = pageSize
                                                   };
            return ExecuteListReader(joinDetails, options);
        }
        #endregion
        #endregion



        #region SQL Execution


        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <returns>A data table containing the results of the SQL execution.</returns>
        public DataTable ExecuteSQLQueryDataTable(string sqlString)
        {
            ExecuteSQLQueryOptions readerOptions = new ExecuteSQLQueryOptions();
            return this.ExecuteSQLQueryDataTable(sqlString, readerOptions, null);
        }

        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <param name="dbParameters">Parameters required for the execution of the SQL statement.</param>
        /// <returns>A data table containing the results of the SQL execution.</returns>
        public DataTable ExecuteSQLQueryDataTable(string sqlString, DbParameter[] dbParameters)
        {
            ExecuteSQLQueryOptions readerOptions = new ExecuteSQLQueryOptions();
            return this.ExecuteSQLQueryDataTable(sqlString, readerOptions, dbParameters);
        }

        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <param name="dbParameters">Parameters required for the execution of the SQL statement.</param>
        /// <param name="autoAlias">Boolean value indicating whether to automatically alias the return columns.</param>
        /// <returns>A data table containing the results of the SQL execution.</returns>
        public DataTable ExecuteSQLQueryDataTable(string sqlString, DbParameter[] dbParameters, bool autoAlias)
        {
            ExecuteSQLQueryOptions readerOptions = new ExecuteSQLQueryOptions { AutoAlias = autoAlias };
            return this.ExecuteSQLQueryDataTable(sqlString, readerOptions, dbParameters);
        }

        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <param name="options">The options.</param>
        /// <param name="dbParameters">Parameters required for the execution of the SQL statement.</param>
        /// <returns>A data table containing the results of the SQL execution.</returns>
        public DataTable ExecuteSQLQueryDataTable(string sqlString, ExecuteSQLQueryOptions options, DbParameter[] dbParameters)
        {
            // The options are converted to their reader form, and the reader is disposed once the
            // table has been built.
            ExecuteSQLQueryReaderOptions readerOptions = ExecuteSQLQueryReaderOptions.Convert(options);
            using (SmartObjectReader reader = this.ExecuteSQLQueryReader(sqlString, readerOptions, dbParameters))
            {
                return reader.GetDataTable();
            }
        }

        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <param name="dbParameters">Parameters required for the execution of the SQL statement.</param>
        /// <param name="autoAlias">Boolean value indicating whether to automatically alias the return columns.</param>
        /// <param name="startRecord">The Starting record for data retrieval.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>A data table containing the results of the SQL execution.</returns>
        public DataTable ExecuteSQLQueryDataTable(string sqlString, DbParameter[] dbParameters, bool autoAlias, int startRecord, int maxRecords)
        {
            ExecuteSQLQueryOptions readerOptions = new ExecuteSQLQueryOptions
                                                       {
                                                           AutoAlias = autoAlias,
                                                           StartRecord = startRecord,
                                                           MaxRecords = maxRecords
                                                       };
            return this.ExecuteSQLQueryDataTable(sqlString, readerOptions, dbParameters);
        }

        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <returns>A SmartObjectReader for the reading the results of the SQL query.  Must use the SmartObjectReader.Read() method to begin reading the data.  As well, the reader must be closed upon completion of reading the results of the sql query.</returns>
        public SmartObjectReader ExecuteSQLQueryReader(string sqlString)
        {
            ExecuteSQLQueryReaderOptions readerOptions = new ExecuteSQLQueryReaderOptions();
            return this.ExecuteSQLQueryReader(sqlString, readerOptions, null);
        }

        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <param name="dbParameters">Parameters required for the execution of the SQL statement.</param>
        /// <returns>A SmartObjectReader for the reading the results of the SQL query.  Must use the SmartObjectReader.Read() method to begin reading the data.  As well, the reader must be closed upon completion of reading the results of the sql query.</returns>
        public SmartObjectReader ExecuteSQLQueryReader(string sqlString, DbParameter[] dbParameters)
        {
            ExecuteSQLQueryReaderOptions readerOptions = new ExecuteSQLQueryReaderOptions();
            return this.ExecuteSQLQueryReader(sqlString, readerOptions, dbParameters);
        }

        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <param name="dbParameters">Parameters required for the execution of the SQL statement.</param>
        /// <param name="autoAlias">Boolean value indicating whether to automatically alias the return columns.</param>
        /// <returns>A SmartObjectReader for the reading the results of the SQL query.  Must use the SmartObjectReader.Read() method to begin reading the data.  As well, the reader must be closed upon completion of reading the results of the sql query.</returns>
        public SmartObjectReader ExecuteSQLQueryReader(string sqlString, DbParameter[] dbParameters, bool autoAlias)
        {
            ExecuteSQLQueryReaderOptions readerOptions = new ExecuteSQLQueryReaderOptions { AutoAlias = autoAlias };
            return this.ExecuteSQLQueryReader(sqlString, readerOptions, dbParameters);
        }

        /// <summary>
        /// Executes the SQL query with the given options and no parameters (the reporting handlers' paged reads).
        /// </summary>
        public SmartObjectReader ExecuteSQLQueryReader(string sqlString, ExecuteSQLQueryReaderOptions options)
        {
            return this.ExecuteSQLQueryReader(sqlString, options, null);
        }

        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <param name="options">Options for SQL Execution</param>
        /// <param name="dbParameters">Parameters required for the execution of the SQL statement.</param>
        /// <returns>A SmartObjectReader for the reading the results of the SQL query.  Must use the SmartObjectReader.Read() method to begin reading the data.  As well, the reader must be closed upon completion of reading the results of the sql query.</returns>
        public SmartObjectReader ExecuteSQLQueryReader(string sqlString, ExecuteSQLQueryReaderOptions options, DbParameter[] dbParameters)
        {
            this.CheckReader();
            // The lock serialises the whole exchange with the server and the building of the
            // reader, so two threads cannot interleave their requests on the shared session.
            lock (this._lock)
            {
                List<SmartObjectSQLParameter> sqlParameterList = new List<SmartObjectSQLParameter>();
                // A null parameter array is sent as an empty list, so the server always receives a
                // list object.
                if (dbParameters != null)
                {
                    foreach (DbParameter dbParameter in dbParameters)
                    {
                        SmartObjectSQLParameter sqlParameter = new SmartObjectSQLParameter(dbParameter);
                        sqlParameterList.Add(sqlParameter);
                    }
                }
                // The reply layout is: success flag, column count, transfer records, start record,
                // total record count, then for each column a name followed by a type name, and
                // finally the row package. An error reply carries only the flag and the error XML.
                ArchiveX ax = this.ExecuteSQLQuery(sqlString, sqlParameterList, options);
                if (!ax.GetBool())
                {
                    throw new SmartObjectException(GetExceptionData(ax.GetString()));
                }
                // Despite the variable name, this value is the number of columns in the result.
                // The loop below reads one name and type pair per column.
                int numberOfRecords = ax.GetInt32();
                int transferRecords = ax.GetInt32();
                int startRecord = ax.GetInt32();
                int totalRecordCount = ax.GetInt32();
                DataTable schemaTable = new DataTable();
                for (int i = 0; i < numberOfRecords; i++)
                {
                    //check for duplicate columns - if a duplicate is found concatenate a number on the column name but this will not effect the aliasing.
                    string tempColumnName = ax.GetString();
                    string columnName;
                    // Duplicate column names get a numeric suffix so DataTable.Add will accept
                    // them. For example "Id", "Id" and "Id" become "Id", "Id1" and "Id2". The next
                    // suffix is chosen only if the name it produces is free, so it also skips
                    // suffixed names the server already sent.
                    if (schemaTable.Columns.Contains(tempColumnName))
                    {
                        int columnIndex = 1;
                        do
                        {
                            columnName = tempColumnName + columnIndex.ToString();
                            columnIndex++;
                        }
                        while (schemaTable.Columns.Contains(columnName));
                    }
                    else
                    {
                        columnName = tempColumnName;
                    }
                    string dataType = ax.GetString();

                    // The type name comes from the server. Type.GetType returns null for a name it
                    // cannot resolve, and Columns.Add then creates a string column.
                    schemaTable.Columns.Add(columnName, Type.GetType(dataType));
                }
                // This fixed name is given to every SQL result table.
                schemaTable.TableName = "ADO.Net Provider Results";

                byte[] pkgData = ax.GetByteArray();

                // The SQL reader gets the schema table and the total record count, so callers can
                // page without knowing the column types in advance.
                SmartObjectReader soReader = new SmartObjectReader(schemaTable, pkgData, transferRecords, startRecord, totalRecordCount, this);
                return this.CreateActiveReader(soReader);
            }
        }

        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <param name="dbParameters">Parameters required for the execution of the SQL statement.</param>
        /// <param name="autoAlias">Boolean value indicating whether to automatically alias the return columns.</param>
        /// <param name="transferRecords">Number of records to transfer from the server to the client.</param>
        /// <returns>A SmartObjectReader for the reading the results of the SQL query.  Must use the SmartObjectReader.Read() method to begin reading the data.  As well, the reader must be closed upon completion of reading the results of the sql query.</returns>
        public SmartObjectReader ExecuteSQLQueryReader(string sqlString, DbParameter[] dbParameters, bool autoAlias, int transferRecords)
        {
            ExecuteSQLQueryReaderOptions readerOptions = new ExecuteSQLQueryReaderOptions { AutoAlias = autoAlias, TransferRecords = transferRecords };
            return this.ExecuteSQLQueryReader(sqlString, readerOptions, dbParameters);
        }

        /// <summary>
        /// Executes the SQL query. This SQL query must be a SELECT statement
        /// </summary>
        /// <param name="sqlString">SQL statement containing the code to be executed.</param>
        /// <param name="dbParameters">Parameters required for the execution of the SQL statement.</param>
        /// <param name="autoAlias">Boolean value indicating whether to automatically alias the return columns.</param>
        /// <param name="transferRecords">Number of records to transfer from the server to the client.</param>
        /// <param name="startRecord">The starting record.</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>A SmartObjectReader for the reading the results of the SQL query.  Must use the SmartObjectReader.Read() method to begin reading the data.  As well, the reader must be closed upon completion of reading the results of the sql query.</returns>
        public SmartObjectReader ExecuteSQLQueryReader(string sqlString, DbParameter[] dbParameters, bool autoAlias, int transferRecords, int startRecord, int maxRecords)
        {
            ExecuteSQLQueryReaderOptions readerOptions = new ExecuteSQLQueryReaderOptions
                                                             {
                                                                 AutoAlias = autoAlias,
                                                                 TransferRecords = transferRecords,
                                                                 StartRecord = startRecord,
                                                                 MaxRecords = maxRecords
                                                             };
            return this.ExecuteSQLQueryReader(sqlString, readerOptions, dbParameters);
        }
        #endregion

        #region Utility Functions
        public static SmartObjectExceptionDataCollection GetExceptionData(string returnVal)
        {
            XmlDocument returnDoc = new XmlDocument();
            // Setting XmlResolver to null stops the parser from fetching external entities or DTDs
            // named in the server XML.
            returnDoc.XmlResolver = null;
            returnDoc.LoadXml(returnVal);

            SmartObjectExceptionDataCollection exceptionDataCollection = new SmartObjectExceptionDataCollection();
            // An error reply has the form brokerpackage/result with successful="false". Any other
            // reply shape produces no entries.
            XmlNode exceptionNode = returnDoc.SelectSingleNode("brokerpackage/result");

            //The exception node may actually be a message node because of 
            //the fact we don't know initially whether an exception has been thrown in the package.
            //So, we are cool if we find a result node.
            if (exceptionNode != null && exceptionNode.Attributes["successful"].Value.ToLowerInvariant() == "false")
            {
                XmlNodeList serviceInstanceNodeList = exceptionNode.SelectNodes("./serviceinstances/serviceinstance");
                foreach (XmlNode serviceInstanceNode in serviceInstanceNodeList)
                {
                    string serviceInstanceName = serviceInstanceNode.Attributes["name"].Value;
                    string serviceInstanceGuid = serviceInstanceNode.Attributes["guid"].Value;

                    XmlNodeList messageList = serviceInstanceNode.SelectNodes("./messages/message");
                    foreach (XmlNode message in messageList)
                    {
                        string messageText = GetMessageFromXmlNode(message);
                        // Severity must match a SeverityType name, ignoring case, or Enum.Parse
                        // throws.
                        string exceptionSeverity = message.Attributes["severity"].Value;

                        // Message entries carry an empty inner message. Only server exceptions
                        // below fill in the inner message.
                        SmartObjectExceptionData messageData = new SmartObjectExceptionData(serviceInstanceName,
                                                                                   serviceInstanceGuid,
                                                                                   messageText,
                                                                                   "",
                                                                                   (SeverityType)Enum.Parse(typeof(SeverityType), exceptionSeverity, true));
                        exceptionDataCollection.Add(messageData);
                    }

                    //Get the server exceptions.
                    XmlNode serverExceptionNode = serviceInstanceNode.SelectSingleNode("./exception");

                    if (serverExceptionNode != null)
                    {
                        // A server exception takes its text from its first message and its inner
                        // text from the innerexception node. It is always recorded with Error
                        // severity.
                        string serverExMessage = GetMessageFromXmlNode(serverExceptionNode.SelectSingleNode("./messages/message"));
                        string serverInnerExMessage = String.Empty;

                        XmlNode serverInnerExceptionNode = serverExceptionNode.SelectSingleNode("./messages/innerexception");

                        if (serverInnerExceptionNode != null)
                        {
                            serverInnerExMessage = GetMessageFromXmlNode(serverInnerExceptionNode);
                        }
                        SmartObjectExceptionData exceptionData = new SmartObjectExceptionData(serviceInstanceName, serviceInstanceGuid,
                                                                serverExMessage, serverInnerExMessage, SeverityType.Error);
                        exceptionDataCollection.Add(exceptionData);
                    }
                }
            }

            // When nothing was found, the method returns null rather than an empty collection.
            // Callers pass the result straight to SmartObjectException, so that exception may
            // receive null.
            if (exceptionDataCollection.Count > 0)
            {
                return exceptionDataCollection;
            }
            return null;
        }

        /// <summary>
        /// Retrieves the number of records affected by executing the list method.
        /// </summary>
        /// <param name="smartObject">The method to execute</param>
        /// <returns>Number of records affected by executing the list method</returns>
        public int GetNumberOfRecords(SmartObject smartObject)
        {
            smartObject.Validate(true);
            ArchiveX ax = new ArchiveX();
            ax.AddVersion(CURRENTVERSION);
            // This header matches the single-object list request exactly: version, a count of 1,
            // the runtime data, and a null join slot. The server parses both requests with the
            // same layout.
            ax.AddInt64(1);//JoinDetails is null

            smartObject.SetRuntimeData(ax);

            ax.AddString(null);//Execution data is null

            return GetNumberOfRecords(ax);
        }


        /// <summary>
        /// Retrieves the number of records affected by executing the list method.
        /// </summary>
        /// <param name="joinDetails">The method to execute</param>
        /// <returns>Number of records affected by executing the list method</returns>
        public int GetNumberOfRecords(JoinDetails joinDetails)
        {
            ArchiveX ax = new ArchiveX();
            ax.AddVersion(CURRENTVERSION);
            SmartObjectCollection smartObjects = joinDetails.GetContainedSmartObjects().SmartObjectsList;
            // The count tells the server how many runtime blocks come before the serialized join.
            ax.AddInt64(smartObjects.Count);
            foreach (SmartObject smartObject in smartObjects)
            {
                // Every contained SmartObject is validated before its runtime data is written, so
                // an invalid one throws before anything is sent.
                smartObject.Validate(true);
                smartObject.SetRuntimeData(ax);
            }

            ax.AddString(joinDetails.Serialize());
            return GetNumberOfRecords(ax);
        }

        /// <summary>
        /// Retrieves the SmartObject with the corresponding system name.
        /// </summary>
        /// <param name="systemName">SmartObject System Name</param>
        /// <returns>The SmartObject with the corresponding system name.</returns>
        public SmartObject GetSmartObject(string systemName)
        {
            if (string.IsNullOrEmpty(systemName))
            {
                throw new Exception(Resources.ErrorSystemNameNotNullOrEmpty);
            }

            // The cache is consulted only when caching is on. A cached hit is returned as the same
            // instance, so changes a caller makes to it are seen by every later lookup.
            if (_useSmartObjectCaching)
            {
                SmartObject checkedoutSO = this._socache[systemName];
                if (checkedoutSO != null)
                {
                    return checkedoutSO;
                }
            }

            // The client version travels with every fetch so the server can send the definition in
            // a layout that LoadInstance understands for CURRENTSMOVERSION.
            object[] myParams = new object[] { systemName, CURRENTSMOVERSION };
            byte[] smoInstance = (byte[])this.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObject", myParams);

            // A null reply means the server found no such SmartObject. It is reported as
            // SmartObjectNotFoundException rather than as a general error.
            if (smoInstance != null)
            {
                ArchiveX ax = new ArchiveX(smoInstance);
                SmartObject smo = new SmartObject();
                smo.LoadInstance(ax, CURRENTSMOVERSION);
                // Only definitions fetched while caching is on are stored. A cached entry lasts
                // until the cache itself is cleared.
                if (_useSmartObjectCaching)
                {
                    this._socache.Add(smo);
                }
                return smo;
            }
            else
            {
                throw new SmartObjectNotFoundException(String.Format(Resources.ErrorSmartObjectNotFound, systemName));
            }
        }

        /// <summary>
        /// Retrieves the SmartObject with the corresponding System GUID.
        /// </summary>
        /// <param name="guid">SmartObject System GUID</param>
        /// <returns>The SmartObject with the corresponding system guid.</returns>
        public SmartObject GetSmartObject(Guid guid)
        {
            // Guid.Empty is rejected up front, the same way a null or empty name is rejected.
            if (guid == Guid.Empty)
            {
                throw new Exception(Resources.ErrorSystemGuidNotNullOrEmpty);
            }

            if (_useSmartObjectCaching)
            {
                SmartObject checkedoutSO = this._socache[guid];
                if (checkedoutSO != null)
                {
                    return checkedoutSO;
                }
            }

            object[] myparams = new object[] { guid, CURRENTSMOVERSION };
            byte[] smoInstance = (byte[])this.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObject", myparams);

            if (smoInstance != null)
            {
                SmartObject smo = new SmartObject();
                ArchiveX ax = new ArchiveX(smoInstance);
                smo.LoadInstance(ax, CURRENTSMOVERSION);
                if (_useSmartObjectCaching)
                {
                    this._socache.Add(smo);
                }
                return smo;
            }
            else
            {
                throw new SmartObjectNotFoundException(String.Format(Resources.ErrorSmartObjectNotFound, guid.ToString()));
            }
        }

        /// <summary>
        /// Retrieves a version of the SmartObject with the corresponding system name. 
        /// If an incorrect one is passed, the latest version of the SmartObject Definition 
        /// is returned.
        /// </summary>
        /// <param name="sysname">SmartObject System Name</param>
        /// <param name="version">SmartObject version</param>
        /// <returns>The SmartObject with the corresponding system name and version.</returns>
        public SmartObject GetSmartObject(string sysname, long version)
        {
            if (string.IsNullOrEmpty(sysname))
            {
                throw new Exception(Resources.ErrorSystemNameNotNullOrEmpty);
            }

            // Versioned fetches skip the cache in both directions. They never read from it and
            // never add to it.
            object[] myParams = new object[] { sysname, version, CURRENTSMOVERSION };
            byte[] smoInstance = (byte[])this.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObject", myParams);

            if (smoInstance != null)
            {
                ArchiveX ax = new ArchiveX(smoInstance);
                SmartObject smo = new SmartObject();
                smo.LoadInstance(ax, CURRENTSMOVERSION);
                return smo;
            }
            else
            {
                throw new SmartObjectNotFoundException(String.Format(Resources.ErrorSmartObjectNotFoundVersion, sysname, version.ToString()));
            }
        }

        /// <summary>
        /// Retrieves a version of the SmartObject with the corresponding System GUID and version. 
        /// If an incorrect one is passed, the latest version of the SmartObject Definition 
        /// is returned.
        /// </summary>
        /// <param name="guid">SmartObject System guid</param>
        /// <param name="version">SmartObject version</param>
        /// <returns>The SmartObject with the corresponding system guid and version.</returns>
        public SmartObject GetSmartObject(Guid guid, long version)
        {
            if (guid == Guid.Empty)
            {
                throw new Exception(Resources.ErrorSystemGuidNotNullOrEmpty);
            }

            object[] myParams = new object[] { guid, version, CURRENTSMOVERSION };
            byte[] smoInstance = (byte[])this.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObject", myParams);

            if (smoInstance != null)
            {
                ArchiveX ax = new ArchiveX(smoInstance);
                SmartObject smo = new SmartObject();
                smo.LoadInstance(ax, CURRENTSMOVERSION);
                return smo;
            }
            else
            {
                throw new SmartObjectNotFoundException(String.Format(Resources.ErrorSmartObjectNotFoundVersion, guid.ToString(), version.ToString()));
            }
        }

        /// <summary>
        /// Gets the SmartObject Instance from the definition schema (an actual smartobject xml file).
        /// </summary>
        /// <param name="smartObjectDefinitionSchema">SmartObject definition schema.</param>
        /// <returns>SmartObject based on the definition passed.</returns>
        public SmartObject GetSmartObjectFromDefinition(string smartObjectDefinitionSchema)
        {
            try
            {
                SmartObjectXmlHelper xmlHelper = new SmartObjectXmlHelper();
                string definition = xmlHelper.GetSmartObjectInstanceDefinition(smartObjectDefinitionSchema);
                SmartObject smartObject = new SmartObject();
                smartObject.LoadDefinition(definition);
                return smartObject;
            }
            catch (Exception ex)
            {
                throw new Exception(Resources.ErrorSoDefXmlSchemaInvalid, ex);
            }
        }

        /// <summary>
        /// Retrieves a locally persisted XML instance of a SmartObject and reconstructs 
        /// it using its loading mechanism.
        /// </summary>
        /// <param name="definition">SmartObject instance expressed in XML format.</param>
        /// <returns>A SmartObject equal to the input xml.</returns>
        public SmartObject GetSmartObjectInstance(string definition)
        {
            SmartObject SO = new SmartObject();
            SO.LoadDefinition(definition);
            return SO;
        }

        /// <summary>
        /// Retrieves multiple SmartObjects related to the array containing SmartObjects sysnames.
        /// Note:  This method will return only SmartObjects that currently exist on the server.
        /// </summary>
        /// <param name="sysnames">Array containing SmartObject system names.</param>
        /// <returns>One or more SmartObjects related to the input list of systems names.</returns>
        public SmartObject[] GetSmartObjects(string[] sysnames)
        {
            // An empty array throws, and so does a null one, when Length is read.
            if (sysnames.Length < 1)
            {
                throw new Exception(Resources.ErrorSystemNameNotNullOrEmpty);
            }

            // Cached hits are added first and server results after them, so the order of the
            // output does not follow the order of the input names.
            List<SmartObject> results = new List<SmartObject>(sysnames.Length);
            if (_useSmartObjectCaching)
            {
                List<string> sysNamesToQuery = new List<string>(sysnames.Length);

                foreach (string sysName in sysnames)
                {
                    SmartObject checkedoutSO = null;
                    if (_useSmartObjectCaching)
                    {
                        checkedoutSO = this._socache[sysName];
                    }
                    if (checkedoutSO == null)
                    {
                        sysNamesToQuery.Add(sysName);
                    }
                    else
                    {
                        results.Add(checkedoutSO);
                    }
                }
                // Only names missing from the cache go to the server. If all of them were cached,
                // the remote call is skipped.
                sysnames = sysNamesToQuery.ToArray();
            }

            if (sysnames.Length > 0)
            {
                object[] myParams = new object[] { sysnames, CURRENTSMOVERSION };
                byte[] smoList = null;

                try
                {
                    smoList = (byte[])this.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetDiscoveredSmartObjects", myParams);
                }
                catch (Exception ex)
                {
                    // The error is wrapped, keeping its message and setting the original as the
                    // inner exception.
                    throw new Exception(ex.Message, ex);
                }

                if (smoList != null)
                {
                    ArchiveX ax = new ArchiveX(smoList);
                    // The reply starts with an Int64 count followed by that many instances back to
                    // back. The count can be lower than the number asked for, because unknown
                    // names are left out.
                    long count = ax.GetInt64();
                    for (int i = 0; i < count; i++)
                    {
                        SmartObject smo = new SmartObject();
                        smo.LoadInstance(ax, CURRENTSMOVERSION);
                        if (_useSmartObjectCaching)
                        {
                            this._socache.Add(smo);
                        }
                        results.Add(smo);
                    }
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Retrieves multiple SmartObjects based on the array containing SmartObject System Guids.
        /// Note:  This method will return only those guids that currently exist on the server.
        /// </summary>
        /// <param name="guids">Array containing SmartObject System guids.</param>
        /// <returns>One or more SmartObjects related to the input list of system guids.</returns>
        public SmartObject[] GetSmartObjects(Guid[] guids)
        {
            if (guids.Length < 1)
            {
                throw new Exception(Resources.ErrorSystemGuidNotNullOrEmpty);
            }

            List<SmartObject> results = new List<SmartObject>(guids.Length);
            // GUID lookups follow the same split between cache and server as the name overload.
            if (_useSmartObjectCaching)
            {
                List<Guid> guidsToQuery = new List<Guid>(guids.Length);

                foreach (Guid guid in guids)
                {
                    SmartObject checkedoutSO = null;
                    if (_useSmartObjectCaching)
                    {
                        checkedoutSO = this._socache[guid];
                    }
                    if (checkedoutSO == null)
                    {
                        guidsToQuery.Add(guid);
                    }
                    else
                    {
                        results.Add(checkedoutSO);
                    }
                }
                guids = guidsToQuery.ToArray();
            }

            if (guids.Length > 0)
            {
                object[] myParams = new object[] { guids, CURRENTSMOVERSION };
                byte[] smoList = null;

                try
                {
                    smoList = (byte[])this.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetDiscoveredSmartObjects", myParams);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }

                if (smoList != null)
                {
                    ArchiveX ax = new ArchiveX(smoList);
                    long count = ax.GetInt64();
                    for (int i = 0; i < count; i++)
                    {
                        SmartObject smo = new SmartObject();
                        smo.LoadInstance(ax, CURRENTSMOVERSION);
                        if (_useSmartObjectCaching)
                        {
                            this._socache.Add(smo);
                        }
                        results.Add(smo);
                    }
                }
            }

            return results.ToArray();
        }


        public int GetCheckSum()
        {
            // The result is cast straight to int, so the server must return a boxed Int32.
            return (int)this.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetCheckSum", null, null);
        }
        /// <summary>
        /// Unloads the underlying SmartObject logic.
        /// This call is usually used for debugging.
        /// </summary>
        internal void UnloadServer()
        {
            // Unload is available only inside this assembly.
            this.RemoteSessionCall(SERVERQUALIFIEDNAME, "Unload", null);
        }
        #endregion
        #endregion Public Functions

        #region Private Members

        #region Backing Methods To Wrapper Calls
        /// <summary>
        /// The flag is raised only for a reader that is still open. A reader that closed itself
        /// right away, for example after an empty result, leaves the client free for the next call.
        /// </summary>
        private SmartObjectReader CreateActiveReader(SmartObjectReader smoReader)
        {
            if (smoReader != null && !smoReader.IsClosed)
            {
                this._hasActiveReader = true;
            }
            return smoReader;
        }

        private ArchiveX ExecuteInstance(ArchiveX ax, byte[] insertTable)
        {
            object[] myParams;
            if (insertTable == null)
            {
                // The table argument is left out entirely when there is no input table, so the
                // server can tell a single scalar call from a bulk one by the parameter count.
                myParams = new object[1];
            }
            else
            {
                myParams = new object[2];
                myParams[1] = insertTable;
            }
            myParams[0] = ax.Buffer;

            // The server reply is wrapped in an archive that the callers read field by field.
            return new ArchiveX((byte[])RemoteSessionCall(SERVERQUALIFIEDNAME, "ExecuteInstance", myParams));
        }

        private ArchiveX ExecuteList(ArchiveX ax, ExecuteListReaderOptions options)
        {
            // Options travel as a separate archive. Update finalises its buffer before it is read.
            ArchiveX options_ax = new ArchiveX();
            options.Save(options_ax);
            options_ax.Update();

            object[] myParams = new object[2];
            myParams[0] = ax.Buffer;
            myParams[1] = options_ax.Buffer;
            return new ArchiveX((byte[])RemoteSessionCall(SERVERQUALIFIEDNAME, "ExecuteList", myParams));
        }

        /// <summary>
        /// Executes the scalar method.
        /// </summary>
        /// <param name="smartObject">The SmartObject to execute.</param>
        /// <param name="inputTable">The input table.</param>
        /// <returns></returns>
        private SmartObject ExecuteScalar(SmartObject smartObject, DataTable inputTable)
        {
            if (inputTable == null)
            {
                //Scalar method without input table
                smartObject.Validate(false);
            }
            else
            {
                smartObject.Validate(inputTable);
                // An empty input table returns the SmartObject unchanged without contacting the
                // server. Validation has still run first, so a schema mismatch still throws.
                if (inputTable.Rows.Count == 0)
                {
                    return smartObject;
                }
            }
            // ExecutionData is saved here and restored after GetRuntimeData, because loading the
            // returned runtime data can overwrite it.
            string executionData = smartObject.ExecutionData;


            ArchiveX ax = new ArchiveX();
            ax.AddVersion(CURRENTVERSION);
            ax.AddInt64(1);//JoinDetails is null

            smartObject.SetRuntimeData(ax);

            ax.AddString(null);//Execution data is null
            ArchiveX returnValue;

            if (inputTable != null)
            {
                ArchiveX tableAx = new ArchiveX();
                using (MemoryStream soServerTableStream = new MemoryStream())
                {
                    // The using block disposes the caller's DataTable once it is sent, so callers
                    // must not use the table after a bulk execute.
                    using (inputTable)
                    {
                        // The GZip stream must be disposed before the buffer is read. Disposing
                        // writes the final compressed block, and without it the server would
                        // receive a truncated archive.
                        using (GZipStream stream = new GZipStream(soServerTableStream, CompressionMode.Compress))
                        {
                            XmlSerializer XMLSerializer = new XmlSerializer(typeof(DataTable));
                            XMLSerializer.Serialize(stream, inputTable);
                        }
                        // GetBuffer returns the stream's whole internal array, which can be longer
                        // than the bytes actually written.
                        tableAx.AddByteArray(soServerTableStream.GetBuffer());
                        returnValue = ExecuteInstance(ax, tableAx.Buffer);
                    }
                }
            }
            else
            {
                returnValue = ExecuteInstance(ax, null);
            }
            // The first flag is success. On failure the next field is the error XML.
            if (!returnValue.GetBool())
            {
                throw new SmartObjectException(GetExceptionData(returnValue.GetString()));
            }

            // The second flag must be true for a scalar result. A false value means the package
            // does not hold single-row output.
            if (!returnValue.GetBool())
            {
                throw new Exception(Resources.ErrorInvalidPackageFromServerScalar);
            }
            // Records affected and transfer records are read only to step past them, so that
            // GetRuntimeData starts at the output values.
            returnValue.GetInt64();//RecordsAffected
            returnValue.GetInt32();//transferRecords. ignored.
            smartObject.GetRuntimeData(returnValue);
            smartObject.ExecutionData = executionData;
            return smartObject;
        }

        private ArchiveX ExecuteSQLQuery(string sqlString, List<SmartObjectSQLParameter> sqlParameterList, ExecuteSQLQueryReaderOptions options)
        {
            // The options archive is finalised with Update before its buffer is sent, in the same
            // way as the list options.
            ArchiveX options_ax = new ArchiveX();
            options.Save(options_ax);
            options_ax.Update();
            object[] myParams = new object[3];
            myParams[0] = sqlString;
            myParams[1] = options_ax.Buffer;
            // The parameters are passed as a list of wrapper objects, so they must be serialisable
            // by the remote call layer.
            myParams[2] = sqlParameterList;
            return new ArchiveX((byte[])RemoteSessionCall(SERVERQUALIFIEDNAME, "ExecuteSQLQuery", myParams));
        }

        private int GetNumberOfRecords(ArchiveX ax)
        {
            // A count query uses the same session as a reader, so it is refused while a reader is
            // open.
            this.CheckReader();
            object[] myParams = new object[1];
            myParams[0] = ax.Buffer;
            int recordsAffected = (int)this.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetNumberOfRecords", myParams);
            return recordsAffected;
        }

        #endregion
        #region Obtain Information From Backend Functions
        /// <summary>
        /// Gets the SO reader.
        /// </summary>
        /// <param name="smartObject">The SmartObject.</param>
        /// <param name="options">The options</param>
        /// <param name="propertyReference">The returned property reference..</param>
        /// <returns></returns>
        private SmartObjectReader GetSmartObjectReader(SmartObject smartObject, ExecuteListReaderOptions options, out Dictionary<long, SmartProperty> propertyReference)
        {
            // CheckReader runs before the lock is taken. Only one reader may be open per client at
            // a time, because the server keeps a single result set per session that
            // ReturnResultsText pages through.
            this.CheckReader();
            lock (this._lock)
            {
                smartObject.Validate(true);

                ArchiveX ax = new ArchiveX();
                ax.AddVersion(CURRENTVERSION);
                // A count of 1 means a single SmartObject block with no join. The null string
                // written after the runtime data fills the slot where a join definition would
                // otherwise go.
                ax.AddInt64(1);//JoinDetails is null

                smartObject.SetRuntimeData(ax);

                ax.AddString(null);//Execution data is null
                ArchiveX returnValue = this.ExecuteList(ax, options);
                // The request archive is dropped as soon as it has been sent, so its buffer can be
                // collected while the response is parsed.
                ax = null;
                if (!returnValue.GetBool())
                {
                    SmartObjectExceptionDataCollection exceptions = GetExceptionData(returnValue.GetString());
                    returnValue = null;
                    throw new SmartObjectException(exceptions);
                }

                if (!returnValue.GetBool())
                {
                    throw new Exception(Resources.ErrorInvalidMethodTypeScalar);
                }

                // The fields below are read in the exact order the server writes them: success
                // flag, method-type flag, records affected (Int64), transfer records (Int32),
                // property count (Int64), property names, start record (Int32), then the row
                // package. Reading them out of order misaligns every later field.
                int recordsAffected = (int)returnValue.GetInt64();
                int transferRecords = returnValue.GetInt32();

                long numberOfProperties = returnValue.GetInt64();
                propertyReference = new Dictionary<long, SmartProperty>();
                // Each server name is resolved through the caller's SmartObject, so the name must
                // exist on it. Key i is the column position in the row package.
                for (int i = 0; i < numberOfProperties; i++)
                {
                    string serverPropertyName = returnValue.GetString();
                    SmartProperty wrapperProperty = smartObject.Properties[serverPropertyName];
                    propertyReference.Add(i, wrapperProperty);
                }

                int startRecord = returnValue.GetInt32();

                byte[] pkgData = returnValue.GetByteArray();
                // The reader takes this client so that closing it can clear the active-reader flag
                // through ResetReader. Until that happens, every call that runs CheckReader
                // throws.
                SmartObjectReader reader = new SmartObjectReader(propertyReference, smartObject.Metadata.DisplayName, pkgData, recordsAffected, transferRecords, startRecord, this);
                return this.CreateActiveReader(reader);
            }
        }

        /// <summary>
        /// Gets the SO reader.
        /// </summary>
        /// <param name="smartObjects">The SmartObject list.</param>
        /// <param name="joins">The joins.</param>
        /// <param name="clonedSmartObject">The cloned SmartObject.</param>
        /// <param name="options">The options</param>
        /// <returns></returns>
        private SmartObjectReader GetSmartObjectReader(SmartObjectCollection smartObjects, string joins, SmartObject clonedSmartObject, ExecuteListReaderOptions options)
        {
            Dictionary<long, SmartProperty> dummyProps;
            return this.GetSmartObjectReader(smartObjects, joins, clonedSmartObject, options, out dummyProps);
        }


        /// <summary>
        /// Gets the SO reader.
        /// </summary>
        /// <param name="smartObjects">The SmartObject list.</param>
        /// <param name="joins">The joins.</param>
        /// <param name="clonedSmartObject">The cloned SmartObject.</param>
        /// <param name="options">The options</param>
        /// <param name="properties">The returned properties</param>
        /// <returns></returns>
        private SmartObjectReader GetSmartObjectReader(SmartObjectCollection smartObjects, string joins, SmartObject clonedSmartObject, ExecuteListReaderOptions options, out Dictionary<long, SmartProperty> properties)
        {
            // The open-reader check runs before the request is built, so a second list call fails
            // fast without sending anything to the server.
            this.CheckReader();
            lock (this._lock)
            {
                ArchiveX ax = new ArchiveX();
                ax.AddVersion(CURRENTVERSION);
                // The header holds the version and then the number of SmartObject runtime blocks.
                // The server reads exactly this many blocks before the join string, so the count
                // must equal the number of SetRuntimeData calls below.
                ax.AddInt64(smartObjects.Count);

                foreach (SmartObject smartObject in smartObjects)
                {
                    smartObject.Validate(true);
                    smartObject.SetRuntimeData(ax);
                }

                // The join definition follows the runtime blocks. The single-object path writes
                // null here in the same slot.
                ax.AddString(joins);
                ArchiveX returnValue = this.ExecuteList(ax, options);

                if (!returnValue.GetBool())
                {
                    throw new SmartObjectException(GetExceptionData(returnValue.GetString()));
                }
                if (returnValue.GetBool())
                {
                    throw new Exception(Resources.ErrorInvalidPackageFromServerJoin);
                }

                int recordsAffected = (int)returnValue.GetInt64();
                int transferRecords = returnValue.GetInt32();

                // The property list fixes the column order for every row that follows. Key i is
                // the position of the i-th name the server sent, and both the reader and
                // GetJoinedRuntimeDataList look values up by that position.
                long numberOfProperties = returnValue.GetInt64();
                properties = new Dictionary<long, SmartProperty>();
                for (long i = 0; i < numberOfProperties; i++)
                {
                    string serverPropertyName = returnValue.GetString();
                    string joinedSmartObjectName = returnValue.GetString();
                    string resultName = returnValue.GetString();

                    SmartProperty wrapperProperty;

                    // A property belongs to a joined SmartObject only when the server names a
                    // joined object and its result name differs from the root's. Anything else
                    // resolves against the root clone, including properties that come back with an
                    // empty joined name.
                    if (!String.IsNullOrEmpty(joinedSmartObjectName) && resultName != clonedSmartObject.ResultName)
                    {
                        // The lookup is by result name, and passing true asks the collection for
                        // the entry matching that result name. The result name is then written
                        // back onto the matched SmartObject so later steps can find it by the same
                        // key.
                        SmartObject smartObj = smartObjects[resultName, true];
                        smartObj.ResultName = resultName;
                        wrapperProperty = smartObj.Properties[serverPropertyName];
                        // The property is cloned before its join fields are set. The SmartObject
                        // stored in the collection then keeps its own ResultName and join values,
                        // so the same property can appear under several result names.
                        wrapperProperty = wrapperProperty.Clone();
                        wrapperProperty.JoinedSmartObjectName = joinedSmartObjectName;
                        wrapperProperty.JoinedSmartObjectGuid = smartObj.Guid.ToString();
                        wrapperProperty.ResultName = resultName;
                        clonedSmartObject.JoinedProperties.Add(wrapperProperty);
                    }
                    else
                    {
                        // This property is shared with the root clone rather than copied, so
                        // setting ResultName here changes the clone's own property object.
                        wrapperProperty = clonedSmartObject.Properties[serverPropertyName];
                        wrapperProperty.ResultName = resultName;
                    }

                    properties.Add(i, wrapperProperty);
                }

                int startRecord = returnValue.GetInt32();
                byte[] serializedPackage = returnValue.GetByteArray();
                // The join reader gets a typed table built from the property map instead of the
                // map itself. Joined rows mix properties from several SmartObjects, and no single
                // SmartObject describes all of them.
                DataTable tableToPopulate = new DataTable();
                tableToPopulate.TableName = clonedSmartObject.Name;
                foreach (KeyValuePair<long, SmartProperty> pair in properties)
                {
                    // Column names join the result name and the display name with a dot, for
                    // example "Orders.Order Id". This keeps same-named properties from different
                    // joined objects apart, because DataTable rejects duplicate column names.
                    tableToPopulate.Columns.Add(String.Format("{0}.{1}", pair.Value.ResultName,pair.Value.Metadata.DisplayName), SmartObject.ConvertToType(pair.Value.Type));
                }

                SmartObjectReader tempReader = new SmartObjectReader(tableToPopulate, serializedPackage, recordsAffected, transferRecords, startRecord, this);
                return this.CreateActiveReader(tempReader);
            }
        }

        private static SmartObject GetJoinSmartObject(JoinDetails joinDetails)
        {
            // A deep clone keeps joinDetails.From free of the ResultName and JoinedProperties
            // changes made while the reader is built.
            return (SmartObject)joinDetails.From.DeepClone();
        }

        #endregion

        #region Helper functions

        private static string GetMessageFromXmlNode(XmlNode node)
        {
            // A null node gives an empty message, so callers can pass the result of an XPath query
            // that may have found nothing.
            string strMessage = String.Empty;
            if (node != null)
            {
                // Text is used when the node holds a single text child or starts with CDATA.
                // Otherwise the inner markup is kept, so any nested XML in the message is
                // preserved.
                if ((node.ChildNodes.Count == 1 && node.FirstChild.NodeType == XmlNodeType.Text)
                    || node.FirstChild.NodeType == XmlNodeType.CDATA)
                {
                    strMessage = node.InnerText;
                }
                else
                {
                    strMessage = node.InnerXml;
                }
            }
            return strMessage;
        }

        #region Helper Functions for Logging
        /// <summary>
        /// Checks that no SmartObjectReader is currently open.
        /// </summary>
        internal void CheckReader()
        {
            // This guard sets the one-reader-per-client rule. ResetReader, called by the reader,
            // is the only way to clear it.
            if (this._hasActiveReader)
            {
                throw new Exception("There is already an open SmartObjectReader associated with this SmartObjectClientServer which must be closed first.");
            }
        }

        internal void ResetReader()
        {
            this._hasActiveReader = false;
        }

        /// <summary>
        /// Each call fetches the next block of at most transferRecords rows from the server-side
        /// result set of the open reader.
        /// </summary>
        internal byte[] ReturnResultsText(int transferRecords)
        {
            object[] myParams = new object[] { transferRecords };
            return (byte[])this.RemoteSessionCall(SERVERQUALIFIEDNAME, "ReturnResultsText", myParams);
        }
        #endregion Helper Functions for Logging

        #endregion

        #endregion


        #region Logging stuff

        private static bool islogging = false;

        private static DateTime _lastDate;

        private const string LOGDIRECTORY = @"C:\Program Files\Workflow Platform\Bin\Logs\";
        private const string LOGFILE = "SourceCode.SmartObjects.Client.log";

        /// <summary>
        /// Methods marked Conditional are compiled out, along with their calls, unless
        /// DEBUG_LOGGING is defined.
        /// </summary>
        [Conditional("DEBUG_LOGGING")]
        static void DeleteLog()
        {
            if (Directory.Exists(LOGDIRECTORY))
                File.Delete(LOGDIRECTORY + LOGFILE);

            _lastDate = DateTime.Now;
        }

        [Conditional("DEBUG_LOGGING")]
        internal static void Log(params object[] messageList)
        {
            List<object> arguments = new List<object>(messageList);

            // Each line starts with the time of day and then the time since the previous Log call,
            // given in ticks and in milliseconds.
            arguments.Insert(0, (DateTime.Now.TimeOfDay + "\t " + (DateTime.Now.Ticks - SmartObjectClientServer._lastDate.Ticks) + " ticks\t " + DateTime.Now.Subtract(SmartObjectClientServer._lastDate).TotalMilliseconds + "\t "));

            SmartObjectClientServer._lastDate = DateTime.Now;
            // Even in DEBUG_LOGGING builds, nothing is written while islogging is false. Only the
            // timing field is updated.
            if (islogging == true)
            {
                if (!Directory.Exists(LOGDIRECTORY))
                {
                    Directory.CreateDirectory(LOGDIRECTORY);
                }

                using (StreamWriter w = File.AppendText(LOGDIRECTORY + LOGFILE))
                {
                    w.WriteLine(String.Concat(arguments.ToArray()));
                }
            }
        }

        [Conditional("DEBUG_LOGGING")]
        private static void logMessage(string message)
        {
            GC.Collect();
            Process thisProc = Process.GetCurrentProcess();
            string workingSet = (thisProc.WorkingSet64 / 1024).ToString() + "k";
            string pageMemory = (thisProc.PeakPagedMemorySize64 / 1024).ToString() + "k";
        }

        #endregion

    }

}
