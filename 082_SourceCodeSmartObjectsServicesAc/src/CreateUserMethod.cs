/*
 * Describes the create operation for a directory user account as a SmartObject service method: its
 * type, its metadata, one text return value, a long list of typed input properties and the two
 * inputs that must be supplied. The base class constructor calls each override below once and
 * stores what it returns, so every description is built when the object is constructed. Custom
 * properties passed to the constructor are stored by the base class before these overrides run,
 * and they are added after the built-in inputs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    /// <summary>
    /// When XmlSerializer writes this type as the root object, the element is named method rather
    /// than after the class.
    /// </summary>
    [XmlRoot("method")]
    public class CreateUserMethod : SelfDescribingMethod
    {
        /// <summary>
        /// Takes extra properties to expose beyond the built-in set; the base constructor stores
        /// them before it builds the input list, and turns null into an empty sequence.
        /// </summary>
        public CreateUserMethod(IEnumerable<Property> customProperties)
            : base(Resources.CreateUserMethodName, customProperties){}

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one passes null, so the
        /// method exposes only the built-in inputs and no custom ones.
        /// </summary>
        public CreateUserMethod()
            : base(Resources.CreateUserMethodName, null) {}

        /// <summary>
        /// The base constructor copies this value into Type, marking the method as a create
        /// operation.
        /// </summary>
        protected override MethodType GetMethodType()
        {
            return MethodType.Create;
        }

        /// <summary>
        /// Name and description both come from resource strings, so the name in the metadata
        /// matches the Name that the base constructor sets from the same resource.
        /// </summary>
        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.CreateUserMethodName, Resources.CreateUserMethodDescription);
        }

        /// <summary>
        /// A single text value named DistinguishedName is the only output of the create call.
        /// </summary>
        protected override ReturnProperties GetReturnProperties()
        {
            var properties = new ReturnProperties();
            properties.Add(SmartObjectProperties.PropertyFactory.TextProperty("DistinguishedName"));
            return properties;
        }

        /// <summary>
        /// Built-in inputs come first and custom properties follow, so a custom property never
        /// shifts the position of a built-in entry; no name check is made here, so a custom
        /// property with a built-in name is passed to Add as well.
        /// </summary>
        protected override InputProperties GetInputProperties()
        {
            // Most entries are text. The three password flags and AccountDisabled are yes/no,
            // AccountExpirationDate is a date-time, and LogonWorkstations and the Other lists take
            // multiple values. OrganizationalUnit appears here but not in the update method's
            // list.
            var props = new InputProperties
                            {
                                SmartObjectProperties.PropertyFactory.TextProperty("Name"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Password"),
                                SmartObjectProperties.PropertyFactory.TextProperty("DisplayName"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Email"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Description"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Domain"),
                                SmartObjectProperties.PropertyFactory.TextProperty("OrganizationalUnit"),
                                SmartObjectProperties.PropertyFactory.TextProperty("TelephoneNumber"),
                                SmartObjectProperties.PropertyFactory.TextProperty("StreetAddress"),
                                SmartObjectProperties.PropertyFactory.TextProperty("City"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Country"),
                                SmartObjectProperties.PropertyFactory.TextProperty("State"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Office"),
                                SmartObjectProperties.PropertyFactory.TextProperty("FirstName"),
                                SmartObjectProperties.PropertyFactory.TextProperty("LastName"),
                                SmartObjectProperties.PropertyFactory.TextProperty("ZipCode", "Postal / Zip Code"),
                                SmartObjectProperties.PropertyFactory.YesNoProperty("ChangePasswordAtLogon", "User must change password at logon"),
                                SmartObjectProperties.PropertyFactory.YesNoProperty("CannotChangePassword", "User cannot change password"),
                                SmartObjectProperties.PropertyFactory.YesNoProperty("PasswordNeverExpires", "Password never expires"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Company"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Department"),
                                SmartObjectProperties.PropertyFactory.TextProperty("FaxNumber"),
                                SmartObjectProperties.PropertyFactory.TextProperty("HomePhone"),
                                SmartObjectProperties.PropertyFactory.TextProperty("IPPhone", "IP Phone"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Title"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Manager"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Mobile"),
                                SmartObjectProperties.PropertyFactory.TextProperty("HomePage"),
                                SmartObjectProperties.PropertyFactory.DateTimeProperty("AccountExpirationDate"),
                                SmartObjectProperties.PropertyFactory.YesNoProperty("AccountDisabled"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Assistant"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Comment"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Division"),
                                SmartObjectProperties.PropertyFactory.TextProperty("EmployeeId"),
                                SmartObjectProperties.PropertyFactory.TextProperty("GenerationalSuffix"),
                                SmartObjectProperties.PropertyFactory.TextProperty("HomeAddress"),
                                SmartObjectProperties.PropertyFactory.TextProperty("HomeDrive"),
                                SmartObjectProperties.PropertyFactory.TextProperty("HomeDirectory"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Initials"),
                                SmartObjectProperties.PropertyFactory.TextProperty("InternationalISDNNumber"),
                                SmartObjectProperties.PropertyFactory.TextProperty("UserPrincipalName"),
                                SmartObjectProperties.PropertyFactory.MultipleValueProperty("LogonWorkstations"),
                                SmartObjectProperties.PropertyFactory.TextProperty("MiddleName"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Notes"),
                                SmartObjectProperties.PropertyFactory.MultipleValueProperty("OtherEmailAddresses"),
                                SmartObjectProperties.PropertyFactory.MultipleValueProperty("OtherFaxNumbers"),
                                SmartObjectProperties.PropertyFactory.MultipleValueProperty("OtherHomePhoneNumbers"),
                                SmartObjectProperties.PropertyFactory.MultipleValueProperty("OtherIPPhoneNumbers"),
                                SmartObjectProperties.PropertyFactory.MultipleValueProperty("OtherMobileNumbers"),
                                SmartObjectProperties.PropertyFactory.MultipleValueProperty("OtherPagerNumbers"),
                                SmartObjectProperties.PropertyFactory.MultipleValueProperty("OtherPhoneNumbers"),
                                SmartObjectProperties.PropertyFactory.MultipleValueProperty("OtherWebPageAddresses"),
                                SmartObjectProperties.PropertyFactory.TextProperty("PagerNumber"),
                                SmartObjectProperties.PropertyFactory.TextProperty("PostOfficeBox"),
                                SmartObjectProperties.PropertyFactory.TextProperty("ProfilePath"),
                                SmartObjectProperties.PropertyFactory.TextProperty("ScriptPath"),
                                SmartObjectProperties.PropertyFactory.TextProperty("TelexNumber")
                            };
            // CustomProperties cannot be null here, because the base constructor assigns it,
            // replacing null with an empty list, before it calls this method. Example: with two
            // custom properties, they become entries 58 and 59 after the 57 built-in ones.
            foreach (var customProperty in CustomProperties)
                props.Add(customProperty);

            return props;
        }

        /// <summary>
        /// The method takes no parameters beyond its input properties; an empty collection is
        /// returned rather than null.
        /// </summary>
        protected override MethodParameters GetMethodParameters()
        {
            return new MethodParameters();
        }

        /// <summary>
        /// Name and Password are the only inputs required for creation; they are new property
        /// objects whose names match the Name and Password entries in the input list.
        /// </summary>
        protected override RequiredProperties GetRequiredProperties()
        {
            return new RequiredProperties
                       {
                           SmartObjectProperties.PropertyFactory.TextProperty("Name"),
                           SmartObjectProperties.PropertyFactory.TextProperty("Password")
                       };
        }
    }
}
