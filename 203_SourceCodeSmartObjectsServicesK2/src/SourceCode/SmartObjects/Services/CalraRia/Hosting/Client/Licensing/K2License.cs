/*
 * Holds one license's settings as plain settable properties and builds instances in two ways: from
 * a DataRow whose column names match the property names, or from a SourceCode.Licensing.K2License
 * whose mode, product and type are turned into strings. The two converters fill different sets of
 * members. Only the DataRow path sets LicenseID, MachineCode, HostName and HostPort, and only the
 * other path sets ResetValidationCount. Members a path does not set keep their defaults.
 */
using System;
using System.Data;
using System.ComponentModel.DataAnnotations;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client.Licensing
{
    public class K2License
    {
        public K2License() { }

        public bool Expires { get; set; }

        public DateTime ExpiryDate { get; set; }

        public int LicensedForms { get; set; }

        public string LicensedMode { get; set; }

        public int LicensedWorkflows { get; set; }

        public string LicensedProduct { get; set; }

        public string LicensedType { get; set; }

        public int LicensedUsers { get; set; }

        public string LicenseID { get; set; }

        public string LicenseKey { get; set; }

        public string MachineCode { get; set; }

        public string HostName { get; set; }

        public int HostPort { get; set; }

        public bool ResetValidationCount { get; set; }

        /// <summary>
        /// Reads each column by name through System.Convert. A missing column makes the DataRow
        /// indexer throw ArgumentException. A DBNull in ExpiryDate, Expires or a numeric column
        /// throws InvalidCastException, while Convert.ToString turns DBNull into an empty string.
        /// </summary>
        public static K2License Convert(DataRow row)
        {
            return new K2License
            {
                Expires = System.Convert.ToBoolean(row["Expires"]),
                ExpiryDate = System.Convert.ToDateTime(row["ExpiryDate"]),
                LicenseID = System.Convert.ToString(row["LicenseID"]),
                LicensedForms = System.Convert.ToInt32(row["LicensedForms"]),
                LicensedWorkflows = System.Convert.ToInt32(row["LicensedWorkflows"]),
                LicensedUsers = System.Convert.ToInt32(row["LicensedUsers"]),
                LicenseKey = System.Convert.ToString(row["LicenseKey"]),
                MachineCode = System.Convert.ToString(row["MachineCode"]),
                HostPort = System.Convert.ToInt32(row["HostPort"]),
                HostName = System.Convert.ToString(row["HostName"]),
                LicensedMode = System.Convert.ToString(row["LicensedMode"]),
                LicensedProduct = System.Convert.ToString(row["LicensedProduct"]),
                LicensedType = System.Convert.ToString(row["LicensedType"]),
            };
        }

        /// <summary>
        /// Copies the matching members straight across and stringifies mode, product and type with
        /// ToString. A null value throws NullReferenceException before any instance is built.
        /// </summary>
        public static K2License Convert(SourceCode.Licensing.K2License value)
        {
            return new K2License
            {
                Expires = value.Expires,
                ExpiryDate = value.ExpiryDate,
                LicensedForms = value.LicensedForms,
                LicensedMode = value.LicensedMode.ToString(),
                LicensedWorkflows = value.LicensedWorkflows,
                LicensedProduct = value.LicensedProduct.ToString(),
                LicensedType = value.LicensedType.ToString(),
                LicensedUsers = value.LicensedUsers,
                LicenseKey = value.LicenseKey,
                ResetValidationCount = value.ResetValidationCount,
            };
        }
    }
}
