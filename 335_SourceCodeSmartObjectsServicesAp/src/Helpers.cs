/*
 * Provides static helpers for the catalog service. The file-format methods wrap base64 content in
 * a SmartObject file-property value under a generated or given file name. The conversion methods
 * map platform names, type ids, type-key ids and version strings onto fixed Guids, first choosing
 * the platform by the id that GetPlatformID returns and then a platform-specific table. Every
 * unmatched value throws. The last two methods read host-server configuration tokens from the
 * database, each returning an empty string for a token that is not found exactly once.
 */
using System;
using System.Configuration;
using System.Data;
using SourceCode.Data;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.Apps.Catalog.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.IO;

namespace SourceCode.SmartObjects.Services.Apps.Catalog
{
    /// <summary>
    /// Generic helpers for the service
    /// </summary>
    internal static class Helpers
    {
        internal static string ToSmartObjectFileFormatForKSPX(string base64)
        {
            return ToSmartObjectFileFormat(base64, "kspx");
        }

        internal static string ToSmartObjectFileFormatForZip(string base64)
        {
            return ToSmartObjectFileFormat(base64, "zip");
        }

        /// <summary>
        /// A null, empty or whitespace-only base64 value throws ArgumentNullException, even when
        /// the value is not actually null.
        /// </summary>
        internal static string ToSmartObjectFileFormat(string base64, string fileExtension)
        {
            //Error handling requirement per design
            if (string.IsNullOrWhiteSpace(base64))
            {
                throw new ArgumentNullException(nameof(base64));
            }
            //build up file name
            string fileName = Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName()) + $".{fileExtension}";
            //Create a file property to know what the Smartobject file property and the file name is expected to be. The designer isn't very specific about that so, and random is used. 
            Property fprop = new FileProperty(fileName, null, fileName, base64);
            //Return the calculated value
            return fprop.Value.ToString();
        }

        /// <summary>
        /// The given name is used as is, with the extension appended. For example, "report" with
        /// "zip" becomes "report.zip", while a name already ending in ".zip" becomes
        /// "report.zip.zip".
        /// </summary>
        internal static string ToSmartObjectFileFormat(string base64, string fileExtension, string fileName)
        {
            //Error handling requirement per design
            if (string.IsNullOrWhiteSpace(base64))
            {
                throw new ArgumentNullException(nameof(base64));
            }
            //build up file name
            fileName = fileName + $".{fileExtension}";
            //Create a file property to know what the Smartobject file property and the file name is expected to be.
            Property fprop = new FileProperty(fileName, null, fileName, base64);
            //Return the calculated value
            return fprop.Value.ToString();
        }

        #region Client helpers

        /// <summary>
        /// This returns a fixed string regardless of the broker passed in.
        /// </summary>
        internal static string GetTenantId(AppCatalogInstallerService broker)
        {
            return "Dev tenant";
        }

        /// <summary>
        /// The identifier sent to the catalog is the authenticated service user name, the same name
        /// the permission checks in Deployment use.
        /// </summary>
        internal static string GetIdentifier(AppCatalogInstallerService broker)
        {
            //Get current user
            return broker.Service.ServiceConfiguration.ServiceAuthentication.UserName;
        }

        #endregion Client helpers

        #region Enum Conversion methods

        /// <summary>
        /// Matching ignores case through ToLower, so "Cloud" and "CLOUD" both resolve. A null
        /// platform throws NullReferenceException before the switch is reached.
        /// </summary>
        internal static Guid GetPlatformID(string platform)
        {
            switch (platform.ToLower())
            {
                case "appit":
                case "cloud":
                case "k2cloud":
                    return new Guid("8c389291-d26c-44f8-8cd6-9218b28d6382");

                case "belbera":
                    return new Guid("439dc87f-02d8-4f7a-b9af-7dc0e7692662");

                default:
                    throw new Exception("Invalid Platform supplied");
            }
        }

        /// <summary>
        /// The platform Guid is compared in its default hyphenated text form. Only the two ids that
        /// GetPlatformID can return are accepted, and each sends the lookup to its own per-platform
        /// table.
        /// </summary>
        internal static Guid GetPlatformTypeId(Guid platform, Guid platformTypeId)
        {
            switch (platform.ToString().ToLower())
            {
                case "8c389291-d26c-44f8-8cd6-9218b28d6382":
                    return GetPlatformTypeIdForK2Cloud(platformTypeId);

                case "439dc87f-02d8-4f7a-b9af-7dc0e7692662":
                    return GetPlatformTypeIdForK2Five(platformTypeId);

                default:
                    throw new Exception("Invalid Platform supplied");
            }
        }

