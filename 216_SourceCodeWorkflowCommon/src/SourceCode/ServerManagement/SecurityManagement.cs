using System;
using System.Collections.Generic;
using SourceCode.Workflow.Client;

namespace SourceCode.ServerManagement
{
    /// <summary>
    /// Use this class to query claim type information; this class demonstrates the use of the SecurityManagementAPI
    /// </summary>
    public class SecurityManagement : IDisposable
    {
        /// <summary>
        /// The hosting API
        /// </summary>
        private SourceCode.Hosting.Client.SecurityManagementAPI _securityManagementAPI;

        /// <summary>
        /// The connection setup obj
        /// </summary>
        private ConnectionSetup _connectionSetup;

        /// <summary>
        /// Is the connection is open?
        /// </summary>
        private bool _connectionIsOpen;

        /// <summary>
        /// Provides access to the underlying Security API
        /// </summary>
        public SourceCode.Hosting.Client.SecurityManagementAPI SecurityManagementAPI
        {
            get
            {
                // Reading this property opens the connection if it isn't already open, so even a
                // plain property read can contact the server.
                this.EnsureConnection();
                return _securityManagementAPI;
            }
        }

        /// <summary>
        /// Create a new instance of SecurityManagement
        /// </summary>
        /// <param name="connectionString"></param>
        public SecurityManagement(string connectionString)
        {
            // The constructor only stores the connection string. Nothing talks to the server until
            // OpenConnection or the first query.
            _connectionSetup = new SourceCode.Workflow.Client.ConnectionSetup();
            _connectionSetup.ConnectionString = connectionString;

            //create a new instance of the hosting API
            _securityManagementAPI = new SourceCode.Hosting.Client.SecurityManagementAPI();
        }

        /// <summary>
        /// Open connection to server
        /// </summary>
        public bool OpenConnection()
        {
            bool returnVal = false;

            // Dispose sets the API object to null, so a call after Dispose builds a new one here
            // and reconnects.
            if (_securityManagementAPI == null)
            {
                _securityManagementAPI = new SourceCode.Hosting.Client.SecurityManagementAPI();
            }

            // Both branches return true. A failed connect leaves this method through the exception
            // from CreateConnection or Open, not through a false result.
            if (_connectionIsOpen == false)
            {
                //create an authenticated connection to the server
                this._securityManagementAPI.CreateConnection();
                this._securityManagementAPI.Connection.Open(_connectionSetup.ConnectionString);
                // The flag is set only after Open returns. If CreateConnection or Open throws, the
                // flag stays false, and the next call through EnsureConnection tries the whole
                // connect sequence again.
                _connectionIsOpen = true;

                returnVal = true;
            }
            else
            {
                returnVal = true;
            }

            return returnVal;
        }

        /// <summary>
        /// Close the connection
        /// </summary>
        public void CloseConnection()
        {
            if (_securityManagementAPI != null)
            {
                this._securityManagementAPI.Connection.Close();
                this._securityManagementAPI.Connection.Dispose();
                // Clearing the flag makes the next query call OpenConnection again, which creates
                // a new connection with CreateConnection before opening it.
                _connectionIsOpen = false;
            }
        }

        /// <summary>
        /// Ensure that a connection has been opened
        /// </summary>
        /// <returns></returns>
        private bool EnsureConnection()
        {
            bool returnVal = false;

            // Both conditions are needed. After Dispose the flag is false and the API is null, and
            // after CloseConnection only the flag is cleared, so either case leads to a fresh
            // OpenConnection.
            if (_securityManagementAPI != null && _connectionIsOpen)
            {
                returnVal = true;
            }
            else
            {
                returnVal = OpenConnection();
            }

            return returnVal;
        }

        /// <summary>
        /// Get a collection of claims by security label
        /// </summary>
        /// <param name="securityLabel">The security label we're interested in</param>
        /// <returns>Returns a list of entity info object</returns>
        public List<EntityInfo> GetSecurityLabelInfo(string securityLabel)
        {
            List<EntityInfo> entityInfo = new List<EntityInfo>();
            EntityInfo entity = null;

            // An empty list means the connection was made but no claim type matched the label.
            // Null is returned only when EnsureConnection reports false.
            if (this.EnsureConnection() == true)
            {
                List<SourceCode.Hosting.Server.Interfaces.ClaimTypeInfo> claimTypeInfo =
                    this._securityManagementAPI.GetClaimTypeInformation(securityLabel,
                        SourceCode.Hosting.Server.Interfaces.ClaimInfo.SecurityLabel);

                if (claimTypeInfo != null)
                {
                    foreach (SourceCode.Hosting.Server.Interfaces.ClaimTypeInfo info in claimTypeInfo)
                    {
                        entity = new EntityInfo();
                        entity.ClaimType = info.ClaimType;
                        entity.ClaimTypeMap = info.ClaimTypeMap.ToString();
                        entity.OriginalIssuer = info.OriginalIssuer;
                        entity.SecurityLabel = info.SecurityLabel;
                        entityInfo.Add(entity);
                    }
                }
                return entityInfo;
            }
            return null;
        }

