/*
 * Builds the pieces of SmartObject service methods and reads typed values back out of property and
 * parameter collections at run time. DefineMethod assembles a Method from metadata and property
 * lists. The Assign* helpers add one property at a time. The many *Prop factories all route
 * through NewProperty, which fixes a property's system name, display name, SoType, .NET type name
 * and an optional internal-use service flag. The GetPropertyValue and GetMethodParameterValue
 * overloads share one pattern: take the first item whose name matches, fall back to the caller's
 * default when it is missing, null or the literal "scnull", and otherwise convert the text. The
 * class keeps no state beyond constants, so calls can come in any order.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
    public static class ServiceObjectHelper
    {
        internal const string AssignmentOperator = " = ";

        /// <summary>
        /// Service property keys, all lower case except INTERNALUSE. LookupDisplayColumn uses
        /// TYPEASSTRING as a dictionary key, so changing a key's text changes which entry a reader
        /// of that key finds.
        /// </summary>
        public const string HIDDEN = "hidden";
        public const string SEALED = "sealed";
        public const string INTERNALNAME = "internalname";
        public const string DEFAULTVALUE = "defaultvalue";
        public const string DESCRIPTION = "description";
        public const string READONLY = "readonly";
        public const string REQUIRED = "required";
        public const string TYPEASSTRING = "typeasstring";
        public const string LOOKUPPARENTFIELD = "lookupparentfield";
        public const string LOOKUPFIELD = "lookupfield";
        public const string LOOKUPLIST = "lookuplist";
        public const string ASSOCIATIONPROPNAME = "associationpropname";
        public const string PRIMARYFIELDID = "primaryfieldid";
        public const string ISRELATIONSHIP = "isrelationship";
        public const string ISDEPENDENTLOOKUP = "isdependentlookup";
        public const string SERVICEDEFINED = "servicedefined";
        public const string SEARCHNAME = "searchname";
        public const string HASSOURCEFIELD = "hassourcefield";
        public const string TERMSTOREID = "termstoreid";
        public const string TERMSETID = "termsetid";
        public const string RELATEDFIELDINTERNALNAME = "relatedfieldinternalname";
        public const string ENTITYPROPERTYNAME = "entitypropertyname";
        public const string INTERNALUSE = "InternalUse";

        /// <summary>
        /// Every member has an explicit number, so adding a member elsewhere does not shift
        /// existing values; a new member needs a number not already used.
        /// </summary>
        public enum DescribeType
        {
            Full = 0,
            Empty = 1,
            PartialManagement = 2,
            PartialContent = 3,
            Taxonomy = 4,
            Normal = 5,
            Default = 6,
            None = 7,
            Content = 8,
            ByField = 9,
            BySiteOrRootWeb = 10,
            ByList = 11,
            DescribeManagementExecutables = 12,
            DescribeDataExecutables = 13
        }

        public const string SPSETTINGSLISTTITLE = "CALRELIO Settings";
        public const string SPTRACKINGLISTTITLE = "CALRELIO Tracking";
        public const string SPK2SERVERTRACKINGLISTTITLE = "K2S Tracking";

        /// <summary>
        /// More lower-case service property keys, following the same convention as the block above.
        /// </summary>
        public const string CALCULATEDFIELDTYPEASSTRING = "calculatedfieldtypeasstring";
        public const string VALIDATIONFORMULA = "validationformula";
        public const string VALIDATIONMESSAGE = "validationmessage";

        /// <summary>
        /// Nothing is added for a null or empty collection, so any list argument may be null.
        /// Required properties go only into Validation.RequiredProperties, not into
        /// InputProperties. A caller that wants a required value to be an input must also pass it
        /// in inputProperties; AssignRequiredProperty does both in one call.
        /// </summary>
        public static Method DefineMethod(string internalName, string displayName, MethodType type,
            Dictionary<string, object> serviceProperties,
            IEnumerable<Property> requiredProperties, IEnumerable<Property> inputProperties,
            IEnumerable<Property> returnProperties, bool dynamic)
        {
            var method = new Method(internalName);
            method.Type = type;
            method.MetaData.DisplayName = displayName;
            if (serviceProperties != null && serviceProperties.Any())
            {
                // Each key/value pair is copied into the method's ServiceProperties in enumeration
                // order.
                foreach (var p in serviceProperties)
                    method.MetaData.ServiceProperties.Add(p.Key, p.Value);
            }

            // A dynamic method gets an extra SiteUrl method parameter. SiteUrlParameter builds a
            // new instance on each call, so methods never share one parameter object.
            if (dynamic)
            {
                method.MethodParameters.Create(SiteUrlParameter());
            }

            if (requiredProperties != null && requiredProperties.Any())
            {
                foreach (var requiredProperty in requiredProperties)
                    method.Validation.RequiredProperties.Add(requiredProperty);
            }

            if (inputProperties != null && inputProperties.Any())
            {
                foreach (var inputProperty in inputProperties)
                    method.InputProperties.Add(inputProperty);
            }

            if (returnProperties != null && returnProperties.Any())
            {
                foreach (var returnProperty in returnProperties)
                    method.ReturnProperties.Add(returnProperty);
            }

            return method;
        }

      /// <summary>
      /// Matching uses == on the name, which is ordinal and case-sensitive. When names repeat, the
      /// first in enumeration order wins, and null comes back when there is no match. The Where
      /// call throws ArgumentNullException if properties is null, so every overload built on this
      /// method needs a non-null collection.
      /// </summary>
      public static Property GetProperty(string fieldName, IEnumerable<Property> properties)
      {
          var first = properties.Where(prop => prop.Name == fieldName).ToList();
          return first.Any() ? first.First() : null;
      }

      /// <summary>
      /// The value comes back untrimmed. The "scnull" check is case-sensitive, so "SCNULL" is
      /// returned as ordinary text rather than replaced by the default.
      /// </summary>
      public static string GetPropertyValue(string fieldName, IEnumerable<Property> properties, string defaultValue)
      {
          Property property = GetProperty(fieldName, properties);

          if (property == null || property.Value == null) return defaultValue;

          if (property.Value.ToString().Equals("scnull")) return defaultValue;

          return property.Value.ToString();
      }

      /// <summary>
      /// Values are resolved in this order: missing, null or "scnull" gives the default. Then yes/1
      /// and no/0 are matched case-insensitively. Only after that is the text handed to bool
      /// parsing, which accepts true/false in any case. For example, "Yes" gives true, "0" gives
      /// false, "TRUE" gives true, and "maybe" throws ArgumentException.
      /// </summary>
      public static bool GetPropertyValue(string fieldName, IEnumerable<Property> properties, bool defaultValue)
      {
          Property property = GetProperty(fieldName, properties);

          if (property == null || property.Value == null) return defaultValue;

          if (property.Value.ToString().Equals("scnull")) return defaultValue;

          if (property.Value.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) ||
              property.Value.ToString().Equals("1", StringComparison.OrdinalIgnoreCase)) return true;

          if (property.Value.ToString().Equals("no", StringComparison.OrdinalIgnoreCase) ||
              property.Value.ToString().Equals("0", StringComparison.OrdinalIgnoreCase)) return false;

          // TryParse runs first so that bad text produces an ArgumentException naming the
          // property's display name, rather than a bare FormatException from bool.Parse.
          bool gonnaParse;
          if (!bool.TryParse(property.Value.ToString(), out gonnaParse))
              throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources.error_Invalid_Parameter,
                  property.MetaData.DisplayName));

          return bool.Parse(property.Value.ToString());
      }

      /// <summary>
      /// Parsing uses the invariant culture with default integer styles. Surrounding whitespace and
      /// a leading sign are allowed, so " -7 " gives -7. "1,000", "3.5" or a value beyond Int32
      /// range throws FormatException or OverflowException; they never fall back to the default.
      /// </summary>
      public static int GetPropertyValue(string fieldName, IEnumerable<Property> properties, int defaultValue)
      {
          Property property = GetProperty(fieldName, properties);

          if (property == null || property.Value == null) return defaultValue;

          if (property.Value.ToString().Equals("scnull")) return defaultValue;

          return int.Parse(property.Value.ToString(), CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// The Guid constructor accepts the usual textual forms, with or without braces and hyphens.
      /// Any other text throws FormatException instead of returning the default.
      /// </summary>
      public static Guid GetPropertyValue(string fieldName, IEnumerable<Property> properties, Guid defaultValue)
      {
          Property property = GetProperty(fieldName, properties);

          if (property == null || property.Value == null) return defaultValue;

          if (property.Value.ToString().Equals("scnull")) return defaultValue;

          return new Guid(property.Value.ToString());
      }

      /// <summary>
      /// This overload follows its own rules. A cleared property gives an empty string, which lets
      /// callers tell "cleared" apart from "absent", and absent gives null. Other values are
      /// trimmed. There is no "scnull" check, so that literal comes back unchanged.
      /// </summary>
      public static string GetPropertyValue(string fieldName, IEnumerable<Property> properties)
      {
          List<Property> retrievedProperty = properties.Where(p => p.Name == fieldName).ToList();

          if (retrievedProperty.Any())
          {
              Property first = retrievedProperty.First();

              if (first.IsClear)
                  return string.Empty;

              if (first.Value != null)
                  return first.Value.ToString().Trim();
          }

          return null;
      }

      /// <summary>
      /// The value as the typed overload for T reads it.
      /// </summary>
      public static T GetPropertyValue<T>(string fieldName, IEnumerable<Property> properties, T defaultValue = default(T))
      {
          // Dispatch happens on typeof(T), so GetPropertyValue<bool>("X", props) with no "X"
          // returns false (default of bool), and the int version returns 0. Any T other than bool,
          // int or Guid goes through the three-argument string overload, not the trimming
          // two-argument one.
          object value;
          if (typeof(T) == typeof(bool))
              value = GetPropertyValue(fieldName, properties, (bool)(object)defaultValue);
          else if (typeof(T) == typeof(int))
              value = GetPropertyValue(fieldName, properties, (int)(object)defaultValue);
          else if (typeof(T) == typeof(Guid))
              value = GetPropertyValue(fieldName, properties, (Guid)(object)defaultValue);
          else
              value = GetPropertyValue(fieldName, properties, (string)(object)defaultValue);
          // The chosen overload's result is boxed into value and unboxed here; the branch above
          // ensures the boxed type equals T for bool, int and Guid.
          return (T)value;
      }

      /// <summary>
      /// This works like the bool overload but defaults to null and has no TryParse pre-check. Text
      /// such as "maybe" therefore throws FormatException from bool.Parse rather than
      /// ArgumentException.
      /// </summary>
      public static bool? GetNullableBooleanPropertyValue(string fieldName, IEnumerable<Property> properties, bool? defaultValue = null)
      {
          Property property = GetProperty(fieldName, properties);

          if (property == null || property.Value == null) return defaultValue;

          if (property.Value.ToString().Equals("scnull")) return defaultValue;

          if (property.Value.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) ||
              property.Value.ToString().Equals("1", StringComparison.OrdinalIgnoreCase)) return true;

          if (property.Value.ToString().Equals("no", StringComparison.OrdinalIgnoreCase) ||
              property.Value.ToString().Equals("0", StringComparison.OrdinalIgnoreCase)) return false;

          return bool.Parse(property.Value.ToString());
      }

      /// <summary>
      /// A property is returned only when exactly one field's InternalName equals propertyName,
      /// compared ordinally and case-sensitively. No match and duplicate matches both give null.
      /// Nothing is added to any collection here; the caller decides what to do with the result.
      /// </summary>
      public static Property TryAndAddGetPropertyFromSmoSPField(IEnumerable<ISmoSPField> smoSPFields, string propertyName)
      {
          List<ISmoSPField> smoSPFieldsToIterate = smoSPFields.Where(field => field.InternalName.Equals(propertyName)).ToList();

          // Count() < 2 together with Any() means exactly one match; with two fields of the same
          // internal name, neither is used.
          if (smoSPFieldsToIterate.Any() && smoSPFieldsToIterate.Count() < 2)
              return smoSPFieldsToIterate.First().GetProperty();

          return null;
      }

        /// <summary>
        /// The property becomes both a validation requirement and an input, in that order. A null
        /// method or property makes the call a silent no-op instead of an exception.
        /// </summary>
        public static void AssignRequiredProperty(Method method, Property property)
        {
            if(property == null)
                return;

            if(method == null)
                return; 

            method.Validation.RequiredProperties.Add(property);
            method.InputProperties.Add(property);
        }

        /// <summary>
        /// The property becomes an input without a validation requirement; null arguments are
        /// ignored.
        /// </summary>
        public static void AssignNonRequiredProperty(Method method, Property property)
        {
            if (property == null)
                return;

            if (method == null)
                return;

            method.InputProperties.Add(property);
        }

        /// <summary>
        /// Null arguments are ignored. Otherwise the property is appended to the method's return
        /// list.
        /// </summary>
        public static void AssignReturnProperty(Method method, Property property)
        {
            if (property == null)
                return;

            if (method == null)
                return;

            method.ReturnProperties.Add(property);
        }

      /// <summary>
      /// This mirrors the three-argument string GetPropertyValue but reads method parameters. Names
      /// are compared with string.Equals (ordinal, case-sensitive), and the first match wins.
      /// </summary>
      public static string GetMethodParameterValue(string name, MethodParameters methodParams, string defaultValue)
      {
          var parameters = methodParams.Where(param => param.Name.Equals(name)).ToList();
          MethodParameter methodParam = null;

          if (parameters.Any())
              methodParam = parameters.First();

          if (methodParam == null || methodParam.Value == null) return defaultValue;

          if (methodParam.Value.ToString().Equals("scnull")) return defaultValue;

          return methodParam.Value.ToString();
      }

      /// <summary>
      /// The missing, null and "scnull" checks are folded into one condition. Other text is parsed
      /// with the invariant culture and throws on non-numeric or out-of-range input.
      /// </summary>
      public static int GetMethodParameterValue(string name, MethodParameters methodParams, int defaultValue)
      {
          var parameters = methodParams.Where(param => param.Name.Equals(name)).ToList();
          MethodParameter methodParam = null;

          if (parameters.Any())
              methodParam = parameters.First();

          if (methodParam == null || methodParam.Value == null || methodParam.Value.ToString().Equals("scnull")) return defaultValue;

          return int.Parse(methodParam.Value.ToString(), CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Unlike the property overload, only true/false (any case) is accepted here. "yes" or "1"
      /// throws FormatException from bool.Parse.
      /// </summary>
      public static bool GetMethodParameterValue(string name, MethodParameters methodParams, bool defaultValue)
      {
          var parameters = methodParams.Where(param => param.Name.Equals(name)).ToList();
          MethodParameter methodParam = null;

          if (parameters.Any())
              methodParam = parameters.First();

          if (methodParam == null || methodParam.Value == null || methodParam.Value.ToString().Equals("scnull")) return defaultValue;

          return bool.Parse(methodParam.Value.ToString());
      }

        /// <summary>
        /// This is the parameter DefineMethod adds to dynamic methods. Its name is "SiteUrl", and
        /// readers such as GetMethodParameterValue must use that exact, case-sensitive name.
        /// </summary>
        public static MethodParameter SiteUrlParameter()
        {
            return new MethodParameter("SiteUrl")
            {
                MetaData = { DisplayName = Resources.label_SiteUrl },
                Type = "System.String",
                SoType = SoType.Text
            };
        }

        /// <summary>
        /// This is a property rather than a method parameter, under a different name, but it shares
        /// the SiteUrl display label.
        /// </summary>
        public static Property TargetSiteUrlProperty()
        {
            return new Property("TargetSiteUrl")
            {
                MetaData = { DisplayName = Resources.label_SiteUrl },
                Type = "System.String",
                SoType = SoType.Text
            };
        }

        /// <summary>
        /// Precedence runs as follows: a supplied content type's Id wins. Failing that, the
        /// "ContentType" input is used, then the "ContentTypeId" input, and finally an empty
        /// string. For example, with contentType null, ContentType="Invoice" and
        /// ContentTypeId="0x0101", the result is "Invoice". Input values are neither trimmed nor
        /// checked for "scnull".
        /// </summary>
        public static string GetContentTypeNameOrId(ContentType contentType, IEnumerable<Property> inputs)
        {
            string contentYype = string.Empty;

            if (contentType == null)
            {
                var byName = GetProperty("ContentType", inputs);
                // The id input is consulted only when the name input is absent or null. An
                // empty-string name still counts as present and is returned.
                if (byName != null && byName.Value != null)
                {
                    contentYype = byName.Value.ToString();
                }
                else
                {
                    var byId = GetProperty("ContentTypeId", inputs);
                    if (byId != null && byId.Value != null)
                    {
                        contentYype = byId.Value.ToString();
                    }
                }
            }
            else
            {
                contentYype = contentType.Id.ToString();
            }
            return contentYype;
        }

        /// <summary>
        /// Every property factory below comes through here. Type holds the .NET type name as a
        /// string. When internalUse is set, the lower-case key "internaluse" is added to
        /// ServiceProperties with a boxed true, and no entry is added otherwise.
        /// </summary>
        internal static Property NewProperty(string name, string displayName, SoType soType, string type, bool internalUse)
        {
            var property = new Property(name)
            {
                MetaData =
                {
                    DisplayName = displayName
                },
                SoType = soType,
                Type = type
            };

            if (internalUse)
                property.MetaData.ServiceProperties.Add("internaluse", true);

            return property;
        }

        /// <summary>
        /// Each factory fixes the system name, SoType and .NET type, and varies only the display
        /// name. Code that later reads the value by name must use the same literal, since lookups
        /// are case-sensitive.
        /// </summary>
        public static Property RowLimitProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_RowLimit", displayName, SoType.Number, "System.Int32", true);
        }

        public static Property RecursiveProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_Recursive", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property SubSiteRelativeUrlProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_SubSiteRelativeUrl", displayName, SoType.Text, "System.String", true);
        }

        public static Property NewNameProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_NewName", displayName, SoType.Text, "System.String", true);
        }

        public static Property RecycleBinGuidProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_RecycleBinGuid", displayName, SoType.Guid, "System.Guid", true);
        }

        public static Property DestinationSiteUrlProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_DestinationSiteUrl", displayName, SoType.Text, "System.String", true);
        }

        public static Property DestinationListTitleProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_DestinationListTitle", displayName, SoType.Text, "System.String", true);
        }

        public static Property DestinationLibraryTitleProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_DestinationLibraryTitle", displayName, SoType.Text, "System.String", true);
        }

        public static Property DestinationFolderPathProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_DestinationFolderPath", displayName, SoType.Text, "System.String", true);
        }

        public static Property SourceSiteUrlProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_SourceSiteUrl", displayName, SoType.Text, "System.String", true);
        }

        public static Property SourceListTitleProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_SourceListTitle", displayName, SoType.Text, "System.String", true);
        }

        public static Property SourceLibraryTitleProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_SourceLibraryTitle", displayName, SoType.Text, "System.String", true);
        }

        public static Property SourceFolderPathProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_SourceFolderPath", displayName, SoType.Text, "System.String", true);
        }

        public static Property FileLocationProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_FileLocation", displayName, SoType.Text, "System.String", true);
        }

        /// <summary>
        /// This name has no internal prefix and internalUse is false, so the property carries no
        /// "internaluse" service entry.
        /// </summary>
        public static Property RetainCheckoutProp(string displayName)
        {
            return NewProperty("RetainCheckout", displayName, SoType.YesNo, "System.Boolean", false);
        }

        public static Property OverwriteOrNewVersionProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_OverwriteOrUpdateVersion", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property IgnoreConflictsProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_IgnoreConflicts", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property FormsResetVersion(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_FormResetVersion", displayName, SoType.Number, "System.Int32", true);
        }

        /// <summary>
        /// The internal-use flag is passed explicitly and does not follow the name. This prefixed
        /// name is created with internalUse false.
        /// </summary>
        public static Property CheckInMinorVersionProp(string displayName)
        {
            return NewProperty("K2_Int_CheckinMinorVersion", displayName, SoType.YesNo, "System.Boolean", false);
        }

        public static Property OverwriteMinorVersionProp(string displayName)
        {
            return NewProperty("OverwriteMinorVersion", displayName, SoType.YesNo, "System.Boolean", false);
        }

        public static Property IgnoreIfExistProp(string displayName)
        {
            return NewProperty("IgnoreIfExist", displayName, SoType.YesNo, "System.Boolean", false);
        }

        public static Property OverwriteExistingFileProp(string displayName)
        {
            return NewProperty("Overwrite", displayName, SoType.YesNo, "System.Boolean", false);
        }

        public static Property VersionCommentsProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_VersionComments", displayName, SoType.Memo, "System.String", true);
        }

        public static Property CheckOutDocumentProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_CheckOutDocument", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property SiteUrlProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_SiteUrl", displayName, SoType.Text, "System.String", true);
        }

        public static Property SiteTitleProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_SiteTitle", displayName, SoType.Text, "System.String", true);
        }

        public static Property ListIdProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_ListId", displayName, SoType.Guid, "System.Guid", true);
        }

        public static Property ListNameProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_ListName", displayName, SoType.Text, "System.String", true);
        }

        public static Property ListTitleProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_ListTitle", displayName, SoType.Text, "System.String", true);
        }

        public static Property SmartObjectNameProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_SmartObjectSystemName", displayName, SoType.Text, "System.String", true);
        }

        public static Property OverwriteExistingFormsProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_OverwriteExistingForms", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property SourceUrlProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_SourceUrl", displayName, SoType.Text, "System.String", true);
        }

        public static Property NewFormUrlProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_NewFormUrl", displayName, SoType.Text, "System.String", true);
        }

        public static Property EditFormUrlProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_EditFormUrl", displayName, SoType.Text, "System.String", true);
        }

        public static Property DisplayFormUrlProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_DisplayFormUrl", displayName, SoType.Text, "System.String", true);
        }

        public static Property CategoryIdProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_CategoryId", displayName, SoType.Number, "System.Int32", true);
        }

        public static Property IsDefaultProp(string displayName)
        {
            return NewProperty("IsDefault", displayName, SoType.YesNo, "System.Boolean", false);
        }

        public static Property ListContentTypeId(string displayName)
        {
            return NewProperty("ListContentTypeId", displayName, SoType.Text, "System.String", false);
        }

        public static Property ListContentTypeName(string displayName)
        {
            return NewProperty("ListContentTypeName", displayName, SoType.Text, "System.String", false);
        }

        /// <summary>
        /// This one and IgnoreEmptyPayloadProp, PermissionLevel and LookupDisplayColumn also pass
        /// internalUse true, even without the inline marker used elsewhere.
        /// </summary>
        public static Property IgnoreMissingDocumentProp(string displayName)
        {
            return NewProperty("K2_Int_IgnoreMissingDocument", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property IgnoreEmptyPayloadProp(string displayName)
        {
            return NewProperty("K2_Int_IgnoreEmptyPayload", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property ContinueIfCheckedOutProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_ContinueIfCheckedOut", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property DeleteCheckedOutDocumentProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_DeleteCheckedOutDocument", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property UseCheckedInVersionProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_UseCheckedInVersion", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property UseCheckedOutVersionProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_UseCheckedOutVersion", displayName, SoType.YesNo, "System.Boolean", true);
        }

        public static Property IgnoreMissingItemProp(string displayName)
        {
            // internalUse: true
            return NewProperty("K2_Int_IgnoreMissingItem", displayName, SoType.YesNo, "System.Boolean", true);
        }

        /// <summary>
        /// A plain, non-internal text property; its value is not constrained here.
        /// </summary>
        public static Property SharePointTimeZone(string displayName)
        {
            return NewProperty("SharePoint_TimeZone", displayName, SoType.Text, "System.String", false);
        }

        public static Property ListItemId(string displayname)
        {
            // internalUse: true
            return NewProperty("K2_Int_ListItemId", displayname, SoType.Number, "System.Int32", true);
        }

        public static Property UserOrGroup(string displayname)
        {
            // internalUse: true
            return NewProperty("K2_Int_UserAndOrGroup", displayname, SoType.Text, "System.String", true);
        }

        public static Property PermissionLevel(string displayname)
        {
            return NewProperty("K2_Int_PermissionLevel", displayname, SoType.Text, "System.String", true);
        }

        public static Property UserOrGroupDisplay(string displayname)
        {
            // internalUse: true
            return NewProperty("K2_Int_UserAndOrGroupDisplay", displayname, SoType.Text, "System.String", true);
        }

        public static Property PermissionLevelDisplay(string displayname)
        {
            // internalUse: true
            return NewProperty("K2_Int_PermissionLevelDisplay", displayname, SoType.Text, "System.String", true);
        }

        public static Property DocumentId(string displayname)
        {
            // internalUse: true
            return NewProperty("K2_Int_DocumentId", displayname, SoType.Number, "System.Int32", true);
        }

        /// <summary>
        /// The caller supplies the system name. The type service entry is set through the indexer,
        /// so it is written even if the key already exists, instead of throwing as Add could.
        /// </summary>
        public static Property LookupDisplayColumn(string name, string displayname)
        {
            var p = NewProperty(name, displayname, SoType.Text, "System.String", true);
            p.MetaData.ServiceProperties[TYPEASSTRING] = "Text";
            return p;
        }

        /// <summary>
        /// Produces a hash of a schema document that ignores its Modified and Version root
        /// attributes. Two schemas that differ only in those attributes, or in insignificant
        /// whitespace (dropped by Parse), give the same string. The root must carry both
        /// attributes: Attribute returns null when one is missing, and calling Remove on it throws
        /// NullReferenceException.
        /// </summary>
        public static string GetSchemaHashCode(string schema)
        {
            var sch = XDocument.Parse(schema);
            sch.Root.Attribute("Modified").Remove();
            sch.Root.Attribute("Version").Remove();
            // The result comes from string.GetHashCode, which .NET does not promise to keep equal
            // across runtime versions or implementations. It is returned as decimal text, possibly
            // negative, such as "-123456789".
            return sch.ToString().GetHashCode().ToString();
        }
    }
}
