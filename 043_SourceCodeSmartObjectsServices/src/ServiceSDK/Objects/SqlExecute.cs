/*
 * Holds what is needed to run one SQL statement: the query text, a set of connection settings and
 * a list of SqlClient parameters. It only stores values; no member here opens a connection or runs
 * the query. Deriving from MarshalByRefObject lets an instance be used by reference across
 * application domain boundaries.
 */
using System;
using System.Transactions;
using System.Data.SqlClient;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.Service.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    /// <summary>
    /// A new instance starts with every string null, DifferentSQLServer false and no parameter list
    /// until Parameters is first read.
    /// </summary>
    public class SqlExecute : MarshalByRefObject
    {
        #region properties

        /// <summary>
        /// Statement text, kept exactly as assigned; this class does no escaping or checking of it.
        /// </summary>
        private string _sqlQuery;
        public string SqlQuery
        {
            get
            {
                return this._sqlQuery;
            }
            set
            {
                this._sqlQuery = value;
            }
        }

        #region connection properties

        /// <summary>
        /// The connection settings are plain strings stored unchanged, with no defaults, so each
        /// stays null until it is assigned.
        /// </summary>
        private string _serverName;
        public string ServerName
        {
            get
            {
                return this._serverName;
            }
            set
            {
                this._serverName = value;
            }
        }

        private string _provider;
        public string Provider
        {
            get
            {
                return this._provider;
            }
            set
            {
                this._provider = value;
            }
        }

        private string _userID;
        public string UserID
        {
            get
            {
                return this._userID;
            }
            set
            {
                this._userID = value;
            }
        }

        private string _password;
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                this._password = value;
            }
        }

        /// <summary>
        /// IntegratedSecurity is a string, not a bool, so whatever text is assigned is kept as it
        /// is.
        /// </summary>
        private string _integratedSecurity;
        public string IntegratedSecurity
        {
            get
            {
                return this._integratedSecurity;
            }
            set
            {
                this._integratedSecurity = value;
            }
        }

        private string _srvProduct;
        public string SrvProduct
        {
            get
            {
                return this._srvProduct;
            }
            set
            {
                this._srvProduct = value;
            }
        }

        private string _location;
        public string Location
        {
            get
            {
                return this._location;
            }
            set
            {
                this._location = value;
            }
        }

        private string _provStr;
        public string ProvStr
        {
            get
            {
                return this._provStr;
            }
            set
            {
                this._provStr = value;
            }
        }

        private string _initialCatalog;
        public string InitialCatalog
        {
            get
            {
                return this._initialCatalog;
            }
            set
            {
                this._initialCatalog = value;
            }
        }

        private string _localLogin;
        public string LocalLogin
        {
            get
            {
                return this._localLogin;
            }
            set
            {
                this._localLogin = value;
            }
        }

        /// <summary>
        /// This is the only connection setting that is not a string, and it defaults to false.
        /// </summary>
        private bool _differentSQLServer;
        public bool DifferentSQLServer
        {
            get
            {
                return this._differentSQLServer;
            }
            set
            {
                this._differentSQLServer = value;
            }
        }

        #endregion connection properties
        /// <summary>
        /// The list is created on the first read of Parameters, so the getter never returns null;
        /// there is no setter, so callers add to and remove from this one list.
        /// </summary>
        private List<SqlParameter> _parameters;
        public List<SqlParameter> Parameters
        {
            get
            {
                if (this._parameters == null)
                {
                    this._parameters = new List<SqlParameter>();
                }

                return this._parameters;
            }
        }
        #endregion properties
    }// public class SqlExecute : MarshalByRefObject
}// namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
