/*
 * Builds Badger gateway URIs by resolving relative paths against a base URI, following standard
 * relative-reference rules. A base ending in a slash keeps its last segment; a base without one
 * has its last segment replaced. Provider builders produce .../environments/{id}/providers/{aad or
 * spo}/instances/{name}/. Each sub-resource builder first checks the name, then resolves one more
 * segment against that instance URI. Because the instance URI ends in a slash, the new segment is
 * appended rather than replacing the name. Sql builders produce valets/sqs paths for a server and
 * for a database on it.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
    internal static class BadgerQueryBuilder
    {
        internal static class Health
        {
            internal static Uri BuildBadgerPingUri(Uri baseUri)
            {
                // The last segment here is lowercase ping, while the Armadillo builder uses
                // Health.
                var resolvedPingUri = new Uri(baseUri, Constants.Api + "/" + GlobalVariables.BadgerApiVersion + "/" + "ping");
                return resolvedPingUri;
            }
        }
        
        internal static class Provider
        {
            /// <summary>
            /// The Guid fills the environments segment, although the parameter is named
            /// subscriptionId. The trailing slash after providers keeps later relative paths below
            /// it.
            /// </summary>
            internal static Uri BuildProvidersQuery(Uri baseUri, Guid subscriptionId)
            {
                var databasePath = 
                    Constants.Api + "/" +
                    GlobalVariables.BadgerApiVersion + "/" +
                    "environments" + "/" +
                    subscriptionId.ToString("D") + "/" +
                    "providers" + "/";

                var resolvedProvidersUri = new Uri(
                    baseUri,
                    databasePath
                );

                return resolvedProvidersUri;
            }

            /// <summary>
            /// The name is checked first, then the Aad type selects the aad segment, and every
            /// other value, including Unknown, selects spo.
            /// </summary>
            internal static Uri BuildProviderInstanceQuery(Uri baseUri, Guid environmentId, string instanceName, ProviderType providerType)
            {
                if (Utility.ContainsIllegalCharacter(instanceName))
                {
                    throw new ArgumentException("Invalid instanceName");
                }

                string providerInstancePath;
                
                if (providerType == ProviderType.Aad)
                {
                    providerInstancePath =
                        Constants.Api + "/" +
                        GlobalVariables.BadgerApiVersion + "/" +
                        "environments" + "/" + 
                        environmentId.ToString("D") + "/" +
                        "providers/aad/instances" + "/" +
                        instanceName + "/";
                }
                else
                {
                    providerInstancePath =
                        Constants.Api + "/" +
                        GlobalVariables.BadgerApiVersion + "/" +
                        "environments" + "/" +
                        environmentId.ToString("D") + "/" +
                        "providers/spo/instances" + "/" +
                        instanceName + "/";
                }

                var resolvedProvidersUri = new Uri(
                    baseUri,
                    providerInstancePath
                );

                return resolvedProvidersUri;
            }
            

            internal static Uri BuildProviderInstanceScheduleQuery(Uri baseUri, Guid environmentId, string instanceName, ProviderType providerType)
            {
                // The same check runs again inside BuildProviderInstanceQuery, so an illegal name
                // already throws here, before any URI is built.
                if (Utility.ContainsIllegalCharacter(instanceName))
                {
                    throw new ArgumentException("Invalid instanceName");
                }
                
                
                var resourcePath = "schedule";
                var resolvedProviderUri = new Uri(BuildProviderInstanceQuery(baseUri, environmentId, instanceName, providerType), resourcePath);
                return resolvedProviderUri;
            }
            
            internal static Uri BuildProviderInstanceCancelQuery(Uri baseUri, Guid environmentId, string instanceName, ProviderType providerType)
            {
                if (Utility.ContainsIllegalCharacter(instanceName))
                {
                    throw new ArgumentException("Invalid instanceName");
                }
                
                
                var resourcePath = "cancel";
                // This is composed in the same way as schedule, giving
                // .../instances/{name}/cancel.
                var resolvedProviderUri = new Uri(BuildProviderInstanceQuery(baseUri, environmentId, instanceName, providerType), resourcePath);
                return resolvedProviderUri;
            }
            
            internal static Uri BuildProviderInstanceScheduleStatusQuery(Uri baseUri, Guid environmentId, string instanceName, ProviderType providerType, bool isScheduleEnabled)
            {
                if (Utility.ContainsIllegalCharacter(instanceName))
                {
                    throw new ArgumentException("Invalid instanceName");
                }
               
                // The bool is interpolated with its ToString, so the path ends in
                // scheduleEnabled/True or scheduleEnabled/False with a capital first letter.
                var resourcePath = $"schedule/scheduleEnabled/{isScheduleEnabled}";
                var resolvedProviderUri = new Uri(BuildProviderInstanceQuery(baseUri, environmentId, instanceName, providerType), resourcePath);
                return resolvedProviderUri;
            }
            
            internal static Uri BuildProviderInstanceDatabaseQuery(Uri baseUri, Guid environmentId, string instanceName, ProviderType providerType)
            {
                if (Utility.ContainsIllegalCharacter(instanceName))
                {
                    throw new ArgumentException("Invalid instanceName");
                }
                
                
                var resourcePath = "database";
                // Database, audit, notify and watermark below all follow the schedule pattern,
                // each appending its one segment after the instance name.
                var resolvedProviderUri = new Uri(BuildProviderInstanceQuery(baseUri, environmentId, instanceName, providerType), resourcePath);
                return resolvedProviderUri;
            }
            
            internal static Uri BuildProviderInstanceAuditQuery(Uri baseUri, Guid environmentId, string instanceName, ProviderType providerType)
            {
                if (Utility.ContainsIllegalCharacter(instanceName))
                {
                    throw new ArgumentException("Invalid instanceName");
                }
                
                
                var resourcePath = "audit";
                var resolvedProviderUri = new Uri(BuildProviderInstanceQuery(baseUri, environmentId, instanceName, providerType), resourcePath);
                return resolvedProviderUri;
            }
            
            internal static Uri BuildProviderInstanceNotifyQuery(Uri baseUri, Guid environmentId, string instanceName, ProviderType providerType)
            {
                if (Utility.ContainsIllegalCharacter(instanceName))
                {
                    throw new ArgumentException("Invalid instanceName");
                }
                
                
                var resourcePath = "notify";
                var resolvedProviderUri = new Uri(BuildProviderInstanceQuery(baseUri, environmentId, instanceName, providerType), resourcePath);
                return resolvedProviderUri;
            }
            
            internal static Uri BuildProviderInstanceWatermarkQuery(Uri baseUri, Guid environmentId, string instanceName, ProviderType providerType)
            {
                if (Utility.ContainsIllegalCharacter(instanceName))
                {
                    throw new ArgumentException("Invalid instanceName");
                }
                
                var resourcePath = "watermark";
                var resolvedProviderUri = new Uri(BuildProviderInstanceQuery(baseUri, environmentId, instanceName, providerType), resourcePath);
                return resolvedProviderUri;
            }
        }
        
        internal static class Sql
        {
            internal static Uri BuildIdentitySqlServerInstanceQuery(Uri baseUri, string serverFqn)
            {
                // The server name is inserted as the final segment with no trailing slash, so a
                // relative path resolved against this URI would replace it.
                if (Utility.ContainsIllegalCharacter(serverFqn))
                {
                    throw new ArgumentException("Invalid serverFqn");
                }

                var resolvedValetUri = new Uri(
                    baseUri,
                    Constants.Api + "/" +
                    GlobalVariables.BadgerApiVersion + "/" +
                    "valets/sqs" + "/" +
                    serverFqn);

                return resolvedValetUri;
            }

            internal static Uri BuildIdentitySqlDatabaseInstanceQuery(Uri baseUri, string serverFqn, string databaseName)
            {
                if (Utility.ContainsIllegalCharacter(serverFqn))
                {
                    throw new ArgumentException("Invalid serverFqn");
                }

                if (Utility.ContainsIllegalCharacter(databaseName))
                {
                    throw new ArgumentException("Invalid databaseName");
                }

                // Both names are checked first. The path is valets/sqs/{server}/sqd/{database},
                // also with no trailing slash.
                var resolvedValetUri = new Uri(
                    baseUri,
                    Constants.Api + "/" +
                    GlobalVariables.BadgerApiVersion + "/" +
                    "valets/sqs" + "/" +
                    serverFqn + "/" +
                    "sqd" + "/" +
                    databaseName);

                return resolvedValetUri;
            }
        }
    }
}
