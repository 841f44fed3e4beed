/*
 * Builds SmartObject service methods and properties, and reads typed values back out of incoming
 * properties and method parameters. DefineMethod puts a whole Method together from metadata and
 * property arrays, while the Assign methods add one property at a time and skip null, so a failed
 * lookup can be passed in directly. The value getters look a name up and return a caller's default
 * when the item is missing, has a null value or holds the literal text "scnull"; the others parse
 * that text to bool or int. AssignTypeMapping rewrites a property whose Type holds a SharePoint
 * field type name into a .NET type and a SoType. The class holds no state: every member is static
 * or a constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SOTypes = SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Common
{
    public class ServiceObjectHelper
    {
        #region constants
        internal const string AssignmentOperator = " = ";
        /// <summary>
        /// Most keys here are lowercase words; TYPEASSTRING is the exception with "SPField.Type",
        /// and TYPEASSTRING_OLD keeps the lowercase "typeasstring" form alongside it.
        /// </summary>
        public const string HIDDEN = "hidden";
        public const string SEALED = "sealed";
        public const string INTERNALNAME = "internalname";
        public const string DEFAULTVALUE = "defaultvalue";
        public const string READONLY = "readonly";
        public const string REQUIRED = "required";
        public const string TYPEASSTRING = "SPField.Type";
        public const string TYPEASSTRING_OLD = "typeasstring";
        public const string LOOKUPFIELD = "lookupfield";
        public const string LOOKUPLIST = "lookuplist";
        public const string PRIMARYFIELDID = "primaryfieldid";
        public const string ISRELATIONSHIP = "isrelationship";
        public const string ISDEPENDENTLOOKUP = "isdependentlookup";
        public const string SERVICEDEFINED = "servicedefined";
        public const string SEARCHNAME = "searchname";
        public const string HASSOURCEFIELD = "hassourcefield";
        public const string TERMSTOREID = "termstoreid";
        public const string TERMSETID = "termsetid";
        public const string RELATEDFIELDINTERNALNAME = "relatedfieldinternalname";
        public const string CALCULATEDFIELDTYPEASSTRING = "calculatedfieldtypeasstring";
        #endregion constants

        #region SO Methods

        /// <summary>
        /// Steps run in a fixed order: type and display name, service properties, the optional
        /// SiteUrl parameter, then required, input and return properties. Each collection is walked
        /// with foreach, so none of them may be null; pass empty arrays instead. Required
        /// properties are only added to validation here, not to the inputs, unlike
        /// AssignRequiredProperty, so a caller must list them in inputProperties as well to have
        /// them as inputs.
        /// </summary>
        public static Method DefineMethod(string internalName, string displayName, SOTypes.MethodType type, Dictionary<string, object> serviceProperties, Property[] requiredProperties, Property[] inputProperties, Property[] returnProperties, bool dynamic)
        {
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method(internalName);
            method.Type = type;
            method.MetaData.DisplayName = displayName;

            // Supported Service Properties
            foreach (var serviceProp in serviceProperties)
            {
                method.MetaData.ServiceProperties.Add(serviceProp.Key, serviceProp.Value);
            }

            // Parameters
            if (dynamic)
            {
                // When dynamic is true the method gains a fresh SiteUrl text parameter from
                // SiteUrlParameter; otherwise it has no method parameters from this call.
                method.MethodParameters.Add(SiteUrlParameter());
            }

            // Required Properties
            foreach (var requiredProp in requiredProperties)
            {
                method.Validation.RequiredProperties.Add(requiredProp);
            }

            // Input Properties
            foreach (var inputProp in inputProperties)
            {
                method.InputProperties.Add(inputProp);
            }

            // Returned Properties
            foreach (var returnProp in returnProperties)
            {
                method.ReturnProperties.Add(returnProp);
            }

            return method;
        }

        #region Property Value Methods

        /// <summary>
        /// Returns a specific SO property or null.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static Property GetProperty(string fieldName, Property[] properties)
        {
            // Names are compared with ==, so matching is case-sensitive and exact; "Title" does
            // not find "title". With duplicate names the first one in array order wins, and a null
            // properties array throws.
            var array = from prop in properties
                        where prop.Name == fieldName
                        select prop;

            if (array != null && array.Count() > 0)
            {
                return array.First();
            }

            return null;
        }

        /// <summary>
        /// Returns a specific property by name. If not returned, it returns a default.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="properties"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string GetPropertyValue(string fieldName, Property[] properties, string defaultValue)
        {
            Property prop = GetProperty(fieldName, properties);

            if (prop == null || prop.Value == null)
            {
                return defaultValue;
            }
            else
            {
                // "scnull" in the value is treated the same as a missing or null value, so the
                // default is returned; the check is on the exact text and is case-sensitive.
                if (prop.Value.ToString().Equals("scnull"))
                {
                    return defaultValue;
                }

                return prop.Value.ToString();
            }
        }

        /// <summary>
        /// Returns a specific property by name. If not returned, it returns a default.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="properties"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool GetPropertyValue(string fieldName, Property[] properties, bool defaultValue)
        {
            Property prop = GetProperty(fieldName, properties);

            if (prop == null || prop.Value == null)
            {
                return defaultValue;
            }
            else
            {
                if (prop.Value.ToString().Equals("scnull"))
                {
                    return defaultValue;
                }

                // bool.Parse accepts "True" or "false" in any case, with surrounding whitespace,
                // but any other text such as "1" or "yes" throws FormatException instead of
                // falling back to the default.
                return bool.Parse(prop.Value.ToString());
            }
        }

        /// <summary>
        /// Returns a specific property by name. If not returned, it returns a default.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="properties"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int GetPropertyValue(string fieldName, Property[] properties, int defaultValue)
        {
            Property prop = GetProperty(fieldName, properties);

            if (prop == null || prop.Value == null)
            {
                return defaultValue;
            }
            else
            {
                if (prop.Value.ToString().Equals("scnull"))
                {
                    return defaultValue;
                }

                // int.Parse follows the current culture; "12" gives 12, while "1.5" or "" throws
                // FormatException and a value above Int32.MaxValue throws OverflowException.
                return int.Parse(prop.Value.ToString());
            }
        }

        /// <summary>
        /// Returns a specific property by name. Returns null if not there.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static string GetPropertyValue(string fieldName, Property[] properties)
        {
            // Unlike the other overloads there is no default and no "scnull" check: a missing
            // property or null value gives null, and a cleared property gives an empty string.
            // IsClear is tested before Value, so a cleared property yields "" even when Value is
            // set.
            var array = from p in properties
                        where p.Name == fieldName
                        select p;

            Property prop = null;
            if (array.Count() > 0)
            {
                prop = array.First();
                if(prop.IsClear)
                {
                    return string.Empty;
                }

                if (prop != null && prop.Value != null)
                {
                    return prop.Value.ToString();
                }
            }

            return null;
        }


        /// <summary>
        /// Returns a specific property by name. If not returned, it returns a default.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="properties"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool? GetNullableBooleanPropertyValue(string fieldName, Property[] properties, bool? defaultValue)
        {
            // Same lookup as the bool overload, but the default may itself be null, so a missing,
            // null or "scnull" value can come back as null rather than false.
            Property prop = GetProperty(fieldName, properties);

            if (prop == null || prop.Value == null)
            {
                return defaultValue;
            }
            else
            {
                if (prop.Value.ToString().Equals("scnull"))
                {
                    return defaultValue;
                }

                return bool.Parse(prop.Value.ToString());
            }
        }

        #endregion Property Value Methods

        #region SmoSPField Methods

        /// <summary>
        /// Returns a property only when exactly one field has an InternalName equal to
        /// propertyName; zero matches or two or more give null. The comparison is case-sensitive,
        /// and a field with a null InternalName throws. Nothing is added to a method here; the
        /// Property comes from that field's GetProperty.
        /// </summary>
        public static Property TryAndAddGetPropertyFromSmoSPField(List<ISmoSPField> smoSPFields, string propertyName)
        {
            var array = from field in smoSPFields
                        where field.InternalName.Equals(propertyName)
                        select field;

            if (array.Count() > 0 && array.Count() < 2)
            {
                var field = array.First();
                return field.GetProperty();
            }

            return null;
        }

        #endregion SmoSPField Methods

        #region Assign Props

        /// <summary>
        /// A required property goes into both the validation list and the inputs, so it is both
        /// demanded and accepted as input; null is ignored, so TryAndAddGetPropertyFromSmoSPField
        /// results can be passed straight in.
        /// </summary>
        public static void AssignRequiredProperty(Method method, Property property)
        {
            if (property == null)
                return;

            method.Validation.RequiredProperties.Add(property);
            method.InputProperties.Add(property);
        }

        public static void AssignNonRequiredProperty(Method method, Property property)
        {
            if (property == null)
                return;

            method.InputProperties.Add(property);
        }

        public static void AssignReturnProperty(Method method, Property property)
        {
            if (property == null)
                return;

            method.ReturnProperties.Add(property);
        }

        #endregion Assign Props

        #region method params

        /// <summary>
        /// Parameter names are matched with string.Equals, so matching is case-sensitive, and a
        /// parameter with a null Name throws. As with the property getters, missing, null and
        /// "scnull" all give the default.
        /// </summary>
        public static string GetMethodParameterValue(string name, MethodParameters methodParams, string defaultValue)
        {
            var array = from param in methodParams
                        where param.Name.Equals(name)
                        select param;

            MethodParameter prop = null;
            if (array.Count() > 0)
            {
                prop = array.First();
            }

            if (prop == null || prop.Value == null)
            {
                return defaultValue;
            }
            else
            {
                if (prop.Value.ToString().Equals("scnull"))
                {
                    return defaultValue;
                }

                return prop.Value.ToString();
            }
        }

        internal static int GetMethodParameterValue(string name, MethodParameters methodParams, int defaultValue)
        {
            var array = from param in methodParams
                        where param.Name.Equals(name)
                        select param;

            MethodParameter prop = null;
            if (array.Count() > 0)
            {
                prop = array.First();
            }

            // All three fallback cases are folded into one condition; only a real value reaches
            // int.Parse, which still throws on text such as "abc".
            if (prop == null || prop.Value == null || prop.Value.ToString().Equals("scnull"))
            {
                return defaultValue;
            }

            return int.Parse(prop.Value.ToString());
        }

        internal static bool GetMethodParameterValue(string name, MethodParameters methodParams, bool defaultValue)
        {
            var array = from param in methodParams
                        where param.Name.Equals(name)
                        select param;

            MethodParameter prop = null;
            if (array.Count() > 0)
            {
                prop = array.First();
            }

            if (prop == null || prop.Value == null || prop.Value.ToString().Equals("scnull"))
            {
                return defaultValue;
            }

            // Any text other than a true or false word, for example "0", throws FormatException
            // here rather than returning the default.
            return bool.Parse(prop.Value.ToString());
        }

        /// <summary>
        /// Each call builds a new "SiteUrl" text parameter, its display label taken from the
        /// resources, so methods never share one instance.
        /// </summary>
        public static MethodParameter SiteUrlParameter()
        {
            return new MethodParameter("SiteUrl")
            {
                MetaData = { DisplayName = Resources.label_SiteUrl },
                Type = "System.String",
                SoType = SOTypes.SoType.Text
            };
        }

        /// <summary>
        /// Argument order is display name first, then the parameter name; swapping them gives a
        /// parameter whose Name is the label.
        /// </summary>
        internal static MethodParameter GetParameter(string displayName, string name, string typeAsString, SOTypes.SoType soType)
        {
            return new MethodParameter(name)
            {
                MetaData = { DisplayName = displayName },
                Type = typeAsString,
                SoType = soType
            };
        }

        #endregion method params

        #endregion SO Methods

        #region Misc

        #region TypeMapping

        /// <summary>
        /// Translates the SPFieldType to .NET and SmartObjectServer.
        /// </summary>
        /// <param name="property"></param>
        public static void AssignTypeMapping(Property property)
        {
            // http://msdn.microsoft.com/en-us/library/office/jj164089.aspx
            switch (property.Type)
            {
                // The switch reads Property.Type as a SharePoint field type name and overwrites it
                // in place, so calling it twice on the same property sends "System.String" or
                // "System.Int32" into the default branch and the SoType becomes Text. Matching is
                // case-sensitive: "text" also falls to the default. Example: "Currency" becomes
                // Decimal with System.Double.
                case "File":
                    property.SoType = SOTypes.SoType.File;
                    property.Type = "System.String";
                    break;
                // Both counter and integer columns map to a whole-number Number, whereas Number
                // and Currency below map to Decimal.
                case "Integer":
                case "Counter":
                    property.SoType = SOTypes.SoType.Number;
                    property.Type = "System.Int32";
                    break;
                case "Number":
                case "Currency":
                    property.SoType = SOTypes.SoType.Decimal;
                    property.Type = "System.Double";
                    break;
                case "Text":
                case "Choice":
                    property.SoType = SOTypes.SoType.Text;
                    property.Type = "System.String";
                    break;
                // Recurrence data is kept as long text with the same Memo type as Note.
                case "Note":
                case "Recurrence":
                    property.SoType = SOTypes.SoType.Memo;
                    property.Type = "System.String";
                    break;
                case "URL":
                    property.SoType = SOTypes.SoType.HyperLink;
                    property.Type = "System.String";
                    break;
                case "DateTime":
                case "PublishingScheduleStartDateFieldType":
                case "PublishingScheduleEndDateFieldType":
                    property.SoType = SOTypes.SoType.DateTime;
                    property.Type = "System.DateTime";
                    break;
                // Attachments is mapped to a yes/no value, not to file content.
                case "Boolean":
                case "Attachments":
                    property.SoType = SOTypes.SoType.YesNo;
                    property.Type = "System.Boolean";
                    break;
                case "User":
                    property.SoType = SOTypes.SoType.Text;
                    property.Type = "System.String";
                    // User columns stay plain text but are marked with a "User" service property
                    // whose value is the string "true", not a bool as with InternalUse.
                    property.MetaData.ServiceProperties.Add("User", "true");
                    break;
                // Any type not listed above, for example "Lookup" or "Guid", becomes Text with
                // System.String.
                default:
                    property.SoType = SOTypes.SoType.Text;
                    property.Type = "System.String";
                    break;
            }
        }

        #endregion TypeMapping

        #region Other

        /// <summary>
        /// Returns the ContentType name or Id from a ContentType or null if no contentType is found.
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="inputs"></param>
        /// <returns></returns>
        public static string GetContentTypeNameOrId(ContentType contentType, Property[] inputs)
        {
            // Starts empty, so when no content type is given and neither the "ContentType" nor the
            // "ContentTypeId" input has a value, the result is an empty string rather than null.
            string name = string.Empty;
            if (contentType == null)
            {
                // The ContentType input is preferred; ContentTypeId is read only when ContentType
                // is missing or null. No "scnull" check is made, so that text is returned as is.
                Property prop = GetProperty("ContentType", inputs);
                if (prop == null || prop.Value == null)
                {
                    Property prop2 = GetProperty("ContentTypeId", inputs);
                    if (prop2 != null && prop2.Value != null)
                    {
                        name = prop2.Value.ToString();
                    }
                }
                else
                {
                    name = prop.Value.ToString();
                }
            }
            else
            {
                // A supplied ContentType always wins over the inputs, and its Id is returned, not
                // its name.
                name = contentType.Id.ToString();
            }

            return name;
        }

        /// <summary>
        /// Returns a new property with specified info. 
        /// Assign ServicePoperties InternalUse with true
        /// </summary>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        /// <param name="soType"></param>
        /// <param name="type"></param>
        /// <param name="internalUse"></param>
        /// <returns></returns>
        internal static Property NewProperty(string name, string displayName, SOTypes.SoType soType, string type, bool internalUse)
        {
            Property prop = new Property(name);
            prop.MetaData.DisplayName = displayName;
            prop.SoType = soType;
            prop.Type = type;

            if (internalUse)
            {
                // The flag is stored as the bool true under "InternalUse"; when internalUse is
                // false the key is not added at all rather than set to false.
                prop.MetaData.ServiceProperties.Add("InternalUse", true);
            }

            return prop;
        }

        #endregion Other
        #endregion Misc

        #region Method Parameters

        /// <summary>
        /// Gets the rowlimit parameter.
        /// </summary>
        /// <returns></returns>
        public static Property RowLimitProp(string displayName)
        {
            // Every name here built with the shared internal prefix is created with internalUse
            // true; RetainCheckout, OverwriteMinorVersion, IgnoreIfExist and Overwrite are created
            // without it.
            return NewProperty("K2_Int_RowLimit", displayName, SOTypes.SoType.Number, "System.Int32", true);
        }

        public static Property RecursiveProp(string displayName)
        {
            return NewProperty("K2_Int_Recursive", displayName, SOTypes.SoType.YesNo, "System.Boolean", true);
        }

        public static Property NewNameProp(string displayName)
        {
            return NewProperty("K2_Int_NewName", displayName, SOTypes.SoType.Text, "System.String", true);
        }

        public static Property DestinationSiteUrlProp(string displayName)
        {
            return NewProperty("K2_Int_DestinationSiteUrl", displayName, SOTypes.SoType.Text, "System.String", true);
        }

        public static Property DestinationListTitleProp(string displayName)
        {
            return NewProperty("K2_Int_DestinationListTitle", displayName, SOTypes.SoType.Text, "System.String", true);
        }

        public static Property DestinationFolderPathProp(string displayName)
        {
            return NewProperty("K2_Int_DestinationFolderPath", displayName, SOTypes.SoType.Text, "System.String", true);
        }

        public static Property FileLocationProp(string displayName)
        {
            return NewProperty("K2_Int_FileLocation", displayName, SOTypes.SoType.Text, "System.String", true);
        }

        public static Property RetainCheckoutProp(string displayName)
        {
            return NewProperty("RetainCheckout", displayName, SOTypes.SoType.YesNo, "System.Boolean", false);
        }

        public static Property OverwriteOrNewVersionProp(string displayName)
        {
            // The property name ends in OverwriteOrUpdateVersion, not the method's wording, so
            // lookups with GetPropertyValue must use that name.
            return NewProperty("K2_Int_OverwriteOrUpdateVersion", displayName, SOTypes.SoType.YesNo, "System.Boolean", true);
        }

        public static Property OverwriteMinorVersionProp(string displayName)
        {
            return NewProperty("OverwriteMinorVersion", displayName, SOTypes.SoType.YesNo, "System.Boolean", false);
        }

        public static Property IgnoreIfExistProp(string displayName)
        {
            return NewProperty("IgnoreIfExist", displayName, SOTypes.SoType.YesNo, "System.Boolean", false);
        }

        public static Property OverwriteExistingFileProp(string displayName)
        {
            // The property is named plain "Overwrite", so code reading it back must look up that
            // name, not one based on the method name.
            return NewProperty("Overwrite", displayName, SOTypes.SoType.YesNo, "System.Boolean", false);
        }

        public static Property VersionCommentsProp(string displayName)
        {
            return NewProperty("K2_Int_VersionComments", displayName, SOTypes.SoType.Text, "System.String", true);
        }

        public static Property CheckOutDocumentProp(string displayName)
        {
            return NewProperty("K2_Int_CheckOutDocument", displayName, SOTypes.SoType.YesNo, "System.Boolean", true);
        }

        #endregion Method Parameters
    }
}
