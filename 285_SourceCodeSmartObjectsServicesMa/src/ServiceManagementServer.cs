/*
 * Forwards service type and service instance management requests to a remote server object named
 * by SERVERQUALIFIEDNAME, using RemoteSessionCall from the base class, and casts each reply to the
 * expected type. Some XML replies are reshaped locally with XmlDocument. Examples are trimming
 * child elements, keeping only metadata, and writing names, guids and display text into a schema
 * document. Before any instance definition or authentication XML is sent, EncryptConfiguration
 * fetches an RSA key from the server and replaces the password element's text with Base64
 * ciphertext. The composite register and update overloads chain three steps:
 * GetServiceInstanceSchema, then CreateServiceInstanceXML, then the plain overload. Authentication
 * and dependency exceptions pass through unchanged, some methods let messages starting with
 * "VALIDATION" through, and other failures are wrapped with the ErrorServerException format.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;
using System.Security.Cryptography;
using SourceCode.Xml;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Services.Management
{
    /// <summary>
    /// RemoteSessionCall, used by every method here, is reached through BaseAPI. Each call names
    /// the remote operation as a string and passes its arguments positionally in an object array.
    /// </summary>
    public class ServiceManagementServer : SourceCode.Hosting.Client.BaseAPI.BaseAPI
    {
        #region Constants

        /// <summary>
        /// Type name given as the first argument to every remote call in this class.
        /// </summary>
        const string SERVERQUALIFIEDNAME = "SourceCode.SmartObjects.Runtime.SmartObjectManagementServer";
        /// <summary>
        /// Compared with ServiceTypeGuid.ToString(), which produces lowercase hex. That is why the
        /// comparison below ignores case against these uppercase constants.
        /// </summary>
        const string CRM4SVCTYPEGUID = "D870BAF9-23B0-41DC-BA78-28E4BD2709F7";
        const string CRM5SVCTYPEGUID = "8C00E5E4-1396-478C-8B92-D4D492A94CEC";

        #endregion Constants

        #region Methods

        #region Public Methods

        #region Delete Methods

        /// <summary>
        /// The server replies with an empty string when the delete succeeds, or with dependency XML
        /// when it refuses. That XML is turned into a DependancyException, so a normal return is
        /// always true.
        /// </summary>
        public bool DeleteServiceInstance(Guid ServiceInstanceGuid, bool IgnoreDependancy)
        {
            bool returnValue = false;
            string returnString;
            try
            {
                // IgnoreDependancy is forwarded unchanged; whether the delete goes ahead despite
                // dependencies is decided by the server.
                returnString = (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteServiceInstance", new object[] { ServiceInstanceGuid, IgnoreDependancy });

                // A null reply is not equal to String.Empty, so it also takes the dependency
                // branch.
                if (returnString == String.Empty)
                    returnValue = true;
                else
                    ThrowDependancyException(returnString, Services_Management.ErrorServiceInstanceDependancy);

            }
            catch (DependancyException dex)
            {
                // The DependancyException raised by ThrowDependancyException inside this try lands
                // here. Because this catch comes before the general one, the caller gets the
                // dependency list instead of a wrapped server error.
                throw dex;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnValue;
        }

        /// <summary>
        /// Same reply contract as DeleteServiceInstance, but for a service type, with its own
        /// dependency message.
        /// </summary>
        public bool DeleteServiceType(Guid ServiceTypeGuid, bool IgnoreDependancy)
        {
            bool returnValue = false;
            string returnString;
            try
            {
                returnString = (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteServiceType", new object[] { ServiceTypeGuid, IgnoreDependancy });

                if (returnString == String.Empty)
                    returnValue = true;
                else
                    ThrowDependancyException(returnString, Services_Management.ErrorServiceTypeDependancy);

            }
            catch (DependancyException dex)
            {
                throw dex;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnValue;
        }

        #endregion Delete Methods

        #region Get Methods

        /// <summary>
        /// Returns the compact instance XML with the metadata and serviceextend children of the
        /// root removed, leaving the configuration part. If either child is missing,
        /// SelectSingleNode yields null and RemoveChild fails, which surfaces as the wrapped server
        /// exception.
        /// </summary>
        public string GetExistingServiceInstanceConfiguration(Guid ServiceInstanceGuid)
        {

            string returnString;
            try
            {
                // Remote failures inside GetServiceInstanceCompact are already wrapped there and
                // get wrapped again by the catch below. An AuthenticationException passes through
                // both levels unchanged.
                XmlDocument xdoc = GetServiceInstanceCompact(ServiceInstanceGuid).CreateXmlDocument(false);
                XmlNode xNode = xdoc.SelectSingleNode("serviceinstance");

                //Remove out the metadata and service extend nodes from returned instance
                xNode.RemoveChild(xNode.SelectSingleNode("metadata"));
                xNode.RemoveChild(xNode.SelectSingleNode("serviceextend"));
                // InnerXml of the document is the serviceinstance element with its remaining
                // children, such as serviceconfig.
                returnString = xdoc.InnerXml;

            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnString;
        }

        /// <summary>
        /// Complement of GetExistingServiceInstanceConfiguration: drops serviceconfig and
        /// serviceextend so that the metadata element is what remains under serviceinstance.
        /// </summary>
        public string GetExistingServiceInstanceMetadata(Guid ServiceInstanceGuid)
        {
            string returnString;
            try
            {
                XmlDocument xdoc = GetServiceInstanceCompact(ServiceInstanceGuid).CreateXmlDocument(false);
                XmlNode xNode = xdoc.SelectSingleNode("serviceinstance");

                //Remove out the serviceconfig, serviceextend nodes from returned instance
                xNode.RemoveChild(xNode.SelectSingleNode("serviceconfig"));
                xNode.RemoveChild(xNode.SelectSingleNode("serviceextend"));
                returnString = xdoc.InnerXml;

            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnString;
        }

        /// <summary>
        /// Public entry that reaches GetServiceBrokerFiles through GetEligibleServices and returns
        /// the server's dictionary as received.
        /// </summary>
        public Dictionary<string, string> GetRegisterableServices()
        {
            return GetEligibleServices();
        }

        public string GetServiceInstance(Guid ServiceInstanceGuid)
        {
            string returnValue;
            try
            {

                // The reply is cast to string, so a reply of any other type fails the cast and is
                // reported through the wrapped exception.
                returnValue = (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceInstance", new object[] { ServiceInstanceGuid });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnValue;
        }

        public string GetServiceInstanceCompact(Guid ServiceInstanceGuid)
        {
            string returnValue;
            try
            {

                // Compact form of the instance XML. The two GetExisting methods trim this form
                // rather than the full one.
                returnValue = (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceInstanceCompact", new object[] { ServiceInstanceGuid });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnValue;
        }

        /// <summary>
        /// Looks up the service type, reads the path and class attributes of
        /// servicetype/config/assembly, and asks the server to load the configuration for that
        /// assembly and class. This is the element shape that CreateServiceTypeXML writes.
        /// </summary>
        public string GetServiceInstanceConfig(Guid ServiceTypeGuid)
        {
            //Get Service Broker file in order ot retrieve path
            string returnString = "";
            // Starts as an empty string, so it is null in the catch only when GetServiceType
            // returned null. If GetServiceType threw, it stays "" and the two specific messages
            // are skipped.
            string serviceTypeXml = "";

            try
            {
                //Get the Service Type the instance belongs to
                serviceTypeXml = GetServiceType(ServiceTypeGuid);

                //Get the path from Service Type

                XmlDocument xdoc = serviceTypeXml.CreateXmlDocument(false);

                // A missing assembly element or attribute throws a NullReferenceException here,
                // which the catch wraps with the generic server message.
                string path = xdoc.SelectSingleNode("servicetype/config/assembly").Attributes["path"].Value;
                string classValue = xdoc.SelectSingleNode("servicetype/config/assembly").Attributes["class"].Value; ;

                //Call remote service with path to the service
                returnString = (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "LoadServiceInstanceConfig", new object[] { path, classValue });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {

                // If there was no Service Type Xml
                // specifically we are trying to find out if we
                // are missing a CRM4  or CRM2011 Service Type XML
                if (serviceTypeXml == null)
                {
                    // Only a null service type reply combined with one of the two known GUIDs
                    // gives a specific not-found message. For example, a null reply for
                    // CRM5SVCTYPEGUID raises ErrorCRM2011NotFoundException, and any other GUID
                    // falls through to the generic wrapper.
                    if (string.Equals(ServiceTypeGuid.ToString(), CRM4SVCTYPEGUID, StringComparison.OrdinalIgnoreCase))
                        throw new Exception(Services_Management.ErrorCRM4NotFoundException, scex);
                    if (string.Equals(ServiceTypeGuid.ToString(), CRM5SVCTYPEGUID, StringComparison.OrdinalIgnoreCase))
                        throw new Exception(Services_Management.ErrorCRM2011NotFoundException, scex);
                }

                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnString;
        }

        /// <summary>
        /// Builds the full schema for the type and configuration, then keeps only the root
        /// attributes and the metadata child through CreateServiceInstanceMeta.
        /// </summary>
        public string GetServiceInstanceMetadata(Guid ServiceTypeGuid, string Config)
        {
            string serviceInstance;
            try
            {
                //Get Service Instance Schema (which returns metadata as well)
                serviceInstance = GetServiceInstanceSchema(ServiceTypeGuid, Config);
                XmlDocument xdoc = serviceInstance.CreateXmlDocument(false);

                return CreateServiceInstanceMeta(xdoc);

            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                // GetServiceInstanceSchema raises validation failures as an Exception whose
                // message is the server reply starting with "VALIDATION". Rethrowing those
                // unwrapped keeps that text intact for the caller, while other errors get a second
                // layer of wrapping.
                if (scex.Message.StartsWith("VALIDATION"))
                    throw scex;

                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

        }

        // Copy of the method to prevent breaking change
        public string GetServiceInstanceSchema(Guid ServiceTypeGuid, string Config)
        {
            // Delegates with Guid.Empty as the instance guid and empty name, display name and
            // description.
            return GetServiceInstanceSchema(ServiceTypeGuid, Config, Guid.Empty, String.Empty, String.Empty, String.Empty);
        }


        // copy of the method to prevent breaking change
        public string GetServiceInstanceSchema(Guid ServiceTypeGuid, string Config, Guid serviceInstanceGuid)
        {
            // Same delegation, but passes the given instance guid through.
            return GetServiceInstanceSchema(ServiceTypeGuid, Config, serviceInstanceGuid, String.Empty, String.Empty, String.Empty);
        }

        /// <summary>
        /// Sends the type's assembly path and class, the configuration with its password encrypted,
        /// and the instance identity to the server, which returns a schema document. A successful
        /// reply gets the caller's plaintext password written back, plus a retainpassword flag when
        /// requested. A reply starting with "VALIDATION" is thrown as an unwrapped Exception
        /// carrying that text.
        /// </summary>
        public string GetServiceInstanceSchema(
            Guid ServiceTypeGuid,
            string Config,
            Guid serviceInstanceGuid,
            string serviceInstanceName,
            string serviceInstanceDisplayName,
            string serviceInstanceDescription)
        {
            // Parsed before the try, so a malformed Config raises its own exception without the
            // server-error wrapper. The parsed object is kept to recover the plaintext password
            // after the call.
            ServiceConfigInfo configInfo = ServiceConfigInfo.Create(Config);
            string returnValue = "";
            bool isValidationError = false;

            try
            {
                //Get the Service Type the instance belongs to
                XmlDocument doc = GetServiceType(ServiceTypeGuid).CreateXmlDocument(false);

                //Get the path from Service Type

                string path = doc.SelectSingleNode("servicetype/config/assembly").Attributes["path"].Value;
                // The path and class read here come from the same servicetype/config/assembly
                // element that GetServiceInstanceConfig reads.
                string classValue = doc.SelectSingleNode("servicetype/config/assembly").Attributes["class"].Value; ;

                // we need to encrypt the service authentication password before handing off to 
                // servicebroker
                string encryptedConfig = this.EncryptConfiguration(Config);

                // Argument order matters to the remote operation: path, class, encrypted
                // configuration, guid, name, display name, description.
                returnValue = (string)RemoteSessionCall(
                    SERVERQUALIFIEDNAME,
                    "GetServiceInstanceSchemaDoc",
                    new object[] 
                    { 
                        path,
                        classValue,
                        encryptedConfig,
                        serviceInstanceGuid,
                        serviceInstanceName,
                        serviceInstanceDisplayName,
                        serviceInstanceDescription
                    });

                // The server reports validation failures as plain text with this prefix instead of
                // XML, so the prefix is checked before any parsing.
                if (!returnValue.StartsWith("VALIDATION"))
                {
                    XmlDocument xdoc = returnValue.CreateXmlDocument(false);
                    XmlNode logonNode = xdoc.SelectSingleNode("/serviceinstance/serviceconfig/serviceauthentication");

                    if (logonNode == null)
                    {
                        // A missing authentication element or password element throws with its
                        // XPath as the parameter name. Since isValidationError is still false, the
                        // catch wraps it as a server error.
                        throw new ArgumentNullException("/serviceinstance/serviceconfig/serviceauthentication");
                    }

                    XmlNode passwordNode = logonNode.SelectSingleNode("password");

                    if (passwordNode == null)
                    {
                        throw new ArgumentNullException("/serviceinstance/serviceconfig/serviceauthentication/password");
                    }

                    // replace the password in the returned XML with the passed in value since we had to strip it 
                    // out
                    passwordNode.InnerText = configInfo.ServiceAuthentication.Password;

                    // Only adds the attribute when the flag is set; otherwise the reply is left
                    // without a retainpassword attribute.
                    if (configInfo.ServiceAuthentication.RetainPassword)
                    {
                        XmlAttribute appended = xdoc.CreateAttribute("retainpassword");
                        // true.ToString() gives "True", so lowering it stores
                        // retainpassword="true".
                        appended.InnerText = true.ToString().ToLowerInvariant();
                        logonNode.Attributes.Append(appended);
                    }

                    return xdoc.InnerXml;
                }
                else
                {
                    // Bit of a hack to differentiate between a validation exception
                    // and something else
                    isValidationError = true;
                    // isValidationError is set before this throw so the catch can tell this
                    // exception apart from parse and remote failures and rethrow it without
                    // wrapping.
                    throw new Exception(returnValue);
                }
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {

                if (isValidationError)
                {
                    throw scex;
                }
                else
                {
                    throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
                }
            }
        }


        /// <summary>
        /// Looks up instances by service type guid, not by instance guid.
        /// </summary>
        public string GetServiceInstancesCompact(Guid ServiceTypeGuid)
        {
            string returnValue;
            try
            {

                returnValue = (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceInstancesCompact", new object[] { ServiceTypeGuid });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnValue;
        }

        public string GetServiceType(Guid ServiceTypeGuid)
        {
            string returnValue;
            try
            {

                returnValue = (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceType", new object[] { ServiceTypeGuid });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnValue;
        }

        public string GetServiceTypes()
        {
            try
            {
                // This remote operation takes no arguments, so null is passed as the argument
                // array.
                return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceTypes", null);
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }
        }

        #endregion Get Methods

        #region Unique


        public bool IsServiceInstanceNameUnique(string SystemName)
        {
            bool retBool = false;
            try
            {
                // The reply is unboxed to bool, so a null or non-bool reply fails and is reported
                // through the wrapped exception.
                retBool = (bool)RemoteSessionCall(SERVERQUALIFIEDNAME, "IsSystemNameUniqueServiceInstance", new object[] { SystemName });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return retBool;
        }
        #endregion Unique

        #region Refresh


        public bool RefreshServiceInstance(Guid ServiceInstanceGuid)
        {
            bool returnBool = false;
            try
            {
                // Refreshes using whatever configuration the server already holds; the overload
                // below supplies new configuration.
                returnBool = (bool)RemoteSessionCall(SERVERQUALIFIEDNAME, "RefreshServiceInstance", new object[] { ServiceInstanceGuid });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnBool;
        }

        public bool RefreshServiceInstance(Guid ServiceInstanceGuid, string ServiceInstanceConfig)
        {
            // Encryption runs before the try, so failures here, including the remote key request,
            // reach the caller without the server-error wrapper.
            ServiceInstanceConfig = EncryptConfiguration(ServiceInstanceConfig);

            bool returnBool = false;

            try
            {
                returnBool = (bool)RemoteSessionCall(SERVERQUALIFIEDNAME, "RefreshServiceInstance", new object[] { ServiceInstanceGuid, ServiceInstanceConfig });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnBool;
        }

        public bool RefreshServiceInstances(Guid ServiceTypeGuid)
        {
            bool returnBool = false;
            try
            {
                // Refreshes every instance of one service type in a single remote call.
                returnBool = (bool)RemoteSessionCall(SERVERQUALIFIEDNAME, "RefreshServiceInstances", new object[] { ServiceTypeGuid });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnBool;
        }

        #endregion Refresh

        #region Register Methods

        public bool RegisterServiceInstance(Guid ServiceTypeGuid, Guid ServiceInstanceGuid, string ServiceInstanceDefintion)
        {
            // The definition is re-serialized with its password element encrypted. Empty or null
            // input is passed through unchanged.
            ServiceInstanceDefintion = EncryptConfiguration(ServiceInstanceDefintion);
            try
            {
                // The remote argument order is definition, instance guid, type guid, which differs
                // from this method's parameter order. Any non-throwing call returns true.
                RemoteSessionCall(SERVERQUALIFIEDNAME, "RegisterServiceInstance", new object[] { ServiceInstanceDefintion, ServiceInstanceGuid, ServiceTypeGuid });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                if (scex.Message.StartsWith("VALIDATION"))
                    throw scex;

                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }
            return true;
        }

        public bool RegisterServiceInstance(
            Guid ServiceTypeGuid,
            Guid ServiceInstanceGuid,
            string SystemName,
            string DisplayName,
            string Description,
            string ConfigSettings)
        {
            XmlDocument smartServiceInstance;
            // The schema is requested with a fresh random guid, but CreateServiceInstanceXML then
            // overwrites the guid attribute with ServiceInstanceGuid. The random value therefore
            // only affects the schema request. The returned XML holds the restored plaintext
            // password, which the overload called below encrypts again before sending.
            smartServiceInstance = GetServiceInstanceSchema(ServiceTypeGuid, ConfigSettings, Guid.NewGuid(), SystemName, DisplayName, Description).CreateXmlDocument(false);

            CreateServiceInstanceXML(ServiceInstanceGuid, SystemName, DisplayName, Description, smartServiceInstance);

            // Errors from the schema request or CreateServiceInstanceXML occur before this call
            // and are not subject to its VALIDATION filter.
            return RegisterServiceInstance(ServiceTypeGuid, ServiceInstanceGuid, smartServiceInstance.OuterXml); ;
        }

        /// <summary>
        /// Sends a complete, caller-built type definition; the remote arguments are guid first,
        /// then definition.
        /// </summary>
        public bool RegisterServiceType(Guid ServiceTypeGuid, string ServiceTypeDefintion)
        {
            bool returnBool = false;
            try
            {
                RemoteSessionCall(SERVERQUALIFIEDNAME, "RegisterServiceType", new object[] { ServiceTypeGuid, ServiceTypeDefintion });

                returnBool = true;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }
            return returnBool;

        }

        /// <summary>
        /// This overload has no system name, so the five-argument CreateServiceTypeXML uses Class
        /// as the servicetype name attribute.
        /// </summary>
        public bool RegisterServiceType(Guid ServiceTypeGuid, string DisplayName, string Description, string Path, string Class)
        {
            bool returnBool = false;
            try
            {
                string xmdDefinition = CreateServiceTypeXML(ServiceTypeGuid, DisplayName, Description, Path, Class);

                RemoteSessionCall(SERVERQUALIFIEDNAME, "RegisterServiceType", new object[] { ServiceTypeGuid, xmdDefinition });

                returnBool = true;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnBool;
        }

        /// <summary>
        /// Here the name attribute comes from SystemName. The overload of CreateServiceTypeXML is
        /// chosen by putting the string parameter first.
        /// </summary>
        public bool RegisterServiceType(Guid ServiceTypeGuid, string SystemName, string DisplayName, string Description, string Path, string Class)
        {
            bool returnBool = false;
            try
            {
                string xmdDefinition = CreateServiceTypeXML(SystemName, ServiceTypeGuid, DisplayName, Description, Path, Class);

                RemoteSessionCall(SERVERQUALIFIEDNAME, "RegisterServiceType", new object[] { ServiceTypeGuid, xmdDefinition });

                returnBool = true;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnBool;
        }

        #endregion Register Methods

        #region Update Methods

        public bool UpdateServiceInstance(Guid ServiceInstanceGuid, string ServiceInstanceDefintion)
        {
            // As in registration, the password element is encrypted before sending, and empty
            // input is passed through.
            ServiceInstanceDefintion = EncryptConfiguration(ServiceInstanceDefintion);
            try
            {
                // Remote argument order is definition, then instance guid.
                RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateServiceInstance", new object[] { ServiceInstanceDefintion, ServiceInstanceGuid });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                if (scex.Message.StartsWith("VALIDATION"))
                    throw scex;

                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }
            return true;
        }

     

        public bool UpdateServiceInstanceSettings(Guid ServiceInstanceGuid, string ServiceInstanceDefintion)
        {
            ServiceInstanceDefintion = EncryptConfiguration(ServiceInstanceDefintion);
            try
            {
                // Separate remote operation from UpdateServiceInstance, with the same encryption
                // and VALIDATION passthrough.
                RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateServiceInstanceSettings", new object[] { ServiceInstanceDefintion, ServiceInstanceGuid });
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                if (scex.Message.StartsWith("VALIDATION"))
                    throw scex;

                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }
            return true;
        }

        public bool UpdateServiceInstance(Guid serviceInstanceGuid, ServiceAuthenticationInfo serviceAuthentication)
        {
            // Serializes the authentication object and encrypts it. The
            // //serviceauthentication/password XPath in EncryptConfiguration matches this XML
            // wherever the element sits. There is no try here, so remote failures reach the caller
            // unwrapped.
            string serviceAuthenticationXml = EncryptConfiguration(serviceAuthentication.ToXml());
            this.RemoteSessionCall(
                ServiceManagementServer.SERVERQUALIFIEDNAME,
                "UpdateServiceInstanceAuthentication",
                new object[] { serviceInstanceGuid, serviceAuthenticationXml });

            return true;
        }

        // makes it easier to update the service instance with the connection string,
        // without having to create all of these XML helper methods on the UI end of things
        public bool UpdateServiceInstance(
            Guid ServiceTypeGuid,
            Guid ServiceInstanceGuid,
            string SystemName,
            string DisplayName,
            string Description, string ConfigSettings)
        {
            XmlDocument smartServiceInstance;
            // Unlike the register overload, the existing instance guid is passed to the schema
            // request. CreateServiceInstanceXML then writes the same guid again.
            smartServiceInstance = GetServiceInstanceSchema(ServiceTypeGuid, ConfigSettings, ServiceInstanceGuid, SystemName, DisplayName, Description).CreateXmlDocument(false);

            CreateServiceInstanceXML(ServiceInstanceGuid, SystemName, DisplayName, Description, smartServiceInstance);

            return UpdateServiceInstance(ServiceInstanceGuid, smartServiceInstance.OuterXml);
        }

        public bool UpdateServiceInstanceSettings(
            Guid ServiceTypeGuid,
            Guid ServiceInstanceGuid,
            string SystemName,
            string DisplayName,
            string Description,
            string ConfigSettings)
        {
            XmlDocument smartServiceInstance;
            // Same composition as the composite UpdateServiceInstance, ending in the settings-only
            // remote operation.
            smartServiceInstance = GetServiceInstanceSchema(ServiceTypeGuid, ConfigSettings, ServiceInstanceGuid, SystemName, DisplayName, Description).CreateXmlDocument(false);

            CreateServiceInstanceXML(ServiceInstanceGuid, SystemName, DisplayName, Description, smartServiceInstance);

            return UpdateServiceInstanceSettings(ServiceInstanceGuid, smartServiceInstance.OuterXml);
        }

        public bool UpdateServiceType(Guid ServiceTypeGuid, string SystemName, string DisplayName, string Description, string Path, string Class)
        {
            bool returnBool = false;
            try
            {
                // Built with the SystemName-first overload, so the name attribute is SystemName.
                string xmlDefinition = CreateServiceTypeXML(SystemName, ServiceTypeGuid, DisplayName, Description, Path, Class);

                RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateServiceType", new object[] { ServiceTypeGuid, xmlDefinition });

                returnBool = true;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }

            return returnBool;
        }


        #endregion Update Methods

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns a new serviceinstance element that has the source root's attributes and a deep
        /// copy of its metadata child, and nothing else. For example, &lt;serviceinstance name="a"
        /// guid="g"&gt;&lt;metadata&gt;m&lt;/metadata&gt;&lt;serviceconfig/&gt;&lt;/serviceinstance&gt;
        /// gives &lt;serviceinstance name="a"
        /// guid="g"&gt;&lt;metadata&gt;m&lt;/metadata&gt;&lt;/serviceinstance&gt;.
        /// </summary>
        private string CreateServiceInstanceMeta(XmlDocument ServiceInstanceDoc)
        {
            //Create new XML to return just metadata
            XmlDocument xdoc = new XmlDocument();
            XmlElement newRoot = xdoc.CreateElement("serviceinstance");
            for (int j = 0; j < ServiceInstanceDoc.SelectSingleNode("serviceinstance").Attributes.Count; j++)
            {
                // Attributes are copied one by one by name and value, because nodes owned by
                // another document can't be attached directly.
                newRoot.SetAttribute(ServiceInstanceDoc.SelectSingleNode("serviceinstance").Attributes[j].Name, ServiceInstanceDoc.SelectSingleNode("serviceinstance").Attributes[j].Value);
            }

            // ImportNode makes a copy owned by xdoc, which AppendChild requires. A missing
            // metadata element passes null here and fails.
            XmlNode insertNode = xdoc.ImportNode(ServiceInstanceDoc.SelectSingleNode("serviceinstance/metadata"), true);

            newRoot.AppendChild(insertNode);
            // newRoot is never added to xdoc, but an element's OuterXml serializes it regardless.
            return newRoot.OuterXml;
        }

        /// <summary>
        /// Edits serviceInstanceDoc in place. It replaces the metadata contents with display,
        /// displayname and description built from the arguments, carries over the inner XML of an
        /// existing service element, sets the root name attribute to SystemName, and sets the guid
        /// attribute. Other children of the old metadata are dropped.
        /// </summary>
        private void CreateServiceInstanceXML(Guid ServiceInstanceGuid, string SystemName, string DisplayName, string Description, XmlDocument serviceInstanceDoc)
        {
            XmlDocument xdoc = new XmlDocument();

            XmlElement newRoot = xdoc.CreateElement("metadata");
            XmlElement displayElement = xdoc.CreateElement("display");
            XmlElement displayNameElement = xdoc.CreateElement("displayname");
            // InnerText escapes markup characters, so a display name such as "A & B" is stored as
            // text, not parsed as XML.
            displayNameElement.InnerText = DisplayName;
            XmlElement descriptionElement = xdoc.CreateElement("description");
            descriptionElement.InnerText = Description;

            displayElement.AppendChild(displayNameElement);
            displayElement.AppendChild(descriptionElement);
            newRoot.AppendChild(displayElement);

            // The service element is copied only when the schema already had one. Without it,
            // metadata ends up holding just the display element.
            if (serviceInstanceDoc.SelectSingleNode("serviceinstance/metadata/service") != null)
            {
                XmlElement serviceMetaDataElement = xdoc.CreateElement("service");
                serviceMetaDataElement.InnerXml = serviceInstanceDoc.SelectSingleNode("serviceinstance/metadata/service").InnerXml;
                newRoot.AppendChild(serviceMetaDataElement);
            }

            xdoc.AppendChild(newRoot);

            // Assigning InnerXml re-parses the built markup inside serviceInstanceDoc, so no node
            // import is needed. For DisplayName "Orders" and Description "Data", metadata becomes
            // <display><displayname>Orders</displayname><description>Data</description></display>
            // followed by any service element.
            serviceInstanceDoc.SelectSingleNode("serviceinstance/metadata").InnerXml = newRoot.InnerXml;
            // The name attribute must already exist in the schema, or the indexer returns null and
            // this assignment fails. The guid below is set with SetAttribute, which creates the
            // attribute when missing.
            serviceInstanceDoc.SelectSingleNode("serviceinstance").Attributes["name"].Value = SystemName;
            serviceInstanceDoc.DocumentElement.SetAttribute("guid", ServiceInstanceGuid.ToString());
        }

        /// <summary>
        /// Produces &lt;servicetype name=Class
        /// guid=...&gt;&lt;metadata&gt;&lt;display&gt;&lt;displayname/&gt;&lt;description/&gt;&lt;/display&gt;&lt;/metadata&gt;&lt;config&gt;&lt;assembly
        /// path= class=/&gt;&lt;/config&gt;&lt;/servicetype&gt;. The config/assembly part is what
        /// GetServiceInstanceConfig and GetServiceInstanceSchema read back.
        /// </summary>
        private string CreateServiceTypeXML(Guid ServiceTypeGUID, string DisplayName, string Description, string Path, string Class)
        {
            XmlDocument xdoc = new XmlDocument();

            XmlElement newRoot = xdoc.CreateElement("servicetype");
            newRoot.SetAttribute("name", Class);
            newRoot.SetAttribute("guid", ServiceTypeGUID.ToString());
            XmlElement metadataElement = xdoc.CreateElement("metadata");

            XmlElement displayElement = xdoc.CreateElement("display");
            XmlElement displayNameElement = xdoc.CreateElement("displayname");
            displayNameElement.InnerText = DisplayName;
            XmlElement descriptionElement = xdoc.CreateElement("description");
            descriptionElement.InnerText = Description;
            displayElement.AppendChild(displayNameElement);
            displayElement.AppendChild(descriptionElement);
            metadataElement.AppendChild(displayElement);

            XmlElement configElement = xdoc.CreateElement("config");
            XmlElement assemblyElement = xdoc.CreateElement("assembly");
            assemblyElement.SetAttribute("path", Path);
            assemblyElement.SetAttribute("class", Class);
            configElement.AppendChild(assemblyElement);

            newRoot.AppendChild(metadataElement);
            newRoot.AppendChild(configElement);
            xdoc.AppendChild(newRoot);

            return xdoc.OuterXml;
        }

        /// <summary>
        /// Same layout as the overload above, except the name attribute is SystemName instead of
        /// Class.
        /// </summary>
        private string CreateServiceTypeXML(string SystemName, Guid ServiceTypeGUID, string DisplayName, string Description, string Path, string Class)
        {
            XmlDocument xdoc = new XmlDocument();

            XmlElement newRoot = xdoc.CreateElement("servicetype");
            newRoot.SetAttribute("name", SystemName);
            newRoot.SetAttribute("guid", ServiceTypeGUID.ToString());
            XmlElement metadataElement = xdoc.CreateElement("metadata");

            XmlElement displayElement = xdoc.CreateElement("display");
            XmlElement displayNameElement = xdoc.CreateElement("displayname");
            displayNameElement.InnerText = DisplayName;
            XmlElement descriptionElement = xdoc.CreateElement("description");
            descriptionElement.InnerText = Description;
            displayElement.AppendChild(displayNameElement);
            displayElement.AppendChild(descriptionElement);
            metadataElement.AppendChild(displayElement);

            XmlElement configElement = xdoc.CreateElement("config");
            XmlElement assemblyElement = xdoc.CreateElement("assembly");
            assemblyElement.SetAttribute("path", Path);
            assemblyElement.SetAttribute("class", Class);
            configElement.AppendChild(assemblyElement);

            newRoot.AppendChild(metadataElement);
            newRoot.AppendChild(configElement);
            xdoc.AppendChild(newRoot);

            return xdoc.OuterXml;
        }

        // encrypts the password prior to handing off to servicebroker
        private string EncryptConfiguration(string serviceInstanceXml)
        {
            // Null or empty input is returned unchanged without parsing or asking the server for a
            // key.
            if (String.IsNullOrEmpty(serviceInstanceXml))
                return serviceInstanceXml;

            XmlDocument serviceInstance = serviceInstanceXml.CreateXmlDocument(false);
            // The leading // matches the first password under any serviceauthentication element,
            // whether the input is a full instance document or bare authentication XML.
            XmlNode passwordNode = serviceInstance.SelectSingleNode("//serviceauthentication/password");

            // With no password element, or an empty one, the document is returned re-serialized
            // but otherwise unchanged, and no key is requested.
            if (passwordNode != null)
            {
                string password = passwordNode.InnerText;

                if (!String.IsNullOrEmpty(password))
                {
                    RSACryptoServiceProvider provider = null;

                    try
                    {
                        // A key is requested from the server on every call that has a password.
                        // The reply bytes are read with ArchiveX in a fixed order: first the key
                        // XML string, then the key length as Int32.
                        SourceCode.Serialization.ArchiveX x = new SourceCode.Serialization.ArchiveX((byte[])base.RemoteSessionCall(ServiceManagementServer.SERVERQUALIFIEDNAME, "GetAuthentication", null));
                        string xmlString = x.GetString();
                        int keyLength = x.GetInt32();
                        CspParameters parameters = new CspParameters();

                        //persist: set encryption to localmachine
                        parameters.Flags = CspProviderFlags.UseMachineKeyStore;

                        // create key with key length
                        provider = new RSACryptoServiceProvider(keyLength, parameters);
                        // Loads the key parameters from the server into the provider created with
                        // the reported key length in the machine key store.
                        provider.FromXmlString(xmlString);

                        if (!String.IsNullOrEmpty(password))
                            passwordNode.InnerText = Convert.ToBase64String(provider.Encrypt(System.Text.Encoding.UTF8.GetBytes(password), false));
                    }
                    finally
                    {
                        if (provider != null)
                        {
                            // Clear releases the provider's resources even when the key request or
                            // encryption throws.
                            provider.Clear();
                            provider = null;
                        }
                    }
                }
            }

            // OuterXml of the whole document, which now carries the Base64 ciphertext in place of
            // the password.
            return serviceInstance.OuterXml;

        }

        private Dictionary<string, string> GetEligibleServices()
        {
            try
            {
                // Exceptions from GetServiceBrokerFiles are already wrapped or are authentication
                // errors; the catch below rethrows them as they are.
                return GetServiceBrokerFiles();

            }
            catch (Exception scex)
            {
                throw scex;
            }
        }

        /// <summary>
        /// Asks the server for its list of service broker files and casts the reply to a string
        /// dictionary. A null reply is returned as null.
        /// </summary>
        private Dictionary<string, string> GetServiceBrokerFiles()
        {

            Dictionary<string, string> returnDictionary = null;

            try
            {
                // request the list of service brokers
                returnDictionary = (Dictionary<string, string>)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceBrokerFileList", null);

            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException aex)
            {
                throw aex;
            }
            catch (Exception scex)
            {
                throw new Exception(String.Format(Services_Management.ErrorServerException, scex.Message), scex);
            }
            return returnDictionary;
        }

        /// <summary>
        /// Parses the server's dependency XML and always ends by throwing a DependancyException; it
        /// never returns normally. For example,
        /// &lt;dependancies&gt;&lt;dependancy&gt;&lt;class&gt;X&lt;/class&gt;&lt;systemname&gt;y&lt;/systemname&gt;&lt;/dependancy&gt;&lt;/dependancies&gt;
        /// yields one entry with ClassName "X" and SystemName "y".
        /// </summary>
        private void ThrowDependancyException(string returnString, string ErrorMessage)
        {
            using (XmlReader reader = returnString.CreateXmlReader(true))
            {
                XPathDocument doc = new XPathDocument(reader);
                // The root element must be dependancies. A different root makes SelectSingleNode
                // return null, which fails here and reaches the delete methods' generic wrapper
                // instead.
                XPathNodeIterator iterator = doc.CreateNavigator().SelectSingleNode("dependancies").Select("dependancy");
                DependancyExceptionDataCollection items = new DependancyExceptionDataCollection();

                foreach (XPathNavigator navigator in iterator)
                {
                    DependancyExceptionData data = new DependancyExceptionData();
                    // InnerXml keeps any markup inside the element. A dependancy without a class
                    // or systemname child fails with a NullReferenceException instead of producing
                    // an entry.
                    data.ClassName = navigator.SelectSingleNode("class").InnerXml;
                    data.SystemName = navigator.SelectSingleNode("systemname").InnerXml;
                    items.Add(data);
                }

                // Thrown inside the using block, so the reader is disposed as the exception
                // leaves.
                throw new DependancyException(ErrorMessage, items);
            }
        }

        #endregion Private Methods

        #endregion Methods
    }
}