        /// <summary>
        /// This dispatches in the same way as GetPlatformTypeId, on the same two platform ids.
        /// </summary>
        internal static Guid GetPlatformTypeKeyId(Guid platform, Guid platformTypeKeyId)
        {
            switch (platform.ToString().ToLower())
            {
                case "8c389291-d26c-44f8-8cd6-9218b28d6382":
                    return GetPlatformTypeKeyIdForK2Cloud(platformTypeKeyId);

                case "439dc87f-02d8-4f7a-b9af-7dc0e7692662":
                    return GetPlatformTypeKeyIdForK2Five(platformTypeKeyId);

                default:
                    throw new Exception("Invalid Platform supplied");
            }
        }

        internal static Guid GetPlatformTypeIdForK2Cloud(Guid platformTypeId)
        {
            switch (platformTypeId.ToString().ToLower())
            {
                case "da22d5a4-1946-441b-bf91-9c5cce4c8d6b": //interchange
                    return new Guid("a3eac547-1427-45da-ad32-dbeb4f2c6774"); //appit
                case "4d022d7f-2f95-4173-ac16-76544dfe51f5": //ServiceObject
                    return new Guid("ad3c3957-a521-4f8f-84b6-01cd6d5286bb"); //smartobject
                default:
                    throw new Exception("Invalid Platform Type Id supplied");
            }
        }

        internal static Guid GetPlatformTypeIdForK2Five(Guid platformTypeId)
        {
            switch (platformTypeId.ToString().ToLower())
            {
                case "da22d5a4-1946-441b-bf91-9c5cce4c8d6b": //interchange
                    return new Guid("00a553f0-9c4e-478b-8c3b-8c4eba82eeb6"); //interchange
                default:
                    throw new Exception("Invalid Platform Type Id supplied");
            }
        }

        /// <summary>
        /// All three accepted keys map to the same result id.
        /// </summary>
        internal static Guid GetPlatformTypeKeyIdForK2Cloud(Guid platformTypeKeyId)
        {
            switch (platformTypeKeyId.ToString().ToLower())
            {
                case "a7d123b7-1d59-4a4a-92dc-92ea37d2787d": //list
                    return new Guid("e9400f78-7e34-4f7f-a0ca-4d7d8bac4ee2"); //appproviderintegration/list
                case "a6a3af92-2f27-4ac0-b44f-fcbd71cda750": //activity list
                    return new Guid("e9400f78-7e34-4f7f-a0ca-4d7d8bac4ee2");
                case "ad34f7d3-9b4a-44f3-b851-c0a1c512b2fc": //workflow list
                    return new Guid("e9400f78-7e34-4f7f-a0ca-4d7d8bac4ee2");

                default:
                    throw new Exception("Invalid Platform Type Id supplied");
            }
        }

        /// <summary>
        /// Only the list key maps to an id. The activity-list and workflow-list keys fall through
        /// to the default case and throw just like an unknown key.
        /// </summary>
        internal static Guid GetPlatformTypeKeyIdForK2Five(Guid platformTypeKeyId)
        {
            switch (platformTypeKeyId.ToString().ToLower())
            {
                case "a7d123b7-1d59-4a4a-92dc-92ea37d2787d": //list
                    return new Guid("24691148-cb4b-4736-9399-a2f43c9110fc"); //Interchange
                    case "a6a3af92-2f27-4ac0-b44f-fcbd71cda750": //activity list
                    case "ad34f7d3-9b4a-44f3-b851-c0a1c512b2fc": //workflow list
                    default:
                    throw new Exception("Invalid Platform Type Id supplied");
            }
        }

        /// <summary>
        /// This chooses the version table by platform id, so the same version string can give
        /// different results on each platform.
        /// </summary>
        internal static Guid GetPlatformVersionID(Guid platformId, string platformVersion)
        {
            switch (platformId.ToString().ToLower())
            {
                case "8c389291-d26c-44f8-8cd6-9218b28d6382":
                    return GetCloudPlatformVersionId(platformVersion); 
                case "439dc87f-02d8-4f7a-b9af-7dc0e7692662":
                    return GetFivePlatformVersionId(platformVersion); 
                default:
                    throw new Exception("Invalid Platform Id supplied");
            }
        }