        /// <summary>
        /// Get info about a claim
        /// </summary>
        /// <param name="originalIssuer"></param>
        /// <returns>Null if claims was not found</returns>
        public SecurityManagement.EntityInfo GetOriginalIssuerInfo(string originalIssuer)
        {
            SecurityManagement.EntityInfo entity = null;

            if (this.EnsureConnection() == true)
            {
                List<SourceCode.Hosting.Server.Interfaces.ClaimTypeInfo> claimTypeInfo =
                    this._securityManagementAPI.GetClaimTypeInformation(originalIssuer,
                        SourceCode.Hosting.Server.Interfaces.ClaimInfo.OriginalIssuer);

                // Only the first match is returned, and any other claim types for the same issuer
                // are ignored. The result is null when there is no match or when the server
                // returns no list.
                if (claimTypeInfo != null && claimTypeInfo.Count > 0)
                {
                    entity = new EntityInfo();
                    entity.ClaimType = claimTypeInfo[0].ClaimType;
                    entity.ClaimTypeMap = claimTypeInfo[0].ClaimTypeMap.ToString();
                    entity.OriginalIssuer = claimTypeInfo[0].OriginalIssuer;
                    entity.SecurityLabel = claimTypeInfo[0].SecurityLabel;
                }

                return entity;
            }
            return null;
        }

        /// <summary>
        /// Get claim info for an original issuer and claim map type
        /// </summary>
        /// <param name="originalIssuer">The original issuer to lookup</param>
        /// <param name="claimMapType">The name of a ClaimMappingType value</param>
        /// <returns></returns>
        public SecurityManagement.EntityInfo GetOriginalIssuerInfo(string originalIssuer, string claimMapType)
        {
            SecurityManagement.EntityInfo entity = null;

            if (this.EnsureConnection() == true)
            {
                SourceCode.Hosting.Server.Interfaces.ClaimTypeInfo claimTypeInfo =
                    this._securityManagementAPI.GetClaimTypeInformation(originalIssuer,
                        SourceCode.Hosting.Server.Interfaces.ClaimInfo.OriginalIssuer,
                        (SourceCode.Hosting.Server.Interfaces.ClaimMappingType)Enum.Parse(typeof(SourceCode.Hosting.Server.Interfaces.ClaimMappingType), claimMapType));

                if (claimTypeInfo != null)
                {
                    entity = new EntityInfo();
                    entity.ClaimType = claimTypeInfo.ClaimType;
                    entity.ClaimTypeMap = claimTypeInfo.ClaimTypeMap.ToString();
                    entity.OriginalIssuer = claimTypeInfo.OriginalIssuer;
                    entity.SecurityLabel = claimTypeInfo.SecurityLabel;
                }
                return entity;
            }
            return null;
        }

        /// <summary>
        /// Convenience method that returns information about all claim types
        /// </summary>
        public List<SecurityManagement.EntityInfo> GetClaimTypeInformation()
        {
            SecurityManagement.EntityInfo entity = null;

            if (this.EnsureConnection() == true)
            {
                List<SecurityManagement.EntityInfo> entityInfo = new List<EntityInfo>();

                foreach (SourceCode.Hosting.Server.Interfaces.ClaimTypeInfo info in this._securityManagementAPI.GetClaimTypeInformation())
                {
                    entity = new EntityInfo();
                    entity.ClaimType = info.ClaimType;
                    entity.OriginalIssuer = info.OriginalIssuer;
                    entity.SecurityLabel = info.SecurityLabel;
                    entityInfo.Add(entity);
                }

                return entityInfo;
            }
            return null;
        }

        public void Dispose()
        {
            // Dispose doesn't call Close. It disposes the connection and drops the API object, so
            // the instance can still reconnect if it is used again.
            if (_securityManagementAPI != null)
            {
                if (_securityManagementAPI.Connection != null)
                {
                    _securityManagementAPI.Connection.Dispose();
                }
                _securityManagementAPI = null;
                _connectionIsOpen = false;
            }
        }

        /// <summary>
        /// Simple class for collecting info
        /// </summary>
        public class EntityInfo
        {
            public string ClaimType { get; set; }
            public string ClaimTypeMap { get; set; }
            public string OriginalIssuer { get; set; }
            public string SecurityLabel { get; set; }
        }
    }
}
