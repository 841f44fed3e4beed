/*
 * Builds SmartBox service objects from extend definitions and produces localized error text for
 * them. BuildServiceObject copies an extend object's name, metadata and each property into a
 * ServiceObject. Along the way it derives key, auto-number and size settings from the type
 * mappings, and it stops at the first rule a property breaks. Each such failure sets the service
 * package proxy's IsSuccessful to false and adds a message from GetErrorMessage, whose resource
 * keys are the method or error name prefixed with "Error". SerializeObject separately turns an
 * object into a loaded XmlDocument through XmlSerializer.
 */
namespace SourceCode.SmartObjects.Services.SmartBox
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.SmartBox.Properties;
    using SourceCode.SmartObjects.Services.SmartBox.Interfaces;
    using System.Collections.Generic;

    internal static class SmartBoxServiceHelper
    {
        /// <summary>
        /// Serves both as the error name looked up under the resource key
        /// "ErrorInvalidTypeForIndexedProperty" and, in ValidateIndexedProperty, as a raw message
        /// added on its own after the formatted one.
        /// </summary>
        internal const string ResourceInvalidTypeForIndexedProperty = "InvalidTypeForIndexedProperty";

        /// <summary>
        /// Serializes objInstance with an XmlSerializer for objectType into memory and parses those
        /// bytes back, so the caller gets a loaded XmlDocument; exceptions from XmlSerializer
        /// propagate unchanged.
        /// </summary>
        internal static XmlDocument SerializeObject(Type objectType, object objInstance)
        {
            //Start Serialization. using will close the stream.
            using (var ms = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(objectType);
                serializer.Serialize(ms, objInstance);

                //reset stream to start.
                ms.Seek(0, SeekOrigin.Begin);
                var xmldoc = new XmlDocument();
                xmldoc.Load(ms);
                return xmldoc;
            }
        }

        /// <summary>
        /// Joins the method-level message and the error-level message with one space, and
        /// parameters fill placeholders in the error message only. For methodName "X" and errorName
        /// "NoProperties", the keys read are "ErrorX" and "ErrorNoProperties".
        /// </summary>
        internal static string GetErrorMessage(string methodName, string errorName, string[] parameters)
        {
            string returnString = "";

            // Appending a missing resource (null) leaves the string empty, so an unknown method
            // name just drops the prefix.
            returnString += SmartBoxResources.ResourceManager.GetString("Error" + methodName);
            string temp = SmartBoxResources.ResourceManager.GetString("Error" + errorName);
            // A missing or blank error message is skipped entirely, and only the method message is
            // returned, which may itself be empty.
            if (!string.IsNullOrWhiteSpace(temp))
            {
                // The separator is added only when a method message exists, so the result never
                // starts with a space.
                if (returnString.Length > 0)
                {
                    returnString += " ";
                }

                if (parameters != null)
                {
                    returnString += string.Format(temp, parameters);
                }
                else
                {
                    returnString += temp;
                }
            }
            return returnString;
        }


        /// <summary>
        /// The method-level and error-level messages of an error that takes no parameters.
        /// </summary>
        internal static string GetErrorMessage(string methodName, string errorName)
        {
            return GetErrorMessage(methodName, errorName, null);
        }

        /// <summary>
        /// Returns only the error-level message, with no method prefix.
        /// </summary>
        internal static string GetErrorMessage(string errorName, string[] parameters)
        {
            string returnString = "";

            // If the resource is missing, string.Format throws ArgumentNullException on this path,
            // while the null-parameters path returns an empty string.
            if (parameters != null)
            {
                returnString += string.Format(SmartBoxResources.ResourceManager.GetString("Error" + errorName), parameters);
            }
            else
            {
                returnString += SmartBoxResources.ResourceManager.GetString("Error" + errorName);
            }
            return returnString;
        }

        /// <summary>Builds a ServiceObject.</summary>
        /// <param name="extendObj">The extend obj.</param>
        /// <param name="svcObj">The service object that will be built.</param>
        /// <param name="methodName">The method name that called this method, used for errors.</param>
        /// <param name="myMappings">The type mappings for the provider.</param>
        /// <param name="servicePackageProxy">The service package proxy to add messages to.</param>
        /// <param name="requestType">Type of the request.</param>
        internal static bool BuildServiceObject(ServiceSDK.Objects.Extend.ExtendObject extendObj, ref ServiceSDK.Objects.ServiceObject svcObj, string methodName, SBMappings myMappings, IServicePackageProxy servicePackageProxy, ExtendRequestType requestType)
        {
            svcObj.Name = extendObj.Name;

            svcObj.MetaData.DisplayName = extendObj.MetaData.DisplayName;
            svcObj.MetaData.Description = extendObj.MetaData.Description;

            // uniqueCtr counts key properties and, on every path that reaches the end, equals
            // idpropList.Count. aidProp and guidProp hold the name of the single Number property
            // and the single Guid property allowed, and stay empty when there is none.
            int uniqueCtr = 0;
            string aidProp = string.Empty;
            string guidProp = string.Empty;

            // The value is copied as a string; when the extend object has no service properties,
            // nothing is added.
            if (extendObj.MetaData.ServiceProperties != null && extendObj.MetaData.ServiceProperties["advancedsbobj"] != null)
                    svcObj.MetaData.ServiceProperties.Add("advancedsbobj", extendObj.MetaData.ServiceProperties["advancedsbobj"].ToString());
            

            // An object without properties is rejected before Type is set or any property is
            // built.
            if (extendObj.ExtendProperties.Count == 0)
            {
                servicePackageProxy.IsSuccessful = false;
                servicePackageProxy.ServiceMessages.Add(GetErrorMessage(methodName, "NoProperties", null), MessageSeverity.Error);
                return false;
            }
            svcObj.Type = "default";

            List<string> idpropList = new List<string>();
            foreach (ServiceSDK.Objects.Extend.ExtendProperty ep in extendObj.ExtendProperties)
            {
                ServiceSDK.Objects.Property svcProp = new ServiceSDK.Objects.Property();
                svcProp.Name = ep.Name;
                svcProp.MetaData.DisplayName = ep.MetaData.DisplayName;
                svcProp.MetaData.Description = ep.MetaData.Description;
                svcProp.SoType = ep.SoType;

                svcProp.ExtendType = ep.ExtendType.ToString();
                // The mapping is keyed by SoType. SystemType is copied only when the mapping gives
                // a non-empty value; otherwise the property keeps its default Type.
                SourceCode.SmartObjects.Services.SmartBox.SBType type = myMappings[svcProp.SoType];
                if (!string.IsNullOrEmpty(type.SystemType))
                {
                    svcProp.Type = type.SystemType;
                }

                if (ep.SoType == ServiceSDK.Types.SoType.Number && ep.ExtendType == ServiceSDK.Types.ExtendType.AutoNumber)
                {
                    // Set it to a uniqueidauto
                    svcProp.ExtendType = "uniqueidauto";
                }

                if (ep.SoType == ServiceSDK.Types.SoType.Guid && ep.ExtendType == ServiceSDK.Types.ExtendType.AutoNumber)
                {
                    // Set it to a uniqueidauto
                    svcProp.ExtendType = "uniqueidauto";
                }

                // Can only have auto-increment on key fields
                if (ep.SoType == ServiceSDK.Types.SoType.Number && ep.ExtendType == ServiceSDK.Types.ExtendType.UniqueIdentifier)
                {
                    // A Number marked as a plain UniqueIdentifier is refused, with its display
                    // name in the message, so a Number can only be a key through AutoNumber.
                    servicePackageProxy.IsSuccessful = false;
                    servicePackageProxy.ServiceMessages.Add(
                        GetErrorMessage(methodName, "AutoMustBeKeyProperty", new string[] { ep.MetaData.DisplayName }), MessageSeverity.Error);
                    return false;
                }

                // Any Number property, key or not, becomes the auto-number property, and a second
                // Number anywhere in the object fails with MoreThanOneAutoNumber. Guid properties
                // follow the same one-per-object rule below, with the same error name.
                if (svcProp.SoType == ServiceSDK.Types.SoType.Number)
                {
                    if (string.IsNullOrEmpty(aidProp))
                    {
                        aidProp = ep.Name;
                    }
                    else
                    {
                        servicePackageProxy.IsSuccessful = false;
                        servicePackageProxy.ServiceMessages.Add(
                            GetErrorMessage(methodName, "MoreThanOneAutoNumber", null), MessageSeverity.Error);
                        return false;
                    }
                }
                else if (svcProp.SoType == ServiceSDK.Types.SoType.Guid)
                {
                    if (string.IsNullOrEmpty(guidProp))
                    {
                        guidProp = ep.Name;
                    }
                    else
                    {
                        servicePackageProxy.IsSuccessful = false;
                        servicePackageProxy.ServiceMessages.Add(GetErrorMessage(methodName, "MoreThanOneAutoNumber", null), MessageSeverity.Error);
                        return false;
                    }
                }

                // The extend type name is compared case-insensitively. "uniqueid" and
                // "uniqueidauto" both add to uniqueCtr and idpropList, and every other value is
                // stored as a non-key, non-autonumber property.
                switch (svcProp.ExtendType.ToLowerInvariant())
                {
                    case "default":
                        svcProp.MetaData.ServiceProperties.Add("uniqueid", false);
                        svcProp.MetaData.ServiceProperties.Add("autonumber", false);
                        break;
                    case "uniqueid":
                        svcProp.MetaData.ServiceProperties.Add("uniqueid", true);
                        svcProp.MetaData.ServiceProperties.Add("autonumber", false);
                        uniqueCtr++;
                        idpropList.Add(svcProp.Name);
                        break;
                    case "uniqueidauto":
                        idpropList.Add(svcProp.Name);
                        svcProp.MetaData.ServiceProperties.Add("uniqueid", true);
                        svcProp.MetaData.ServiceProperties.Add("autonumber", true);
                        // Rejects an auto key whose SoType is neither Number nor Guid and names
                        // the type in the message. The name was already added to idpropList, but
                        // the method returns before that list is read.
                        if (svcProp.SoType != ServiceSDK.Types.SoType.Number && svcProp.SoType != ServiceSDK.Types.SoType.Guid)
                        {
                            servicePackageProxy.IsSuccessful = false;
                            servicePackageProxy.ServiceMessages.Add(GetErrorMessage(methodName, "AutoUniqueInvalid", new[] { svcProp.SoType.ToString() }), MessageSeverity.Error);
                            return false;
                        }
                        uniqueCtr++;
                        break;
                    default:
                        svcProp.MetaData.ServiceProperties.Add("uniqueid", false);
                        svcProp.MetaData.ServiceProperties.Add("autonumber", false);
                        break;
                }

                // Every size, precision, encryption and index setting below is copied or defaulted
                // only when the extend property carries service properties; otherwise the property
                // is created with just its key flags.
                if (ep.MetaData.ServiceProperties != null)
                {
                    if (ep.MetaData.ServiceProperties["unique"] != null)
                    {
                        svcProp.MetaData.ServiceProperties.Add("unique", ep.MetaData.ServiceProperties["unique"]);
                    }
                    if (ep.MetaData.ServiceProperties["constantsize"] != null)
                    {
                        svcProp.MetaData.ServiceProperties.Add("constantsize", ep.MetaData.ServiceProperties["constantsize"]);
                    }
                    if (ep.MetaData.ServiceProperties["maxsize"] != null)
                    {
                        svcProp.MetaData.ServiceProperties.Add("maxsize", ep.MetaData.ServiceProperties["maxsize"]);
                    }
                    // A Text property without a usable maxsize takes the length inside the
                    // parentheses of the mapped SQL type. For "nvarchar(255)", startIndex is 9,
                    // the length is 12 - 9 = 3, and maxValue is the string "255". A mapped type
                    // without parentheses gives a length of -1, and Substring throws
                    // ArgumentOutOfRangeException.
                    if (svcProp.SoType == ServiceSDK.Types.SoType.Text)
                    {
                        if (svcProp.MetaData.ServiceProperties["maxsize"] == null || string.IsNullOrEmpty(svcProp.MetaData.ServiceProperties["maxsize"].ToString()))
                        {
                            SourceCode.SmartObjects.Services.SmartBox.SBType type1 = myMappings[SoType.Text];
                            int startIndex = type1.SqlType.IndexOf('(') + 1;
                            int finishIndex = type1.SqlType.IndexOf(')') - startIndex;
                            string maxValue = type1.SqlType.Substring(startIndex, finishIndex);
                            if (svcProp.MetaData.ServiceProperties["maxsize"] == null)
                                svcProp.MetaData.ServiceProperties.Add("maxsize", maxValue);
                            else
                                svcProp.MetaData.ServiceProperties["maxsize"] = maxValue;
                        }

                    }
                    // A Memo's size is replaced by -1 only when a maxsize was supplied; with none,
                    // no maxsize is added at all.
                    if (svcProp.SoType == ServiceSDK.Types.SoType.Memo)
                    {
                        if (svcProp.MetaData.ServiceProperties["maxsize"] != null)
                        {
                            svcProp.MetaData.ServiceProperties["maxsize"] = -1;
                        }

                    }

                    if (ep.MetaData.ServiceProperties["decimalplaces"] != null)
                    {
                        svcProp.MetaData.ServiceProperties.Add("decimalplaces", ep.MetaData.ServiceProperties["decimalplaces"]);
                    }

                    // Decimal places default to the digits between the comma and the closing
                    // parenthesis. For "decimal(18,2)", startIndex is 11, the length is 12 - 11 =
                    // 1, giving "2". This value is computed even when decimalplaces is already
                    // set, but it is stored only when the setting is missing or empty.
                    if (svcProp.SoType == ServiceSDK.Types.SoType.Decimal)
                    {
                        SourceCode.SmartObjects.Services.SmartBox.SBType type1 = myMappings[SoType.Decimal];
                        int startIndex = type1.SqlType.IndexOf(',') + 1;
                        int finishIndex = type1.SqlType.IndexOf(')') - startIndex;
                        string maxValue = type1.SqlType.Substring(startIndex, finishIndex);
                        if (svcProp.MetaData.ServiceProperties["decimalplaces"] == null || string.IsNullOrEmpty(svcProp.MetaData.ServiceProperties["decimalplaces"].ToString()))
                        {
                            if (svcProp.MetaData.ServiceProperties["decimalplaces"] == null)
                                svcProp.MetaData.ServiceProperties.Add("decimalplaces", maxValue);
                            else
                                svcProp.MetaData.ServiceProperties["decimalplaces"] = maxValue;
                        }

                        // svcProp is new and nothing above sets NumericPrecision or NumericScale,
                        // so every Decimal gets a precision of 18 and a scale equal to its
                        // decimalplaces value, which exists by this point.
                        if (svcProp.MetaData.ServiceProperties["NumericPrecision"] == null)
                        {
                            svcProp.MetaData.ServiceProperties.Add("NumericPrecision", 18);
                        }

                        if (svcProp.MetaData.ServiceProperties["NumericScale"] == null)
                        {
                            svcProp.MetaData.ServiceProperties.Add("NumericScale", svcProp.MetaData.ServiceProperties["decimalplaces"]);
                        }
                    }

                    if (ep.MetaData.ServiceProperties["timeprecision"] != null)
                    {
                        svcProp.MetaData.ServiceProperties.Add("timeprecision", ep.MetaData.ServiceProperties["timeprecision"]);
                    }

                    // Time precision uses the same parenthesis parsing as Text: "datetime2(7)"
                    // gives startIndex 10, a length of 11 - 10 = 1, and "7".
                    if (svcProp.SoType == ServiceSDK.Types.SoType.DateTime)
                    {
                        if (svcProp.MetaData.ServiceProperties["timeprecision"] == null || string.IsNullOrEmpty(svcProp.MetaData.ServiceProperties["timeprecision"].ToString()))
                        {
                            SourceCode.SmartObjects.Services.SmartBox.SBType type1 = myMappings[SoType.DateTime];
                            int startIndex = type1.SqlType.IndexOf('(') + 1;
                            int finishIndex = type1.SqlType.IndexOf(')') - startIndex;
                            string maxValue = type1.SqlType.Substring(startIndex, finishIndex);
                            if (svcProp.MetaData.ServiceProperties["timeprecision"] == null)
                                svcProp.MetaData.ServiceProperties.Add("timeprecision", maxValue);
                            else
                                svcProp.MetaData.ServiceProperties["timeprecision"] = maxValue;
                        }
                    }

                    if (ep.MetaData.ServiceProperties["encrypted"] != null)
                    {
                        svcProp.MetaData.ServiceProperties.Add("encrypted", ep.MetaData.ServiceProperties["encrypted"]);
                    }

                    if (ep.MetaData.ServiceProperties["indexed"] != null)
                    {
                        // bool.Parse accepts only "true" or "false" in any letter case and throws
                        // FormatException otherwise. A true value must pass
                        // ValidateIndexedProperty before "indexed" is copied, while false is
                        // copied without any check.
                        if (bool.Parse(ep.MetaData.ServiceProperties["indexed"].ToString()))
                        {
                            // is it a valid type for indexing?
                            if (!ValidateIndexedProperty(methodName, svcProp, servicePackageProxy))
                                return false;
                        }
                        svcProp.MetaData.ServiceProperties.Add("indexed", ep.MetaData.ServiceProperties["indexed"]);
                    }
                }

                // Add it no matter what type it is
                svcObj.Properties.Create(svcProp);
            }

            // These checks run after all properties have been created, so the key flag can be read
            // back by name. With a Guid and no Number, the Guid must be a key; with both, the Guid
            // must not be a key.
            if (string.IsNullOrEmpty(aidProp) && !string.IsNullOrEmpty(guidProp))
            {
                if (svcObj.Properties[guidProp].MetaData.ServiceProperties["uniqueid"].Equals(false))
                {
                    servicePackageProxy.IsSuccessful = false;
                    servicePackageProxy.ServiceMessages.Add(
                        GetErrorMessage(methodName, "AutoMustBeKeyProperty", new string[] { svcObj.Properties[guidProp].MetaData.DisplayName }), MessageSeverity.Error);
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(aidProp) && !string.IsNullOrEmpty(guidProp))
            {
                if (svcObj.Properties[guidProp].MetaData.ServiceProperties["uniqueid"].Equals(true))
                {
                    servicePackageProxy.IsSuccessful = false;
                    servicePackageProxy.ServiceMessages.Add(
                        GetErrorMessage(methodName, "AutoUniqueInvalid", new[] { svcObj.Properties[guidProp].MetaData.DisplayName }), MessageSeverity.Error);
                    return false;
                }
            }

            // A lone key property is also marked unique with the string "true", overwriting any
            // copied value; composite keys keep their own settings.
            if (idpropList.Count == 1)
            {
                if (svcObj.Properties[idpropList[0]].MetaData.ServiceProperties["unique"] == null)
                    svcObj.Properties[idpropList[0]].MetaData.ServiceProperties.Add("unique", "true");
                else
                    svcObj.Properties[idpropList[0]].MetaData.ServiceProperties["unique"] = "true";
            }

            // This runs after the per-property rules, so an object without keys reports
            // NoIdProperties only when no earlier rule failed.
            if (uniqueCtr == 0)
            {
                servicePackageProxy.IsSuccessful = false;
                servicePackageProxy.ServiceMessages.Add(GetErrorMessage(methodName, "NoIdProperties", null), MessageSeverity.Error);
                return false;
            }

            // Records the key names, the key count and the auto Number and Guid property names;
            // the last two are empty strings when absent.
            svcObj.MetaData.ServiceProperties.Add("idprops", idpropList);

            svcObj.MetaData.ServiceProperties.Add("noofuniqueproperties", uniqueCtr);
            svcObj.MetaData.ServiceProperties.Add("autonumberprop", aidProp);
            svcObj.MetaData.ServiceProperties.Add("autoguidprop", guidProp);

            // The result is true when the object has a Number or Guid property. False also comes
            // from an object that passed every check, so only the proxy's IsSuccessful flag tells
            // a failure apart from an object with neither type.
            return !string.IsNullOrEmpty(aidProp) || !string.IsNullOrEmpty(guidProp);
        }

        /// <summary>
        /// Rejects indexing on Memo, File, Image and HyperLink properties; every other SoType
        /// passes and returns true.
        /// </summary>
        private static bool ValidateIndexedProperty(string methodName, ServiceSDK.Objects.Property svcProp, IServicePackageProxy servicePackageProxy)
        {
            switch (svcProp.SoType)
            {
                case ServiceSDK.Types.SoType.Memo:
                case ServiceSDK.Types.SoType.File:
                case ServiceSDK.Types.SoType.Image:
                case ServiceSDK.Types.SoType.HyperLink:
                    // The error message carries the current stack trace, with file and line
                    // information, as its third argument, and the bare resource name is then added
                    // as a second message.
                    StackTrace st = new StackTrace(true);
                    servicePackageProxy.IsSuccessful = false;
                    servicePackageProxy.ServiceMessages.Add(
                        GetErrorMessage(methodName, ResourceInvalidTypeForIndexedProperty,
                                        new[] { svcProp.MetaData.DisplayName, svcProp.SoType.ToString() }), MessageSeverity.Error, st.ToString());
                    servicePackageProxy.ServiceMessages.Add(ResourceInvalidTypeForIndexedProperty);
                    return false;
            }

            return true;
        }
    }
}