        /// <summary>
        /// Only the first 11 characters are compared, so "5.1002.1000.1234" matches "5.1002.1000".
        /// A string shorter than 11 characters throws ArgumentOutOfRangeException from Substring
        /// before any case is tested.
        /// </summary>
        internal static Guid GetCloudPlatformVersionId(string platformVersion)
        {
            switch (platformVersion.ToLower().Substring(0,11))
            {
                case "5.1000.1000":
                    return new Guid();
                case "5.1001.1000":
                    return new Guid();
                case "5.1002.1000":
                    return new Guid("684e6886-e2b9-4a7d-b5dc-484da1788b72");
                case "5.1003.1000":
                    return new Guid("c188fdf0-f0dd-4ddd-9072-604f5217c793");
                default:
                    throw new Exception("Invalid Platform Version supplied");
            }
        }

        /// <summary>
        /// This uses the same 11-character prefix rule and short-string exception as
        /// GetCloudPlatformVersionId.
        /// </summary>
        internal static Guid GetFivePlatformVersionId(string platformVersion)
        {
            switch (platformVersion.ToLower().Substring(0,11))
            {
                case "5.0000.1000":
                    return new Guid("d76a982d-f12f-4938-8a8f-aa0d63274f93");
                case "5.0001.1000":
                    return new Guid("e120c4b1-f1be-4617-a9b3-6f0a4038f10f");
                case "5.0002.1000":
                    return new Guid("87284e42-ee21-4ebe-adfa-14ceb7891f25");
                default:
                    throw new Exception("Invalid Platform Version supplied");
            }
        }

        #endregion Enum Conversion Methods

        /// <summary>
        /// The three tokens are fetched with one query on a connection opened as the thread's user.
        /// Each value is then taken from column 1 (VariableValue) only when exactly one row has
        /// that token, so a missing or duplicated token leaves that item empty. The tuple holds
        /// install type, licensed product and product version, in that order.
        /// </summary>
        internal static Tuple<string, string, string> GetEnvironmentInfo()
        {
            DataSet dsDetails;
            DacSettings dacSettings = new DacSettings()
            {
                ConnectionString = ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString,
                CommandTimeout = 30,
                UseThreadUserForConnection = true
            };

            using (var dac = dacSettings.Create())
            {
                dsDetails = dac.ExecuteDataSet(CommandType.Text, @"SELECT [VariableToken], [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] IN ('[INSTALLTYPE]', '[LICENSEDPRODUCT]', '[PRODUCTVERSION]') ORDER BY [VariableToken] ASC;");
            }

            var InstallType = string.Empty;
            var Product = string.Empty;
            var Version = string.Empty;

            // DataTable.Select treats the quoted bracket text as a literal value, so the brackets
            // are part of the token being matched.
            DataRow[] variableRows = dsDetails.Tables[0].Select(@"[VariableToken] = '[INSTALLTYPE]'");
            if (variableRows.Length == 1)
                InstallType = variableRows[0][1].ToString();

            variableRows = dsDetails.Tables[0].Select(@"[VariableToken] = '[LICENSEDPRODUCT]'");
            if (variableRows.Length == 1)
                Product = variableRows[0][1].ToString();

            variableRows = dsDetails.Tables[0].Select(@"[VariableToken] = '[PRODUCTVERSION]'");
            if (variableRows.Length == 1)
                Version = variableRows[0][1].ToString();

            return new Tuple<string, string, string>(InstallType, Product, Version);
        }

        /// <summary>
        /// This returns the configured install directory, or an empty string when the token is
        /// absent or appears more than once. SaveKspx builds the package folder from this value.
        /// </summary>
        internal static string GetInstallDirectory()
        {
            DataSet dsDetails;
            string InstallDir = string.Empty;

            DacSettings dacSettings = new DacSettings()
            {
                ConnectionString = ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString,
                CommandTimeout = 30,
                UseThreadUserForConnection = true
            };

            using (var dac = dacSettings.Create())
            {
                dsDetails = dac.ExecuteDataSet(CommandType.Text, @"SELECT [VariableToken], [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = '[INSTALLDIR]';");
            }

            DataRow[] variableRows = dsDetails.Tables[0].Select(@"[VariableToken] = '[INSTALLDIR]'");
            if (variableRows.Length == 1)
                InstallDir = variableRows[0][1].ToString();

            return InstallDir;
        }
    }
}
