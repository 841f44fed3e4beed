/*
 * Extension methods that register a service instance's configuration settings, read them back, and
 * use them to shape the service's objects, folders and runtime values. The
 * Add…ConfigurationSettings methods store every default as a string, and the Get… readers parse
 * those strings back into booleans, enums, headers or certificates. The builder methods (header
 * and token properties, serialization objects, links, folders) change the instance's
 * ServiceObjects and ServiceFolders collections. The runtime helpers (headers, username token,
 * credentials, certificate, error text) only read from the instance. Folders are looked up by
 * display name and created lazily with a unique system name, so repeated calls reuse the same
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SourceCode.SmartObjects.Services.Endpoints.Common.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    public static class ServiceInstanceExtensions
    {
        /// <summary>
        /// Registers the serialization, naming and debugging settings with string defaults produced
        /// by bool.ToString ("True" or "False"). The matching Get… readers parse them back with
        /// Boolean.TryParse, which ignores case.
        /// </summary>
        public static void AddDefaultConfigurationSettings(this ServiceInstance serviceInstance)
        {
            serviceInstance.ServiceConfiguration.Add(Resources.SerializationCompress, false, false.ToString());
            serviceInstance.ServiceConfiguration.Add(Resources.SerializationIncludeAllAssemblyTypes, false, true.ToString());
            serviceInstance.ServiceConfiguration.Add(Resources.Names_AppendPropertyTypes, false, true.ToString());
            serviceInstance.ServiceConfiguration.Add(Resources.Names_UseMethodFullName, false, true.ToString());
            serviceInstance.ServiceConfiguration.Add(Resources.DebuggingEnabled, false, false.ToString());
            serviceInstance.ServiceConfiguration.Add(Resources.IncludeNonSerializableProperties, false, false.ToString());
        }

        public static void AddDefaultHttpHeadersConfigurationSetting(this ServiceInstance serviceInstance)
        {
            // An empty default means GetHttpRequestHeaders adds no default headers unless an
            // administrator fills in this value.
            serviceInstance.ServiceConfiguration.Add(Resources.DefaultHttpRequestHeaders, false, String.Empty);
        }

        public static void AddHttpHeaderPropertyToMethods(this ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            // Both flags are read through Boolean.TryParse, so a missing, non-string or unparsable
            // setting counts as false and leaves the methods untouched.
            bool addHttpResponseHeaderProperty = serviceInstance.GetAddHttpResponseHeaderPropertyConfigurationSetting();
            bool addHttpRequestHeader = serviceInstance.GetAddHttpRequestHeaderConfigurationSetting();

            if (!addHttpResponseHeaderProperty && !addHttpRequestHeader)
                return;

            // The headers travel as an array of HttpHeader, so the property type is the array type
            // rather than the element type.
            Type type = typeof(HttpHeader).GetArrayType();

            // Flattens every method of every service object, keeping only those whose endpoint
            // method type is Method. The paired service object is carried along but is not used
            // after the filter.
            foreach (Method method in serviceInstance.ServiceObjects.SelectMany(i => i.Methods, (i, m) => new
                                                                                                               {
                                                                                                                   i, m
                                                                                                               })
                                                     .Where(a => a.m.GetEndpointMethodType() == EndpointMethodType.Method)
                                                     .Select(a => a.m))
            {
                // A single property object is created per method and may be attached to both the
                // input and return lists below.
                Property property = method.AddProperty(endpointFormatter, EndpointPropertyType.HttpHeaders, type, SoType.Memo);
                property.MetaData.ServiceProperties.Add("IncludeInItemReference", "true");

                if (addHttpRequestHeader)
                    method.InputProperties.Add(property);

                if (addHttpResponseHeaderProperty)
                {
                    // Delete methods can still take headers as input but never return them.
                    if (method.Type != MethodType.Delete)
                        method.ReturnProperties.Add(property);
                }
            }
        }

        /// <summary>
        /// Same pattern as the header property, but the token is only ever an input and is added
        /// only when the AddUsernameTokenToMethods setting parses as true.
        /// </summary>
        public static void AddUsernameTokenPropertyToMethods(this ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            bool getUsernameTokenProperty = serviceInstance.GetUsernameTokenPropertyConfigurationSetting();

            if (!getUsernameTokenProperty)
                return;

            Type type = typeof(UsernameToken);

            foreach (Method method in serviceInstance.ServiceObjects.SelectMany(i => i.Methods, (i, m) => new
                                                                                                               {
                                                                                                                   i, m
                                                                                                               })
                                                     .Where(a => a.m.GetEndpointMethodType() == EndpointMethodType.Method)
                                                     .Select(a => a.m))
            {
                var property = method.AddProperty(endpointFormatter, EndpointPropertyType.UsernameToken, type, SoType.Memo);
                if (getUsernameTokenProperty)
                    method.InputProperties.Add(property);
            }
        }

        public static void AddHttpHeadersConfigurationSettings(this ServiceInstance serviceInstance)
        {
            // Both header flags default to "False", so header properties appear only after a
            // setting is changed to true.
            serviceInstance.ServiceConfiguration.Add(Resources.AddHttpRequestHeaderToMethods, false, false.ToString());
            serviceInstance.ServiceConfiguration.Add(Resources.AddHttpResponseHeaderToMethods, false, false.ToString());
        }

        public static void AddUsernameTokenConfigurationSettings(this ServiceInstance serviceInstance)
        {
            serviceInstance.ServiceConfiguration.Add(Resources.AddUsernameTokenToMethods, false, false.ToString());
        }

        /// <summary>
        /// Walks every property of every service object and every parameter of every method, and
        /// asks each one's metadata to record a link to a related service object. This only finds
        /// its targets once the serialization service objects exist, which is why
        /// AddSerializationServiceObjects calls it last.
        /// </summary>
        public static void AddLinksToServiceObjects(this ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            foreach (ServiceObject serviceObject in serviceInstance.ServiceObjects)
            {
                foreach (Property property in serviceObject.Properties)
                {
                    property.MetaData.AddLinkedServiceObject(serviceInstance, endpointFormatter);
                }

                foreach (Method method in serviceObject.Methods)
                {
                    foreach (MethodParameter methodParameter in method.MethodParameters)
                    {
                        methodParameter.MetaData.AddLinkedServiceObject(serviceInstance, endpointFormatter);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the serializable types used by every method's resolved MethodInfo, removes
        /// duplicates, and hands them to the overload below. ToArray materializes the list before
        /// any service object is added, so later additions to ServiceObjects neither change nor
        /// re-run the query.
        /// </summary>
        public static void AddSerializationServiceObjects(this ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            // complex types must be added after all service objects have been created because of recursive relationships
            IEnumerable<Type> typesToAdd = serviceInstance.ServiceObjects.SelectMany(s => s.Methods, (s, m) => new { s, m })
                                                          .Select(a => new { a, methodInfo = a.m.GetResolvedMethod(endpointFormatter, a.s.GetResolvedType(endpointFormatter)) })
                                                          .SelectMany(a => a.methodInfo.GetSerializableTypes(endpointFormatter), (a, t) => t)
                                                          .Distinct()
                                                          .ToArray();

            // special configuration
            // this configuration settings allows the service to export all objects defined in an assembly 
            if (serviceInstance.GetSerializationIncludeAllAssemblyTypesSettingValue())
            {
                // Union with Distinct and ToArray keeps one entry per type when an exported type
                // is also used by a method. Only exported types that pass AddSerializationObject
                // are included.
                typesToAdd = typesToAdd.Union(endpointFormatter.Assembly.GetExportedTypes().Where(t => t.AddSerializationObject(endpointFormatter))).Distinct().ToArray();
            }

            AddSerializationServiceObjects(serviceInstance, endpointFormatter, typesToAdd);

            AddLinksToServiceObjects(serviceInstance, endpointFormatter);
        }

        /// <summary>
        /// Complex types go into the object-types folder and the keys of
        /// StaticProperties.TypeMappings go into the system-types folder. Each folder getter
        /// returns the existing folder after the first call, so every object of a kind shares one
        /// folder.
        /// </summary>
        public static void AddSerializationServiceObjects(this ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter, IEnumerable<Type> complexTypes)
        {
            var serviceObjects = new SerializationServiceObject(endpointFormatter);

            // add new complex types
            foreach (Type complexType in complexTypes)
            {
                serviceObjects.AddServiceObject(serviceInstance, complexType, serviceInstance.GetObjectTypesFolder());
            }

            foreach (var mapping in StaticProperties.TypeMappings)
            {
                // Nullable mapping keys are skipped, so only the non-nullable form of a mapped
                // type gets its own service object.
                if (!mapping.Key.IsNullable())
                    serviceObjects.AddServiceObject(serviceInstance, mapping.Key, serviceInstance.GetSystemTypesFolder());
            }
        }

        public static void AddX509CertificateConfigurationSettings(this ServiceInstance serviceInstance)
        {
            // The defaults point at the current user's personal ("My") store with a subject-name
            // search. The empty search value makes GetX509Certificate return null until a value is
            // configured.
            serviceInstance.ServiceConfiguration.Add(Resources.CertificateStoreLocation, false, StoreLocation.CurrentUser.ToString());
            serviceInstance.ServiceConfiguration.Add(Resources.CertificateStoreName, false, StoreName.My.ToString());
            serviceInstance.ServiceConfiguration.Add(Resources.CertificateSearchMethod, false, X509FindType.FindBySubjectName.ToString());
            serviceInstance.ServiceConfiguration.Add(Resources.CertificateSearchValue, false, String.Empty);
        }

        /// <summary>
        /// Returns null for a null exception. With debugging off, the message is only the
        /// exception's Message. With debugging on, it is the full ToString text followed by one
        /// numbered line per inner exception.
        /// </summary>
        public static string GenerateExceptionMessage(this ServiceInstance serviceInstance, Exception errorException)
        {
            if (errorException == null)
                return null;

            // Reflection invocations wrap the real error, so one TargetInvocationException layer
            // is removed to report the cause instead.
            if (errorException is System.Reflection.TargetInvocationException)
                errorException = errorException.InnerException;

            var errorMessage = new StringBuilder();

            if (!serviceInstance.GetDebuggingEnabledSettingValue())
            {
                errorMessage.Append(errorException.Message);
            }
            else
            {
                errorMessage.Append(errorException);

                // Multiple Inner Exceptions
                Exception innerException = errorException.InnerException;
                // The counter starts at 0, so the first inner exception is written as "0
                // InnerException: …", the next as "1 InnerException: …", and so on down the chain.
                int i = 0;
                while (innerException != null)
                {
                    errorMessage.AppendLine(String.Format("{0} InnerException: {1}", i, innerException));

                    innerException = innerException.InnerException;
                    i++;
                }
            }

            return errorMessage.ToString();
        }

        /// <summary>
        /// Like the other boolean readers, this returns false whenever the stored value is missing,
        /// is not a string, or does not parse as "true" or "false" in any letter case.
        /// </summary>
        public static bool GetAddHttpRequestHeaderConfigurationSetting(this ServiceInstance serviceInstance)
        {
            bool result;
            Boolean.TryParse(serviceInstance.ServiceConfiguration[Resources.AddHttpRequestHeaderToMethods] as String, out result);
            return result;
        }

        public static bool GetAddHttpResponseHeaderPropertyConfigurationSetting(this ServiceInstance serviceInstance)
        {
            bool result;
            Boolean.TryParse(serviceInstance.ServiceConfiguration[Resources.AddHttpResponseHeaderToMethods] as String, out result);
            return result;
        }

        public static bool GetUsernameTokenPropertyConfigurationSetting(this ServiceInstance serviceInstance)
        {
            bool result;
            Boolean.TryParse(serviceInstance.ServiceConfiguration[Resources.AddUsernameTokenToMethods] as String, out result);
            return result;
        }

        public static bool GetCompressSettingValue(this ServiceInstance serviceInstance)
        {
            bool result;
            Boolean.TryParse(serviceInstance.ServiceConfiguration[Resources.SerializationCompress] as String, out result);
            return result;
        }

        /// <summary>
        /// Static and SSO modes build a NetworkCredential from the stored user name and password,
        /// with Extra used as the domain. Every other mode falls back to the process's default
        /// network credentials.
        /// </summary>
        public static ICredentials GetCredentials(this ServiceInstance serviceInstance)
        {
            switch (serviceInstance.ServiceConfiguration.ServiceAuthentication.AuthenticationMode)
            {
                case AuthenticationMode.Static:
                case AuthenticationMode.SSO:
                    {
                        string username = serviceInstance.ServiceConfiguration.ServiceAuthentication.UserName;
                        string password = serviceInstance.ServiceConfiguration.ServiceAuthentication.Password;
                        string extra = serviceInstance.ServiceConfiguration.ServiceAuthentication.Extra;
                        return new NetworkCredential(username, password, extra);
                    }

                default:
                    return CredentialCache.DefaultNetworkCredentials;
            }
        }

        public static bool GetDebuggingEnabledSettingValue(this ServiceInstance serviceInstance)
        {
            bool result;
            Boolean.TryParse(serviceInstance.ServiceConfiguration[Resources.DebuggingEnabled] as String, out result);
            return result;
        }

        public static bool GetAddNonSerializablePropertiesIsTrue(this ServiceInstance serviceInstance)
        {
            bool result;
            Boolean.TryParse(serviceInstance.ServiceConfiguration[Resources.IncludeNonSerializableProperties] as string, out result);
            return result;
        }

        public static string GetDefaultHttpRequestHeaderConfigurationSetting(this ServiceInstance serviceInstance)
        {
            // Convert.ToString turns a missing (null) setting into an empty string, which callers
            // treat as "no default headers".
            return Convert.ToString(serviceInstance.ServiceConfiguration[Resources.DefaultHttpRequestHeaders]);
        }

        /// <summary>
        /// Finds the folder by its display name, for example "&lt;type display name&gt;
        /// &lt;Objects_Folder_DisplayName&gt;", and creates it if absent. The new folder's system
        /// name comes from the declaring type and is made unique against existing folder names.
        /// </summary>
        public static ServiceFolder GetEndpointServiceObjectFolder(this ServiceInstance serviceInstance, Type declaringType)
        {
            string objectsFolderDisplayName = String.Format("{0} {1}", declaringType.GetDisplayName(), Resources.Objects_Folder_DisplayName);

            //attempt to get the service folder
            ServiceFolder methodFolder = serviceInstance.ServiceFolders.GetServiceFolder(objectsFolderDisplayName);

            if (methodFolder == null)
            {
                methodFolder = new ServiceFolder
                {
                    Name = serviceInstance.GetUniqueServiceFolderName(declaringType.GetSystemName()),
                    MetaData =
                    {
                        DisplayName =
                            objectsFolderDisplayName
                    }
                };
                serviceInstance.ServiceFolders.Create(methodFolder);
            }

            return methodFolder;
        }

        /// <summary>
        /// This method checks only the first ServiceObject which is not the best solution since some of them might be disabled.
        /// </summary>
        /// <param name="serviceInstance"></param>
        /// <param name="endpointFormatter"></param>
        /// <returns></returns>
        public static HttpHeader[] GetHttpRequestHeaders(this ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            if (serviceInstance == null)
                throw new ArgumentNullException("serviceInstance");
            if (endpointFormatter == null)
                throw new ArgumentNullException("endpointFormatter");

            string defaultHttpRequestHeaderValue = serviceInstance.GetDefaultHttpRequestHeaderConfigurationSetting();
            // When request headers are off and no default is configured, nothing is read. If only
            // a default is configured, the default headers are still returned even with the
            // request-header setting off.
            if (!serviceInstance.GetAddHttpRequestHeaderConfigurationSetting() && string.IsNullOrEmpty(defaultHttpRequestHeaderValue))
                return new HttpHeader[0];

            Type type = typeof(HttpHeader).GetArrayType();
            // Header names are matched ignoring culture and case, so later sources replace earlier
            // headers of the same name. For example, a default "Accept: a" followed by a property
            // value "accept: b" yields one header keyed "Accept" with value "b".
            var httpHeaders = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            if (!string.IsNullOrEmpty(defaultHttpRequestHeaderValue))
            {
                // The configured default must deserialize to an HttpHeader array; any other result
                // raises an error naming the expected type.
                var defaultHttpHeaders = endpointFormatter.Deserialize(defaultHttpRequestHeaderValue, type) as HttpHeader[];
                if (defaultHttpHeaders == null)
                    throw new Exception(String.Format("{0} {1}", Resources.ErrorDeserializeValue, type.GetDisplayName()));

                foreach (var h in defaultHttpHeaders)
                    httpHeaders[h.Name] = h.Value;
            }

            ServiceObject serviceObject = serviceInstance.ServiceObjects.FirstOrDefault();
            if (serviceObject == null)
                return httpHeaders.Select(i => new HttpHeader { Name = i.Key, Value = i.Value }).ToArray();

            // The header property value is read only when the first method of the first service
            // object lists it among its inputs.
            Method method = serviceObject.Methods[0];
            Property property = serviceObject.GetProperty(EndpointPropertyType.HttpHeaders);

            if (property != null && method.InputProperties.Contains(property.Name))
            {
                object value = serviceObject.GetProperty(EndpointPropertyType.HttpHeaders).GetFormattedValue();
                if (value != null && value.ToString() != String.Empty)
                {
                    // Values from the header property are applied after the defaults, so for a
                    // shared name they take precedence over the configured default.
                    var hdrs = endpointFormatter.Deserialize(value.ToString(), type) as HttpHeader[];
                    if (hdrs == null)
                        throw new Exception(String.Format("{0} {1}", Resources.ErrorDeserializeValue, type.GetDisplayName()));
                    foreach (var h in hdrs)
                        httpHeaders[h.Name] = h.Value;
                }
            }

            return httpHeaders.Select(i => new HttpHeader { Name = i.Key, Value = i.Value }).ToArray();
        }

        /// <summary>
        /// This method checks only the first ServiceObject which is not the best solution since some of them might be disabled.
        /// </summary>
        /// <param name="serviceInstance"></param>
        /// <param name="endpointFormatter"></param>
        /// <returns></returns>
        public static UsernameToken GetUsernameToken(this ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            if (serviceInstance == null)
                throw new ArgumentNullException("serviceInstance");
            if (endpointFormatter == null)
                throw new ArgumentNullException("endpointFormatter");

            // A disabled setting, a missing property, or an empty value each yield an empty
            // UsernameToken rather than null.
            if (!serviceInstance.GetUsernameTokenPropertyConfigurationSetting())
                return new UsernameToken();

            Type type = typeof(UsernameToken);

            ServiceObject serviceObject = serviceInstance.ServiceObjects.FirstOrDefault();
            if (serviceObject != null)
            {
                Method method = serviceObject.Methods[0];
                Property property = serviceObject.GetProperty(EndpointPropertyType.UsernameToken);

                if (property != null && method.InputProperties.Contains(property.Name))
                {
                    object value = property.GetFormattedValue();
                    if (value != null && value.ToString() != String.Empty)
                    {
                        // A non-empty value that does not deserialize to a UsernameToken raises an
                        // error instead of returning an empty token.
                        var uname = endpointFormatter.Deserialize(value.ToString(), type) as UsernameToken;
                        if (uname == null)
                            throw new Exception(String.Format("{0} {1}", Resources.ErrorDeserializeValue, type.GetDisplayName()));
                        return uname;
                    }
                }
            }
            return new UsernameToken();
        }

        public static JsonSerializerEndpointFormatter GetJavaScriptSerializerEndpointFormatter(this ServiceInstance serviceInstance, System.Reflection.Assembly assembly, List<LogMessage> messagesToLog, string brokerName)
        {
            // The formatter's compression and non-serializable-property options come from this
            // instance's settings, each read as false when unset or unparsable.
            return new JsonSerializerEndpointFormatter(serviceInstance.GetCompressSettingValue(), assembly, serviceInstance.GetAddNonSerializablePropertiesIsTrue(), messagesToLog, brokerName);
        }

        /// <summary>
        /// Looks up the object-types folder by its fixed display name and creates it only on the
        /// first call, so all complex-type service objects end up in one folder.
        /// </summary>
        public static ServiceFolder GetObjectTypesFolder(this ServiceInstance serviceInstance)
        {
            // attempt to get the service folder
            ServiceFolder objectFolder = serviceInstance.ServiceFolders.GetServiceFolder(Resources.ObjectTypes_Folder_DisplayName);

            if (objectFolder != null)
                return objectFolder;

            objectFolder = new ServiceFolder
                               {
                                   Name = serviceInstance.GetUniqueServiceFolderName("ObjectTypesFolder"),
                                   MetaData =
                                       {
                                           DisplayName =
                                               Resources.ObjectTypes_Folder_DisplayName
                                       }
                               };
            serviceInstance.ServiceFolders.Create(objectFolder);

            return objectFolder;
        }

        public static string GetPropertyDisplayName(this ServiceInstance serviceInstance, string name, Type type)
        {
            if (serviceInstance == null)
                throw new ArgumentNullException("serviceInstance");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (type == null)
                throw new ArgumentNullException("type");

            // Unlike the TryParse readers, Convert.ToBoolean returns false for a null setting but
            // throws on a string other than "true" or "false". Simple types never get a type
            // suffix.
            if (Convert.ToBoolean(serviceInstance.ServiceConfiguration[Resources.Names_AppendPropertyTypes]) && !type.IsSimpleType())
                return type.GetPropertyDisplayNameAppendType(name);
            return name;
        }

        public static bool GetSerializationIncludeAllAssemblyTypesSettingValue(this ServiceInstance serviceInstance)
        {
            bool result;
            Boolean.TryParse(serviceInstance.ServiceConfiguration[Resources.SerializationIncludeAllAssemblyTypes] as String, out result);
            return result;
        }

        public static ServiceFolder GetServiceFolder(this ServiceFolders serviceFolders, string displayName)
        {
            // Matches the display name exactly with case-sensitive string equality and returns the
            // first match, or null if none exists.
            return serviceFolders.OfType<ServiceFolder>().FirstOrDefault(i => i.MetaData.DisplayName == displayName);
        }

        /// <summary>
        /// Same lookup-or-create pattern as GetObjectTypesFolder, but for the folder that holds
        /// service objects for the mapped system types.
        /// </summary>
        public static ServiceFolder GetSystemTypesFolder(this ServiceInstance serviceInstance)
        {
            // attempt to get the service folder
            ServiceFolder systemFolder = serviceInstance.ServiceFolders.GetServiceFolder(Resources.SystemTypes_Folder_DisplayName);

            if (systemFolder != null)
                return systemFolder;

            systemFolder = new ServiceFolder
                               {
                                   Name = serviceInstance.GetUniqueServiceFolderName("SystemTypesFolder"),
                                   MetaData =
                                       {
                                           DisplayName =
                                               Resources.SystemTypes_Folder_DisplayName
                                       }
                               };
            serviceInstance.ServiceFolders.Create(systemFolder);

            return systemFolder;
        }

        /// <summary>
        /// Formats the name with FormatText.SystemName, then appends an increasing number until no
        /// folder has that name, ignoring case. If "ObjectTypesFolder" and "objecttypesfolder1"
        /// exist, the loop tries "ObjectTypesFolder1", then returns "ObjectTypesFolder2". The
        /// number always goes onto the base name, so suffixes never pile up.
        /// </summary>
        public static string GetUniqueServiceFolderName(this ServiceInstance serviceInstance, string name)
        {
            name = FormatText.SystemName(name);

            int nameIndex = 1;
            string newName = name;
            while (serviceInstance.ServiceFolders.OfType<ServiceFolder>().Any(i => String.Compare(i.Name, newName, true) == 0))
            {
                newName = name + nameIndex;
                nameIndex++;
            }
            return newName;
        }

        /// <summary>
        /// Same numbering scheme as GetUniqueServiceFolderName, but checked against the names of
        /// existing service objects.
        /// </summary>
        public static string GetUniqueServiceObjectName(this ServiceInstance serviceInstance, string name)
        {
            name = FormatText.SystemName(name);

            int nameIndex = 1;
            string newName = name;
            while (serviceInstance.ServiceObjects.OfType<ServiceObject>().Any(i => String.Compare(i.Name, newName, true) == 0))
            {
                newName = name + nameIndex;
                nameIndex++;
            }
            return newName;
        }

        public static X509Certificate2 GetX509Certificate(this ServiceInstance serviceInstance)
        {
            string value = serviceInstance.GetX509CertificateFindValue();
            // An empty search value returns null before the store is opened, so no certificate
            // lookup is attempted.
            if (String.IsNullOrEmpty(value))
                return null;

            var store = new X509Store(serviceInstance.GetX509CertificateStoreName(), serviceInstance.GetX509CertificateStoreLocation());
            // OpenExistingOnly makes Open fail if the configured store does not already exist,
            // instead of creating it.
            store.Open(OpenFlags.OpenExistingOnly);
            try
            {
                // Passing true for validOnly keeps only certificates that pass validation, so an
                // expired or untrusted match counts as not found.
                X509Certificate2Collection certificates = store.Certificates.Find(serviceInstance.GetX509CertificateFindType(), value, true);
                if (certificates.Count == 1)
                    return certificates[0];

                // Anything other than exactly one valid match is an error: a separate message
                // reports more than one match versus none.
                if (certificates.Count > 1)
                    throw new ArgumentException(Resources.FoundMoreThanOneX509Certificate);

                throw new ArgumentException(Resources.FailedToFindValidX509Certificate);
            }
            finally
            {
                // Closing in finally releases the store on every path, including the successful
                // return and both exceptions.
                store.Close();
            }
        }

        /// <summary>
        /// Falls back to FindBySubjectName whenever TryParse reports failure on the stored value.
        /// </summary>
        public static X509FindType GetX509CertificateFindType(this ServiceInstance serviceInstance)
        {
            var value = serviceInstance.ServiceConfiguration[Resources.CertificateSearchMethod] as string;

            var result = X509FindType.FindBySubjectName;
            if (!result.TryParse(value, out result))
                result = X509FindType.FindBySubjectName;

            return result;
        }

        public static string GetX509CertificateFindValue(this ServiceInstance serviceInstance)
        {
            // Returns null when the setting is missing or is not a string, which
            // GetX509Certificate treats the same as an empty value.
            return serviceInstance.ServiceConfiguration[Resources.CertificateSearchValue] as String;
        }

        /// <summary>
        /// Falls back to CurrentUser whenever the stored location does not parse.
        /// </summary>
        public static StoreLocation GetX509CertificateStoreLocation(this ServiceInstance serviceInstance)
        {
            var value = serviceInstance.ServiceConfiguration[Resources.CertificateStoreLocation] as string;

            var result = StoreLocation.CurrentUser;
            if (!result.TryParse(value, out result))
                result = StoreLocation.CurrentUser;

            return result;
        }

        /// <summary>
        /// Falls back to the personal ("My") store whenever the stored name does not parse.
        /// </summary>
        public static StoreName GetX509CertificateStoreName(this ServiceInstance serviceInstance)
        {
            var value = serviceInstance.ServiceConfiguration[Resources.CertificateStoreName] as string;

            var result = StoreName.My;
            if (!result.TryParse(value, out result))
                result = StoreName.My;

            return result;
        }
    }
}
