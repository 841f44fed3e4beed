using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SmartBox.Interfaces
{
    internal interface IServiceObjectInstanceStore
    {
        string ObjectName { get; set; }
        string AutoNumberRowName { get; set; }

        /// <summary>
        /// Write-only, so the flag can be set but not read back through this contract.
        /// </summary>
        bool ThrowLoadError { set; }

        bool ThrowCreateError { get; set; }

        /// <summary>
        /// Returns the records matching the supplied id properties. If no id properties are supplied all records are returned.
        /// </summary>
        /// <param name="idProperties">Id properties to filter by, returns all records if null or empty</param>
        /// <param name="allProperties">properties of the object you want back</param>
        /// <param name="dataTable">datatable that you want to load with source code api datareader</param>
        void Read(List<Property> idProperties, List<Property> allProperties, ref DataTable dataTable);

        /// <summary>
        /// Inserts a record. 
        /// </summary>
        /// <param name="hasAutoNumber">Does the object have a autonuber</param>
        /// <param name="insertAutoNumber">Should the autonumber be reseeded before this insert</param>
        void Create(List<Property> idProperties, List<Property> allProperties, bool hasAutoNumber, bool insertAutoNumber, bool hasAutoGuid, bool insertAutoGuid, ref DataTable dt);

        /// <summary>
        /// Id properties pick the record to change, other properties carry new values, and delete
        /// properties are listed apart from both.
        /// </summary>
        void Update(List<Property> idProperties, List<Property> otherProperties, List<Property> deleteProperties, bool hasAutoNumber, bool insertAutoNumber, bool hasAutoGuid, bool insertAutoGuid, ref DataTable result);

        /// <summary>
        /// Every id property should be given, since the id properties together identify a single
        /// record.
        /// </summary>
        void Delete(List<Property> idProperties);

        /// <summary>
        /// The filter is XML text; the result rows come back through dt, and the returned flag
        /// reports the outcome.
        /// </summary>
        bool GetList(string filter, List<Property> OutputProperties, out DataTable dt, out ServiceSDK.Objects.SqlExecute sqlExecute);

        bool HasAutoNumber();
    }
}
