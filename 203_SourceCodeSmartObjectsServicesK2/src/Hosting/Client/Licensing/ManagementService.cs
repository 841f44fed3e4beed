using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Licensing;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client.Licensing
{
    /// <summary>
    /// The management service.
    /// </summary>
    public class ManagementService : K2ManagementServer<LicenseManagementAPI>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManagementService"/> class.
        /// </summary>
        /// <param name="brokerBase">The broker base.</param>
        public ManagementService(BrokerBase brokerBase): base(brokerBase) { }

        /// <summary>
        /// Adds the license key.
        /// </summary>
        /// <param name="LicenseKey">The license key.</param>
        /// <param name="HostName">Name of the host.</param>
        /// <param name="HostPort">The host port.</param>
        /// <param name="MachineCode">The machine code.</param>
        /// <exception cref="System.Exception">License Key: '{0}' is invalid. </exception>
        public string AddLicenseKey(string LicenseKey, string HostName, int HostPort, string MachineCode)
        {
            // Each call opens its own API server and disposes its connection on exit, so nothing
            // is shared between calls.
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                // The two leading empty strings are passed through unchanged; a null return from
                // the server is treated as a rejected key.
                var LicenseID = api.AddLicenseKey(string.Empty, string.Empty, LicenseKey, HostName, HostPort, MachineCode);

                if (LicenseID == null)
                {
                    throw new Exception(string.Format("License Key: '{0}' is invalid. ", LicenseKey));
                }

                return LicenseID;
            }
        }

        /// <summary>
        /// Adds the license key.
        /// </summary>
        /// <param name="LicenseKey">The license key.</param>
        /// <param name="HostName">Name of the host.</param>
        /// <param name="HostPort">The host port.</param>
        /// <param name="MachineCode">The machine code.</param>
        /// <param name="SecurityLabelName">Name of the security label.</param>
        /// <param name="UserName">Name of the user.</param>
        /// <exception cref="System.Exception">License Key: '{0}' is invalid. </exception>
        public string AddLicenseKey(string LicenseKey, string HostName, int HostPort, string MachineCode, string SecurityLabelName, string UserName)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                var LicenseID = api.AddLicenseKey(string.Empty, string.Empty, LicenseKey, HostName, HostPort, MachineCode, SecurityLabelName, UserName);

                if (LicenseID == null)
                {
                    throw new Exception(string.Format("License Key: '{0}' is invalid. ", LicenseKey));
                }

                return LicenseID;
            }
        }

        /// <summary>
        /// Adds the license key with authentication.
        /// </summary>
        /// <param name="LicenseKey">The license key.</param>
        /// <param name="HostName">Name of the host.</param>
        /// <param name="HostPort">The host port.</param>
        /// <param name="MachineCode">The machine code.</param>
        /// <param name="SecurityLabelName">Name of the security label.</param>
        /// <param name="UserName">Name of the user.</param>
        /// <exception cref="System.Exception">License Key: '{0}' is invalid. </exception>
        public string AddLicenseKeyWithAuth(string LicenseKey, string HostName, int HostPort, string MachineCode, string SecurityLabelName, string UserName)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                // Same contract as AddLicenseKey: a null license ID means the key was rejected,
                // and the caller gets an exception instead of null.
                var LicenseID = api.AddLicenseKeyWithAuth(string.Empty, string.Empty, LicenseKey, HostName, HostPort, MachineCode, SecurityLabelName, UserName);

                if (LicenseID == null)
                {
                    throw new Exception(string.Format("License Key: '{0}' is invalid. ", LicenseKey));
                }

                return LicenseID;
            }
        }

        /// <summary>
        /// Checks if licese exists.
        /// </summary>
        /// <param name="LicenseKey">The license key.</param>
        public bool CheckIfLicenseExists(string LicenseKey)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                var oRet = api.CheckIfLicenseExists(LicenseKey);
                return oRet;
            }
        }

        /// <summary>
        /// Gets the fixed key.
        /// </summary>
        /// <param name="InData">The in data.</param>
        public string GetFixedKey(string InData)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                return api.GetFixedKey(InData);
            }
        }

        /// <summary>
        /// Gets the name of the host.
        /// </summary>
        public string GetHostName()
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                // The host is read from the connection just opened, so it reflects the server this
                // broker actually reaches.
                return api.Connection.Host;
            }
        }

        /// <summary>
        /// Gets the license key item.
        /// </summary>
        /// <param name="LicenseID">The license ID.</param>
        /// <param name="ItemName">Name of the item.</param>
        public object GetLicenseKeyItem(string LicenseID, string ItemName)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                return api.GetLicenseKeyItem(LicenseID, ItemName);
            }
        }

        /// <summary>
        /// Gets the license keys row.
        /// </summary>
        /// <param name="LicenseID">The license ID.</param>
        public K2License GetLicenseKeysRow(string LicenseID)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                var licenses = api.GetLicenseKeysRow(LicenseID);

                // Only the first row is used; an unknown license ID yields null rather than an
                // exception.
                return licenses.Rows.Count > 0 ? K2License.Convert(licenses.Rows[0]) : null;
            }
        }

        /// <summary>
        /// Gets the license keys table.
        /// </summary>
        public List<K2License> GetLicenseKeysTable()
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                var licenses = api.GetLicenseKeysTable();

                var oRet1 = new List<K2License>();
                // Rows are converted in table order, and an empty table gives an empty list, never
                // null.
                for (int c = 0; c < licenses.Rows.Count; c++)
                {
                    oRet1.Add(K2License.Convert(licenses.Rows[c]));
                }
                return oRet1;
            }
        }

        /// <summary>
        /// Gets the licenses for a product.
        /// </summary>
        /// <param name="LicenseProduct">The license product.</param>
        public List<K2License> GetLicensesForProduct(LicenseProduct LicenseProduct)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                var licenses = api.GetLicensesForProduct(LicenseProduct);

                var oRet1 = new List<K2License>();
                foreach (var license in licenses)
                {
                    oRet1.Add(K2License.Convert(license));
                }
                return oRet1;
            }
        }

        /// <summary>
        /// Gets the names of the products without a license.
        /// </summary>
        public IEnumerable<string> GetNonLicensedProductNames()
        {
            // Builds on GetLicenseKeysTable, so this opens its own connection and loads every
            // license.
            var keys = this.GetLicenseKeysTable();
            var licensedProducts = keys.Select(l => l.LicensedProduct);
            // Known products come from the Description attributes on LicenseProduct members, so a
            // member without one never appears here.
            var allKnownProducts = new DescriptionAttributes<LicenseProduct>().Descriptions.Select(p => p.ToString());

            // Except compares case-sensitively and removes duplicates, so a licensed product whose
            // stored name differs only in case still counts as unlicensed.
            return allKnownProducts.Except(licensedProducts);
        }

        /// <summary>
        /// Gets the port number.
        /// </summary>
        public uint GetPortNumber()
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                return api.Connection.Port;
            }
        }

        /// <summary>
        /// Gets the server key.
        /// </summary>
        public string GetServerKey()
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                return api.GetServerKey();
            }
        }

        /// <summary>
        /// Gets the server key by product.
        /// </summary>
        /// <param name="Product">The product.</param>
        public string GetServerKeyByProduct(string Product)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                var keys = api.GetLicenseProductsWithServerKeys();
                // The server dictionary is copied with a case-insensitive comparer, so "Product"
                // and "product" resolve to the same key.
                keys = new Dictionary<string, string>(keys, StringComparer.InvariantCultureIgnoreCase);

                // A product with no server key returns null instead of throwing
                // KeyNotFoundException.
                return keys.ContainsKey(Product) ? keys[Product] : null;
            }
        }

        /// <summary>
        /// Gets the user object count for licenses.
        /// </summary>
        public int GetUserObjectCountForLicenses()
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                return api.GetUserObjectCountForLicenses();
            }
        }

        /// <summary>
        /// Returns the server's licensed-object counts as given, with no conversion.
        /// </summary>
        public LicensedObjects GetObjectCountForLicenses()
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                return api.GetObjectCountForLicenses();
            }
        }

        /// <summary>
        /// Removes the license key.
        /// </summary>
        /// <param name="LicenseID">The license ID.</param>
        public void RemoveLicenseKey(string LicenseID)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                api.RemoveLicenseKey(LicenseID);
            }
        }

        /// <summary>
        /// Resets the validation count.
        /// </summary>
        /// <param name="LicenseKey">The license key.</param>
        public ResponseMessage ResetValidationCount(string LicenseKey)
        {
            ResponseMessage wsResponse = new ResponseMessage();

            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                // Failures are caught and returned in the response message instead of propagating
                // to the caller.
                try
                {
                    api.ResetValidationCount(LicenseKey);
                    wsResponse.IsSuccess = true;
                }
                catch (Exception ex)
                {
                    wsResponse.Message = ex.Message;
                    // A message starting with "1048" is treated as success even though an
                    // exception was thrown; any other failure sets IsSuccess to false.
                    wsResponse.IsSuccess = ex.Message.StartsWith("1048");
                }
                return wsResponse;
            }
        }

        /// <summary>
        /// Sets the license key item.
        /// </summary>
        /// <param name="LicenseID">The license ID.</param>
        /// <param name="ItemName">Name of the item.</param>
        /// <param name="ItemValue">The item value.</param>
        public void SetLicenseKeyItem(string LicenseID, string ItemName, object ItemValue)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                api.SetLicenseKeyItem(LicenseID, ItemName, ItemValue);
            }
        }

        /// <summary>
        /// Updates the license key.
        /// </summary>
        /// <param name="LicenseKey">The license key.</param>
        /// <param name="HostName">Name of the host.</param>
        /// <param name="HostPort">The host port.</param>
        /// <param name="MachineCode">The machine code.</param>
        /// <param name="LicenseID">The license ID.</param>
        /// <exception cref="System.Exception">License Key: '{0}' is invalid. </exception>
        public void UpdateLicenseKey(string LicenseKey, string HostName, int HostPort, string MachineCode, string LicenseID)
        {
            var api = this.GetBaseAPIServer();
            using (api.Connection)
            {
                // Nothing changes when the new key equals the stored one.
                var oldLicenseKey = (string)api.GetLicenseKeyItem(LicenseID, "LicenseKey");
                if (oldLicenseKey != LicenseKey)
                {
                    // If the new key is already registered, the method returns without adding a
                    // key or removing the old one.
                    if (!api.CheckIfLicenseExists(LicenseKey))
                    {
                        // The new key is added before the old one is removed, so a rejected key
                        // leaves the existing license in place.
                        var AddedLicenseID = api.AddLicenseKey(string.Empty, string.Empty, LicenseKey, HostName, HostPort, MachineCode, string.Empty, this.BrokerBase.UserName);
                        if (!String.IsNullOrEmpty(AddedLicenseID))
                        {
                            // Removal happens only after a non-empty ID confirms that the
                            // replacement was stored.
                            api.RemoveLicenseKey(LicenseID);
                        }
                        else
                        {
                            throw new Exception(string.Format("License Key: '{0}' is invalid. ", LicenseKey));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the server usage.
        /// </summary>
        /// <returns></returns>
        public ServerUsageItem[] GetServerUsage()
        {
            // Built from ServerUsageItem alone; it opens no API connection.
            return ServerUsageItem.GetEnumerable().ToArray();
        }
    }
}

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client.Licensing
{
    /// <summary>
    /// Abstracts the attributes.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="K"></typeparam>
    internal abstract class AbstractAttributes<T, K>
    {
        /// <summary>
        /// The attributes
        /// </summary>
        public List<K> Attributes = new List<K>();

        /// <summary>
        /// Walks every public member of T, including inherited ones, and collects each attribute of
        /// type K in member order.
        /// </summary>
        protected AbstractAttributes()
        {
            foreach (var info in typeof(T).GetMembers())
            {
                foreach (K attribute in info.GetCustomAttributes(typeof(K), true))
                {
                    Attributes.Add(attribute);
                }
            }
        }
    }

    internal class DescriptionAttributes<T>: AbstractAttributes<T, DescriptionAttribute>
    {
        public DescriptionAttributes()
        {
            // Descriptions are taken once, at construction, from the attributes gathered by the
            // base constructor.
            Descriptions = Attributes.Select(x => x.Description).ToList();
        }

        public List<string> Descriptions { get; set; }
    }
}
