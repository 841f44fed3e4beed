/*
 * Describes the update operation for an existing directory user account as a SmartObject service
 * method. The base class constructor calls each override below once and stores the results, and
 * custom properties given to the constructor are added after the built-in inputs. Compared with
 * the create method, the input list leaves out OrganizationalUnit, nothing is returned, and only
 * Name is listed as required.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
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
    public class UpdateUserMethod : SelfDescribingMethod
    {
        /// <summary>
        /// Takes extra properties to expose beyond the built-in set; the base constructor stores
        /// them first and turns null into an empty sequence.
        /// </summary>
        public UpdateUserMethod(IEnumerable<Property> customProperties)
            : base(Resources.UpdateUserMethodName, customProperties){}

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; passing null gives a method with
        /// only the built-in inputs.
        /// </summary>
        public UpdateUserMethod()
            : base(Resources.UpdateUserMethodName, null) {}

        /// <summary>
        /// The base constructor copies this value into Type, marking the method as an update
        /// operation.
        /// </summary>
        protected override MethodType GetMethodType()
        {
            return MethodType.Update;
        }

        /// <summary>
        /// The name and description come from resource strings, so the metadata name matches the
        /// Name set from the same resource.
        /// </summary>
        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.UpdateUserMethodName, Resources.UpdateUserMethodDescription);
        }

        /// <summary>
        /// An empty collection rather than null is stored, so the update declares no output values.
        /// </summary>
        protected override ReturnProperties GetReturnProperties()
        {
            return new ReturnProperties();
        }

        /// <summary>
        /// There are 56 built-in inputs: the same entries in the same order as in the create
        /// method, minus OrganizationalUnit. Custom properties are added after them, and no name
        /// check is made.
        /// </summary>
        protected override InputProperties GetInputProperties()
        {
            // Text is the default type. The three password flags and AccountDisabled are yes/no,
            // AccountExpirationDate is a date-time, and LogonWorkstations and the Other lists take
            // multiple values.
            var props = new InputProperties
                            {
                                SmartObjectProperties.PropertyFactory.TextProperty("Name"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Password"),
                                SmartObjectProperties.PropertyFactory.TextProperty("DisplayName"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Email"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Description"),
                                SmartObjectProperties.PropertyFactory.TextProperty("Domain"),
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
            // replacing null with an empty list, before it calls this method. Example: a single
            // custom property becomes entry 57, after the 56 built-in ones.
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
        /// Only Name is required. Unlike the create method, Password is not listed here, so an
        /// update call does not have to supply it.
        /// </summary>
        protected override RequiredProperties GetRequiredProperties()
        {
            return new RequiredProperties
                       {
                           SmartObjectProperties.PropertyFactory.TextProperty("Name")
                       };
        }
    }
}
