/*
 * Static helpers for a SharePoint-backed SmartObject service: they derive names for instances,
 * service objects, SmartObjects and authentication resources, fetch SmartObject data over per-call
 * server connections, normalise URLs and field values, and find a site's authentication realm.
 * Most naming methods delegate to ServiceInstanceArtifactNaming and pass the joined text through
 * SmartObjectDefinition.GetNameFromDisplay, so system names follow from display names. Each server
 * method opens its own connection from the given connection string; no connection or other state
 * is shared between calls. GetSPSiteInfo probes a site with an empty bearer token and hands the
 * WWW-Authenticate challenge to SPSiteInfo, which extracts the realm and decides between
 * on-premises and online.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Xml.XPath;

using Microsoft.SharePoint.Client;

using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers {
    public static class ConfigHelper
    {
        public const string SharePointRemoteEventReceiverName = "CALRELIO Event Receiver";

        public static string BaseDocumentSetId { get { return "0x0120D520"; } }

        #region GenerateSmartObjectSystemNames

        /// <summary>
        /// Builds the display name first and converts it, so the system name stays in step with
        /// GenerateInstanceDisplayName for the same URL.
        /// </summary>
        public static string GenerateInstanceSystemName(string siteUrl)
        {
            return SmartObjectDefinition.GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl));
        }

        /// <summary>
        /// Uses the same FormatUrlForNaming call, with the flag set to true, as
        /// GenerateOAuthResourceName, so both return the same string for a given URL.
        /// </summary>
        public static string GenerateInstanceDisplayName(string siteUrl)
        {
            return ServiceInstanceArtifactNaming.FormatUrlForNaming(siteUrl, true);
        }

        public static string GenerateServiceObjectSystemName(string displayName)
        {
            return ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(displayName);
        }

        /// <summary>
        /// Four-part overload: root web URL, list title, server-relative URL and entity type name
        /// go to the naming library; the attachments and field overloads below build on its result.
        /// </summary>
        public static string GenerateServiceObjectSystemName(string rootWebUrl, string listTitle, string listServerRelativeUrl, string listEntityTypeName)
        {
            return ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(rootWebUrl, listTitle, listServerRelativeUrl, listEntityTypeName);
        }

        public static string GenerateAttachmentsServiceObjectDisplayName(string listTitle)
        {
            // The list title, a space, then the localised attachments label; for a list titled
            // Tasks this is "Tasks " followed by the label.
            return listTitle + " " + Resources.label_Attachments;
        }

        public static string GenerateAttachmentsServiceObjectSystemName(string listServerRelativeUrl)
        {
            // Unlike the display name, this system name is keyed on the list's server-relative
            // URL, and the joined string is normalised by GetNameFromDisplay.
            return SmartObjectDefinition.GetNameFromDisplay(listServerRelativeUrl + " " + Resources.label_Attachments);
        }

        public static string GenerateAttachmentsServiceObjectSystemName(string rootWebUrl, string listTitle, string listServerRelativeUrl, string listEntityTypeName)
        {
            // Appends the label to the four-part service object system name and normalises the
            // whole again, so it matches GenerateServiceObjectSystemName for the same list.
            return SmartObjectDefinition.GetNameFromDisplay(GenerateServiceObjectSystemName(rootWebUrl, listTitle, listServerRelativeUrl, listEntityTypeName) + " " + Resources.label_Attachments);
        }

        public static string GenerateAttachmentsSmartObjectSystemName(string siteUrl, string listTitle, string listServerRelativeUrl, string listEntityTypeName)
        {
            // Prefixes the instance display name to the attachments service object name; siteUrl
            // is passed as that overload's rootWebUrl argument, and the joined string is
            // normalised once more.
            return SmartObjectDefinition.GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl) + " " + GenerateAttachmentsServiceObjectSystemName(siteUrl, listTitle, listServerRelativeUrl, listEntityTypeName));
        }

        public static string GenerateFieldObjectSystemName(string displayName, string propName)
        {
            // The display name and property name are joined by a space and normalised; the
            // overload below puts the four-part service object system name in place of the display
            // name.
            return SmartObjectDefinition.GetNameFromDisplay(displayName + " " + propName);
        }

        public static string GenerateFieldObjectSystemName(string rootWebUrl, string listTitle, string listServerRelativeUrl, string listEntityTypeName, string propName)
        {
            return SmartObjectDefinition.GetNameFromDisplay(GenerateServiceObjectSystemName(rootWebUrl, listTitle, listServerRelativeUrl, listEntityTypeName) + " " + propName);
        }

        public static string GenerateFolderSystemName(string siteUrl, string prefix)
        {
            // Combines the site's instance display name with the given prefix before normalising.
            return SmartObjectDefinition.GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl) + " " + prefix);
        }

        public static string GenerateSmartObjectSystemName(string siteUrl, string serviceObjectSystemName)
        {
            return ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(siteUrl, serviceObjectSystemName);
        }

        public static string GenerateManagmentSmartObjectSystemName(string siteUrl, ManagmentSmartObjectType type)
        {
            return ServiceInstanceArtifactNaming.GenerateManagmentSmartObjectSystemName(siteUrl, type);
        }

        public static string GenerateOAuthResourceName(string siteUrl)
        {
            return ServiceInstanceArtifactNaming.FormatUrlForNaming(siteUrl, true);
        }

        public static string GenerateOAuthResourceNameWithRealmGuid(string realmGuid)
        {
            // Realm-based resource names differ only by prefix (S2S, SPUP, AAD, MSO, MSOA, SP),
            // which keeps names for the same realm apart; realm abc gives "S2S - abc".
            return "S2S - " + realmGuid;
        }

        public static string GenerateSPUPResourceNameWithRealmGuid(string realmGuid)
        {
            return "SPUP - " + realmGuid;
        }

        public static string GenerateAADResourceName(string siteUrl)
        {
            // AAD names built from a site URL format it with the flag false, whereas the instance
            // and OAuth names pass true.
            return "AAD - " + ServiceInstanceArtifactNaming.FormatUrlForNaming(siteUrl, false);
        }

        public static string GenerateAADResourceNameWithRealmGuid(string realmGuid)
        {
            return "AAD - " + realmGuid;
        }

        public static string GenerateMSOResourceName(string realm)
        {
            return "MSO - " + realm;
        }

        public static string GenerateMSOAppOnlyResourceName(string realm)
        {
            return "MSOA - " + realm;
        }

        public static string GenerateSPResourceName(string realm)
        {
            return "SP - " + realm;
        }

        #endregion GenerateSmartObjectSystemNames

        public static SmartObject GetSmartObject(string smartObjectSystemName, string hostServerConnString)
        {
            // A fresh client connection is created for each call and closed and disposed in
            // finally, whether the lookup returns or throws.
            var smoHelper = new SmartObjectClientServer();

            try
            {
                smoHelper.CreateConnection();
                smoHelper.Connection.Open(hostServerConnString);

                return smoHelper.GetSmartObject(smartObjectSystemName);
            }
            catch (Exception ex)
            {
                // Failures surface as a plain Exception carrying only the original message; the
                // original type and inner exception are not passed on, so callers can only inspect
                // the message text.
                throw new Exception(ex.Message);
            }
            finally
            {
                smoHelper.Connection.Close();
                smoHelper.Connection.Dispose();
            }
        }

        /// <summary>
        /// Same connection lifetime and error wrapping as the name overload, but the lookup is by
        /// Guid.
        /// </summary>
        public static SmartObject GetSmartObject(Guid smartObjectGuid, string hostServerConnString)
        {
            var smoHelper = new SmartObjectClientServer();

            try
            {
                smoHelper.CreateConnection();
                smoHelper.Connection.Open(hostServerConnString);

                return smoHelper.GetSmartObject(smartObjectGuid);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                smoHelper.Connection.Close();
                smoHelper.Connection.Dispose();
            }
        }

        /// <summary>
        /// Maps an update method name to its create-style counterpart and returns the display names
        /// of that method's required properties: for a list "UpdateItem" becomes "CreateItem", for
        /// a document library "UpdateDocumentMetadataById" becomes "UploadDocument". Replace
        /// changes every occurrence, a name without a match is used as given, and the result is a
        /// lazy sequence evaluated on enumeration.
        /// </summary>
        public static IEnumerable<string> GetSmartFormRequiredPropertiesFromSmOMethod(SmartObject smartObject, string methodSystemName, bool isDocLib)
        {
            // Using the UploadDocument for document library operation and the Create for list operations
            methodSystemName = isDocLib ? methodSystemName.Replace("UpdateDocumentMetadataById", "UploadDocument") : methodSystemName.Replace("Update", "Create");
            return smartObject.Methods[methodSystemName].RequiredProperties.Cast<SmartProperty>().Select(property => property.Metadata.DisplayName);
        }

        public static string ParseFieldValueXml(string value)
        {
            // Only text starting with "<object type=" in any case is parsed; anything else is
            // returned unchanged, and value must not be null because StartsWith is called on it.
            if (value.StartsWith("<object type=", StringComparison.OrdinalIgnoreCase))
            {
                // <object type="Text">jd99e3a281d57bc51bf69e859ec76c3b28472ab50</object>
                var valueXml = XElement.Parse(value);
                // XElement.Parse throws on malformed XML. The attribute lookup is case-sensitive,
                // so "<OBJECT TYPE=...>" passes the prefix check but fails here and is returned as
                // raw XML.
                if (valueXml.Attribute("type") != null)
                {
                    // Value is the element's concatenated text content, so the sample above yields
                    // only the text between the tags.
                    return valueXml.Value;
                }
            }

            return value;
        }

        /// <summary>
        /// Returns "name|type" entries for properties whose typeasstring element is User or
        /// UserMulti: a property AssignedTo of type UserMulti gives "AssignedTo|UserMulti". An
        /// empty list means no user-typed properties were found.
        /// </summary>
        public static List<string> GetSmartObjectPrincipalPropertiesCollection(string smartObjectSystemName, string methodSystemName, string hostServerConnString)
        {
            var userProperties = new List<string>();
            var smoMngmtHelper = new SmartObjectManagementServer();

            try
            {
                smoMngmtHelper.CreateConnection();
                smoMngmtHelper.Connection.Open(hostServerConnString);

                using (var smoDef = new SmartObjectDefinition())
                {
                    // Reads the definition XML through the management server and inspects only the
                    // first execution block of the named method and the first service object
                    // within it.
                    smoDef.FromXml(smoMngmtHelper.GetSmartObjectDefinition(smartObjectSystemName));
                    foreach (ServiceObjectProperty prop in smoDef.Methods[methodSystemName].ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Properties)
                    {
                        // Properties without a typeasstring element are skipped; the null check
                        // below also covers an element that resolves to null.
                        if (!prop.Metadata.ServiceElements.ContainsName("typeasstring"))
                        {
                            continue;
                        }

                        var el = prop.Metadata.ServiceElements["typeasstring"];
                        if (el == null)
                        {
                            continue;
                        }

                        // keep the value to differentiate between single and multi select users.
                        if (el.Value.Equals("User", StringComparison.OrdinalIgnoreCase) || el.Value.Equals("UserMulti", StringComparison.OrdinalIgnoreCase))
                        {
                            // The type is matched case-insensitively but stored as read, so the
                            // suffix keeps the casing found in the definition.
                            userProperties.Add(prop.Name + "|" + el.Value);
                        }
                    }
                }

                return userProperties;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // The management connection is closed and disposed on both success and failure.
                smoMngmtHelper.Connection.Close();
                smoMngmtHelper.Connection.Dispose();
            }
        }

        public static string GetSmartObjectId(string smartObjectSystemName, string hostServerConnString)
        {
            // Returns the string form of Guid.Empty, not null, when no single SmartObject matches.
            return GetSmartObjectGuid(smartObjectSystemName, hostServerConnString).ToString();
        }

        public static Guid GetSmartObjectGuid(string smartObjectSystemName, string hostServerConnString)
        {
            var smoHelper = new SmartObjectClientServer();
            smoHelper.CreateConnection();
            smoHelper.Connection.Open(hostServerConnString);

            // return Guid.Empty if can't get the smo guid
            var smoGuid = GetSmartObjectGuid(smoHelper, smartObjectSystemName);

            smoHelper.Connection.Close();
            smoHelper.Connection.Dispose();

            return smoGuid;
        }

        public static Guid GetSmartObjectGuid(SmartObjectClientServer clientServer, string smartObjectSystemName)
        {
            try
            {
                // Requests exactly one name and returns its Guid only when exactly one SmartObject
                // comes back; zero or several results give Guid.Empty.
                var smos = clientServer.GetSmartObjects(new[] { smartObjectSystemName });
                return smos.Length == 1 ? smos[0].Guid : Guid.Empty;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public static Dictionary<string, string> GetServiceObjectPropertyMetaData(SmartObject smartObject, string smartObjectPropertyName)
        {
            var soPropMetaData = new Dictionary<string, string>();

            // The property metadata will be stored in the service object property's service elements
            // Loop all the smopropeties from the smartobject and get match the required property
            // Check if its service object properties
            // Get all the service members associated with this service object property
            // Populate the dictionary with the value
            var soProp = (from SmartProperty prop in smartObject.Properties
            where StringComparer.OrdinalIgnoreCase.Equals(smartObjectPropertyName, prop.Name)
            select prop).FirstOrDefault();

            // The name match is case-insensitive and the first matching property wins; an unknown
            // name yields an empty dictionary, not null.
            if (soProp == null)
            {
                return soPropMetaData;
            }

            // Get all the service members associated with this service object property
            foreach (ServiceElement item in from ServiceElement item in soProp.Metadata.ServiceElements
            select item)
            {
                // Dictionary.Add throws ArgumentException if two service elements share a name;
                // keys use the default case-sensitive comparer.
                soPropMetaData.Add(item.Name, item.Value);
            }

            return soPropMetaData;
        }

        public static string GetServiceObjectNameFromSmartObjectSystemName(string smartObjectSystemName, string serviceInstanceName)
        {
            // Ensures the prefix ends with an underscore: "Site" becomes "Site_" and "Site_" stays
            // as is, so instance Site and SmartObject Site_Tasks give Tasks.
            var possiblePrefix = serviceInstanceName;
            if (!serviceInstanceName.EndsWith("_", StringComparison.OrdinalIgnoreCase))
            {
                possiblePrefix = serviceInstanceName + "_";
            }

            // Replace is ordinal and removes every occurrence, not only a leading prefix; without
            // the prefix the name comes back unchanged.
            return smartObjectSystemName.Replace(possiblePrefix, string.Empty);
        }

        public static string GetSiteRootUrl(Uri siteUrl)
        {
            return siteUrl.Scheme + "://" + siteUrl.Authority;
        }

        public static List<ContentType> GetDocumentSetContentTypes(List list)
        {
            var documentSetContentTypes = new List<ContentType>();
            // Any list that is not a document library yields an empty list. BaseType and
            // ContentTypes must already be loaded by the client context, since reading an unloaded
            // CSOM property throws.
            if (list.BaseType.Equals(BaseType.DocumentLibrary))
            {
                documentSetContentTypes.AddRange(list.ContentTypes.Where(ct => ct.IsDocumentSetContentType()));
            }

            return documentSetContentTypes;
        }

        public static string CombineUrlWithRelativeUrl(string url, string relativeUrl, bool stripStartAndTrailingSlash = false, bool returnFullUrl = false)
        {
            return ServiceInstanceArtifactNaming.CombineUrlWithRelativeUrl(url, relativeUrl, stripStartAndTrailingSlash, returnFullUrl);
        }

        /// <summary>
        /// Begin combining from the 1st element in the list.
        /// </summary>
        public static string CombineUrlParts(List<string> urlValues)
        {
            // Merges URL fragments so that text where one part's end repeats the next part's start
            // appears only once.
            var preFixedList = new List<string>();
            var combinedString = string.Empty;

            // handle the scenario like input Url as https:/web.com and relativeUrl as lists/custom
            foreach (var value in urlValues)
            {
                var update = value;

                // Add 1 missing / then dont need to fix in the loop.
                if (!update.StartsWith("/") && !update.StartsWith("http"))
                {
                    // Relative parts get one leading slash; parts already starting with a slash or
                    // with http keep their start.
                    update = "/" + value;
                }

                // Every part is lower-cased and loses trailing slashes, so the result is entirely
                // lower case and never ends with a slash.
                preFixedList.Add(update.TrimEnd('/').ToLower());
            }

            // Something to combine with.
            if (preFixedList.Count > 1)
            {
                while (preFixedList.Count > 1)
                {
                    var combined = string.Empty;
                    var part1 = preFixedList[0];
                    var part2 = preFixedList[1];
                    // Tries each overlap length from 1 to the shorter part's length, comparing
                    // part1's last i characters with part2's first i; later matches overwrite
                    // earlier ones, so the longest overlap wins.
                    for (int i = 1; i <= Math.Min(part1.Length, part2.Length); i++)
                    {
                        var start = part1.Length - i;
                        var test1 = part1.Substring(start, part1.Length - start);
                        var test2 = part2.Substring(0, i);
                        if (test1.Equals(test2, StringComparison.InvariantCultureIgnoreCase))
                        {
                            var common = test1;
                            // Replace removes every occurrence of the overlap from both parts, not
                            // only the matching edge, before it is put back once between them.
                            var first = part1.Replace(common, string.Empty);
                            var second = part2.Replace(common, string.Empty);
                            combined = first + common + second;
                        }
                    }

                    // Just add the 2 together.
                    if (string.IsNullOrEmpty(combined))
                    {
                        combined = part1 + part2;
                    }

                    combinedString = combined;

                    // Removing the first part and overwriting the new first with the merge shrinks
                    // the list by one per pass, folding left to right until one string remains.
                    preFixedList.RemoveAt(0);
                    preFixedList[0] = combinedString;
                }
            } else
            {
                // A single part is returned after normalisation; an empty list throws
                // ArgumentOutOfRangeException here.
                combinedString = preFixedList[0];
            }

            return combinedString;
        }

        #region SmartObjectManagementServer

        public static SmartObjectExplorer GetSmartObjects(string[] names,string connectionString)
        {
            SmartObjectManagementServer server = new SmartObjectManagementServer();
            server.CreateConnection();
            // The using block disposes the connection when the method returns or throws.
            using(server.Connection)
            {
                server.Connection.Open(connectionString);
                return server.GetSmartObjects(names);
            }
        }

        public static SmartObjectExplorer GetSmartObjects(Guid[] guids, string connectionString)
        {
            // Guid overload with the same connection handling as the name overload.
            SmartObjectManagementServer server = new SmartObjectManagementServer();
            server.CreateConnection();
            using (server.Connection)
            {
                server.Connection.Open(connectionString);
                return server.GetSmartObjects(guids);
            }
        }

        #endregion


        public static SPSiteInfo GetSPSiteInfo(string siteUrl)
        {
            // Finds the realm by calling the site's client.svc endpoint and reading the
            // WWW-Authenticate challenge carried by the expected error response.
            WebRequest request = WebRequest.Create(siteUrl + "/_vti_bin/client.svc");
            SPSiteInfo result = null;

            // The header is added in "name: value" form with an empty token, so the server is
            // expected to reject the request and return its challenge.
            request.Headers.Add("Authorization: Bearer ");

            try
            {
                // A successful response leaves result null, which ends in the realm-not-found
                // exception below.
                using (request.GetResponse())
                {
                    // will be thrown so code path should not successfully run.
                }
            }
            catch (WebException ex)
            {
                // Exceptions thrown in this catch are not handled by the catch (Exception) clause
                // below, so callers receive WebExceptions with message RESPONSENULL or NOTFOUND,
                // or the original WebException when no challenge header exists.
                if(ex.Response == null)
                {
                    throw new WebException("RESPONSENULL", ex);
                }

                if (ex.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.NotFound)
                {
                    throw new WebException("NOTFOUND", ex);
                }

                string bearerResponseHeader = ex.Response.Headers["WWW-Authenticate"];
                if (string.IsNullOrEmpty(bearerResponseHeader))
                {
                    throw;
                }

                result = new SPSiteInfo(bearerResponseHeader);
            }
            catch (Exception ex)
            {
                // Other failures during the request are rethrown as a plain Exception with the
                // original message only.
                throw new Exception(ex.Message);
            }
            
            // A challenge with no readable realm also ends here; the inner exception message
            // REALMNULL marks this case for callers.
            if (result == null || string.IsNullOrEmpty(result.RealmGuid))
            {
                throw new Exception(Resources.error_RealmNotFound + siteUrl, new Exception("REALMNULL"));
            }

            return result;
        }
    }

    /// <summary>
    /// Parses a bearer challenge header into a realm value and an on-premises flag; with no realm
    /// token in the header, IsOnPrem stays false and RealmGuid stays null.
    /// </summary>
    public class SPSiteInfo
    {
        public bool IsOnPrem { get; private set; }

        public string RealmGuid { get; private set; }

        public SPSiteInfo(string bearerResponseHeader)
        {
            // Bearer realm=
            const string realmToken = "Bearer realm=\"";
            int realmIndex = bearerResponseHeader.IndexOf(realmToken, StringComparison.Ordinal);
            if (realmIndex < 0)
            {
                return;
            }

            int realmStartIndex = realmIndex + realmToken.Length;
            
            // At least one character must follow the token; a header ending right after the
            // opening quote leaves both properties at their defaults.
            if (bearerResponseHeader.Length > realmStartIndex)
            {
                // Get realm
                Guid parsedGuid;
                // Takes exactly 36 characters, the length of a hyphenated Guid string, and keeps
                // them only if Guid.TryParse accepts them; a shorter tail gives an empty string,
                // which fails the parse.
                var realmGuidValue = bearerResponseHeader.Length >= realmStartIndex + 36 ? bearerResponseHeader.Substring(realmStartIndex, 36) : string.Empty;
                if(Guid.TryParse(realmGuidValue, out parsedGuid))
                {
                    this.RealmGuid = realmGuidValue; 
                }

                if (string.IsNullOrEmpty(this.RealmGuid))
                {
                    // maybe it doesn't have a guid send the whole thing between bearer secured token
                    var securedRealm = new System.Text.RegularExpressions.Regex(string.Format("{0}(\"[^\"]*\"|[^,\"]*)\"", realmToken));

                    // The regex captures the text up to the next quote, so
                    // realm="abc",client_id=... yields abc; with no match the group value is
                    // empty, which GetSPSiteInfo reports as a missing realm.
                    string realmString = securedRealm.Match(bearerResponseHeader).Groups[1].Value;
                    this.RealmGuid = realmString;
                }

                //if its msonline
                var issuer = this.GetAppSetting("MSOnlineTrustedIssuers", true);
                var site = this.GetAppSetting("MSOnlineAuthorizationUri", true);

                if(issuer == null)
                {
                    issuer = "https://sts.windows.net/*/";
                }

                // The site counts as online only when the header contains both issuer and site, or
                // contains login.microsoftonline.com; otherwise IsOnPrem is true, and any header
                // containing login.microsoftonline.com gives false.
                if(site == null)
                {
                    site = "login.windows.net";
                }
                
                // fail back will always be a safe on-prem
                IsOnPrem = (bearerResponseHeader.IndexOf(issuer, StringComparison.OrdinalIgnoreCase) < 0 || bearerResponseHeader.IndexOf(site, StringComparison.OrdinalIgnoreCase) < 0) && bearerResponseHeader.IndexOf("login.microsoftonline.com", StringComparison.OrdinalIgnoreCase) < 0;
            }
        }

        internal string GetAppSetting(string key, bool optionalSetting = false)
        {
            // CALRELIO doesnt have web.config on its services
            var fileMap = new System.Configuration.ExeConfigurationFileMap();
            // OpenExeConfiguration(path) loads path plus ".config", so this reads the .config file
            // beside the executing assembly, reopened on every call.
            fileMap.ExeConfigFilename = System.Reflection.Assembly.GetExecutingAssembly().Location;

            var setting = System.Configuration.ConfigurationManager.OpenExeConfiguration(fileMap.ExeConfigFilename).AppSettings.Settings[key];

            // A missing required key throws; a missing optional key returns null.
            if (!optionalSetting && setting == null)
            {
                throw new Exception(String.Format("cannot get setting {0}", key));
            }
            
            return setting == null ? null : setting.Value;
        }
    }
}
