namespace SourceCode.SmartObjects.Services.WorkflowImporter
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using Hosting.Client.BaseAPI;
    using ServiceSDK.Objects;
    using ServiceSDK.Types;
    using Hosting.Server.Interfaces;

    /// <summary>
    /// Extension methods for the workflow import service
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Extension method to convert a service object base SO type to a .NET type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetNetType(this SoType type)
        {
            // Any SoType not listed falls through to System.String.
            switch (type)
            {
                case SoType.Guid:
                    return "System.Guid";
                case SoType.Number:
                    return "System.Int64";
                case SoType.Decimal:
                    return "System.Double";
                case SoType.DateTime:
                    return "System.DateTime";
                case SoType.Hyperlink:
                    return "System.String";
                case SoType.List:
                    return "System.Guid";
                case SoType.Memo:
                    return "System.String";
                case SoType.Password:
                    return "System.String";
                case SoType.Text:
                    return "System.String";
                case SoType.Masked:
                    return "System.String";
                case SoType.Bit:
                    return "System.Int64";
                case SoType.Binary:
                    return "System.String";
                case SoType.File:
                    return "System.String";
                case SoType.Image:
                    return "System.String";
            }

            return "System.String";
        }

        /// <summary>
        /// A generic method to extract a configuration value from the service
        /// </summary>
        /// <typeparam name="T">The type to convert the value to</typeparam>
        /// <param name="service">The service to use</param>
        /// <param name="key">The configuration key to use</param>
        /// <param name="throwIfNullOrEmpty">Whether to throw when the value is missing or empty</param>
        /// <returns></returns>
        public static T GetConfigValue<T>(this ServiceInstance service, string key, bool throwIfNullOrEmpty = true)
        {
            // Only a FormatException from the conversion is rewrapped; the missing-key exception
            // and other conversion failures pass through unchanged.
            try
            {
                // The key itself is passed as the parameter name, so an empty key yields an
                // exception naming nothing.
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentNullException(key);
                }

                // A value whose ToString is empty counts as missing, so a blank setting is treated
                // like an absent one.
                if (service.ServiceConfiguration[key] == null || string.IsNullOrEmpty(service.ServiceConfiguration[key].ToString()))
                {
                    if (throwIfNullOrEmpty)
                    {
                        ThrowHelper.ThrowMissingServiceConfigurationKey(key);
                    }
                    else
                    {
                        // Returns default(T) for a missing optional value, e.g. 0 for int and null
                        // for string.
                        return default(T);
                    }
                }

                // Convert.ChangeType uses the current culture, so "1,5" or "1.5" as a double
                // depends on the host's locale.
                return (T)Convert.ChangeType(service.ServiceConfiguration[key], typeof(T));

            }
            catch (FormatException)
            {
                throw new ArgumentException("Unable to convert " + key + " to type " + typeof(T).Name);
            }
        }

        /// <summary>
        /// A generic method to extract a configuration value from the service
        /// </summary>
        /// <param name="config"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryGetValue<T>(this ServiceConfiguration config, string key, out T value)
        {
            // Never throws for a missing key; only an empty key throws.
            return TryGetValue<T>(config, key, out value, false);
        }

        /// <summary>
        /// A generic method to extract a configuration value from the service
        /// </summary>
        /// <param name="config"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="throwIfNotFound"></param>
        /// <returns></returns>
        public static bool TryGetValue<T>(this ServiceConfiguration config, string key, out T value, bool throwIfNotFound)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(key);
            }

            if (config[key] != null)
            {
                // A direct cast, not a conversion: a stored string read as int throws
                // InvalidCastException rather than returning false.
                value = (T)config[key];
                return true;
            }
            value = default(T);

            // The out value is already default(T) here in case the helper's throw is caught by the
            // caller.
            if (throwIfNotFound)
            {
                ThrowHelper.ThrowMissingServiceConfigurationKey(key);
            }

            return false;
        }

        /// <summary>
        /// Generic method to extract a value from a collection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <param name="key"></param>
        /// <param name="throwNotFound"></param>
        /// <returns></returns>
        public static T TryGetValue<T>(this Dictionary<string, object> collection, string key, bool throwNotFound = false)
        {
            // Unlike the ServiceConfiguration overload, this one converts the value, so a stored
            // "5" can be read as int.
            var type = typeof(T);

            if (!collection.ContainsKey(key))
            {
                if (throwNotFound)
                {
                    ThrowHelper.ThrowMissingCollectionKey(key);
                }

                return default(T);
            }

            // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used; a null
            // entry returns null instead of throwing.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (collection[key] == null)
                {
                    return default(T);
                }

                type = Nullable.GetUnderlyingType(type);
            }

            // A null value for a non-nullable value type throws InvalidCastException here.
            return (T) Convert.ChangeType(collection[key], type);
        }

        /// <summary>
        /// Extension method to combine a URI with a path
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Uri Combine(this Uri uri, string path)
        {
            var url = uri.AbsoluteUri;

            if (url.EndsWith("/"))
            {
                url = url.Substring(0, url.Length - 1);
            }

            if (!path.StartsWith("/"))
            {
                url += "/";
            }

            url += path;

            return new Uri(url);
        }

        /// <summary>
        /// Extension method for the datarow class to set a value to null if value is not initialized
        /// </summary>
        /// <param name="row"></param>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DataRow SetValue(this DataRow row, string columnName, object value)
        {
            // Unknown columns are ignored silently and the row is returned unchanged.
            if (row.Table.Columns[columnName] != null)
            {
                if (value != null) {
                    row[columnName] = value;
                }
                else 
                {
                    // DataRow rejects a plain null, so DBNull marks the missing value.
                    row[columnName] = DBNull.Value;
                }
            }

            return row;

        }
        
        /// <summary>
        /// Impersonates session pass through
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="serverMarshalling">Server marshalling</param>
        /// <param name="sessionCookie">Session cookie</param>
        public static void ImpersonateIfPassThrough(this BaseAPIConnection connection, IServerMarshaling serverMarshalling, string sessionCookie)
        {
            var session = serverMarshalling.GetSessionManagerContext().GetActiveSession(sessionCookie);

            // Nothing is done unless the caller's session uses pass-through.
            if (session.IsPassThroughActive)
            {
                var assembly = Assembly.GetAssembly(connection.GetType());
                // ImpersonateInternal is non-public, so it is reached by reflection; if the method
                // or the ImpersonationType enum is renamed in the client library this fails at run
                // time.
                var impersonateMethod = typeof(BaseAPIConnection).GetMethod(
                    "ImpersonateInternal", 
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
                // Enum.Parse trims surrounding whitespace, so the leading space in the value name
                // still matches.
                var impersonationTypeEnum = Enum.Parse(assembly.GetType("SourceCode.Hosting.Client.BaseAPI.ImpersonationType"), " PassThrough", true);
                impersonateMethod.Invoke(connection, new object[] {
                    session.Owner.PrimaryCredential.FullyQualifiedName.FQN,
                    impersonationTypeEnum,
                    true
                });
            }
        }
    }
}
