using System;
using System.Data.SqlClient;
using SourceCode.Net.TransientFaultRecovery;

namespace SourceCode.Data.Sql
{
    public sealed class SqlDatabaseTransientDecision : RetryDecision
    {
        public SqlDatabaseTransientDecision()
        {
        }

        public SqlDatabaseTransientDecision(string name) : base(name)
        {
        }

        #region IErrorDetectionStrategy<Exception> overrides

        public override bool IsTransientFailure(Exception ex)
        {
            while (ex is not null)
            {
                if (ex is SqlException sqlex)
                {
                    // The SQL Azure documentation states that there are a small subset of error codes
                    // returned from SQL Azure that indicate transient conditions that may warrant a retry.
                    // http://msdn.microsoft.com/en-au/library/ee336261.aspx
                    foreach (SqlError error in sqlex.Errors)
                    {
                        // Every error in the collection is checked, so one transient error among
                        // several is enough to retry.
                        switch (error.Number)
                        {
                            //SQL Error Code: 40501 (Throttling)
                            case 40501:
                                // Throttling details are stored on the exception's Data under the
                                // type names, so a strategy can read the throttling mode later.
                                ThrottlingCondition throttlingCondition = ThrottlingCondition.FromError(error);
                                sqlex.Data[throttlingCondition.ThrottlingMode.GetType().Name] = throttlingCondition.ThrottlingMode.ToString();
                                sqlex.Data[throttlingCondition.GetType().Name] = throttlingCondition;
                                return true;
                            //SQL Error Code: 10928 
                            //The limit for the number of requests per second for a Windows Azure SQL Database account has been reached. For more information about limits for Windows Azure SQL Database, see http://msdn.microsoft.com/en-us/library/windowsazure/dn297523.aspx#BKMK_SubscriptionandAccountLimits.
                            case 10928:
                            //SQL Error Code: 10929
                            //The request limit for the database is %d and has been reached. For more information about the current limits for Windows Azure SQL Database, see http://msdn.microsoft.com/en-us/library/windowsazure/dn297523.aspx#BKMK_SubscriptionandAccountLimits.
                            case 10929:
                            //SQL error code 40197
                            //The service has encountered an error processing your request. Please try again.
                            case 40197:
                            //SQL Error Code: 40613
                            //Database XXXX on server YYYY is not currently available. Please retry the connection later. If the problem persists, contact customer support, and provide them the session tracing ID of ZZZZZ
                            case 40613:
                            //SQL Error Code: 40540
                            //The service has encountered an error processing your request. Please try again.
                            case 40540:
                            //SQL Error Code: 40143
                            //The service has encountered an error processing your request. Please try again.
                            case 40143:
                            //SQL Error Code: 233
                            //The client was unable to establish a connection because of an error during connection initialization process before login. Possible causes include the following: the client tried to connect to an unsupported version of SQL Server; the server was too busy to accept new connections; or there was a resource limitation (insufficient memory or maximum allowed connections) on the server. 
                            case 233:
                            //SQL Error Code: 10060
                            //A connection was successfully established with the server, but then an error occurred during the login process. (provider: TCP Provider, error: 0 - A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond.)
                            case 10060:
                            //SQL Error Code: 20
                            case 20:
                            //SQL Error Code: 10053
                            //A transport-level error has occurred when receiving results from the server. An established connection was aborted by the software in your host machine.
                            case 10053:
                            //SQL Error Code: 64
                            //A connection was successfully established with the server, but then an error occurred during the login process. (provider: TCP Provider, error: 0 - The specified network name is no longer available.)
                            case 64:
                            //SQL Error Code: 10054
                            //A transport-level error has occurred when sending the request to the server. (provider: TCP Provider, error: 0 - An existing connection was forcibly closed by the remote host.)
                            case 10054:
                                return true;
                        }
                    }
                }
                else if (ex is TimeoutException)
                {
                    return true;
                }

                // Only non-matching exceptions recurse into the inner exception; the first
                // exception that matches stops the search.
                if (ex.InnerException is not null)
                {
                    return IsTransientFailure(ex.InnerException);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Values from -3 to -1 are client-side conditions; the rest count up from 1 in declaration
        /// order.
        /// </summary>
        private enum ProcessNetLibErrorCode
        {
            ZeroBytes = -3,
            Timeout = -2,
            Unknown = -1,
            InsufficientMemory = 1,
            AccessDenied,
            ConnectionBusy,
            ConnectionBroken,
            ConnectionLimit,
            ServerNotFound,
            NetworkNotFound,
            InsufficientResources,
            NetworkBusy,
            NetworkAccessDenied,
            GeneralError,
            IncorrectMode,
            NameNotFound,
            InvalidConnection,
            ReadWriteError,
            TooManyHandles,
            ServerError,
            SSLError,
            EncryptionError,
            EncryptionNotSupported
        }
        #endregion
    }

    /// <summary>
    /// Identifies a throttled resource together with the kind of throttling applied to it.
    /// </summary>
    public struct ThrottleResource
    {
        /// <summary>
        /// Simple wrapper around the enum
        /// </summary>
        public ThrottledResourceType ThrottledResourceType { get; }

        /// <summary>
        /// Simple wrapper around the enum
        /// </summary>
        public ThrottlingType ThrottlingType { get; }

        /// <summary>
        /// Constructor that takes a resource type and the threshold that has been passed
        /// </summary>
        public ThrottleResource(ThrottledResourceType throttledResourceType, ThrottlingType throttlingType)
        {
            ThrottledResourceType = throttledResourceType;
            ThrottlingType = throttlingType;
        }

        #region Operators
        /// <summary>
        /// Equals function override
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is ThrottleResource)
            {
                ThrottleResource custObj = (ThrottleResource)obj;
                return ((custObj.ThrottledResourceType == ThrottledResourceType) && (custObj.ThrottlingType == ThrottlingType));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the Hash COde
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() =>
            (int)ThrottledResourceType ^ (int)ThrottlingType * 3;

        /// <summary>
        /// Equals Operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(ThrottleResource left, ThrottleResource right) =>
            (left.ThrottledResourceType == right.ThrottledResourceType) && (left.ThrottlingType == right.ThrottlingType);

        /// <summary>
        /// Equals Operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(ThrottleResource left, ThrottleResource right) =>
            (left.ThrottledResourceType != right.ThrottledResourceType) || ((left.ThrottlingType != right.ThrottlingType));

        #endregion
    }
}
