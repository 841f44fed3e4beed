/*
 * Holds one licensed user's credential and account fields and builds an instance from a DataRow.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class LicensedUser
    {
        public Guid CredentialID { get; set; }

        public Guid PrimaryCredential { get; set; }

        public bool IsPrimary { get; set; }

        public Guid SecurityLabelID { get; set; }

        public string UserName { get; set; }

        public string ExtraData { get; set; }

        public bool AllowCaching { get; set; }

        public bool PasswordCached { get; set; }

        public string PasswordHash { get; set; }

        public DateTime CreationDate { get; set; }

        public string ClaimsTokenXml { get; set; }

        public int ClaimsTokenType { get; set; }

        public string CustomUserID { get; set; }

        public bool IsActiveUser { get; set; }

        public DateTime LastAccessDateUTC { get; set; }

        public string DisplayName { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Each Guid column is converted to text and then parsed, so a DBNull becomes an empty
        /// string and Guid.Parse throws FormatException; a DBNull in a Boolean or date column
        /// throws InvalidCastException instead. String columns turn DBNull into empty strings.
        /// Label is read from the SecurityLabelName column, and PasswordHash, ClaimsTokenXml,
        /// ClaimsTokenType and DisplayName are not set, so they keep their defaults.
        /// </summary>
        public static LicensedUser Convert(DataRow row)
        {
            return new LicensedUser
            {
                CredentialID = Guid.Parse(System.Convert.ToString(row["CredentialID"])),
                PrimaryCredential = Guid.Parse(System.Convert.ToString(row["PrimaryCredential"])),
                IsPrimary = System.Convert.ToBoolean(row["IsPrimary"]),
                SecurityLabelID = Guid.Parse(System.Convert.ToString(row["SecurityLabelID"])),
                UserName = System.Convert.ToString(row["UserName"]),
                ExtraData = System.Convert.ToString(row["ExtraData"]),
                AllowCaching = System.Convert.ToBoolean(row["AllowCaching"]),
                PasswordCached = System.Convert.ToBoolean(row["PasswordCached"]),
                CreationDate = System.Convert.ToDateTime(row["CreationDate"]),
                CustomUserID = System.Convert.ToString(row["CustomUserID"]),
                IsActiveUser = System.Convert.ToBoolean(row["IsActiveUser"]),
                LastAccessDateUTC = System.Convert.ToDateTime(row["LastAccessDateUTC"]),
                Label = System.Convert.ToString(row["SecurityLabelName"])
            };
        }
    }
}
