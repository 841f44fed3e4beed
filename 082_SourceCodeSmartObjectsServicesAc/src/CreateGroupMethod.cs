/*
 * Describes a create operation for a group. It declares ten input properties, of which only Name
 * is required, and a single DistinguishedName return property. The two constructors differ only in
 * whether custom properties reach SelfDescribingMethod, and the remaining overrides return fresh
 * collections with no method parameters.
 */
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    [XmlRoot("method")]
    public class CreateGroupMethod : SelfDescribingMethod
    {
        public CreateGroupMethod(IEnumerable<Property> customProperties)
            : base(Resources.CreateGroupMethodName, customProperties)
        {
        }

        public CreateGroupMethod()
            : base(Resources.CreateGroupMethodName, null)
        {
        }

        protected override MethodType GetMethodType()
        {
            // Create sets this apart from the Update and Delete operations declared in the same
            // namespace.
            return MethodType.Create;
        }

        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.CreateGroupMethodName,
                Resources.CreateGroupMethodDescription);
        }

        protected override ReturnProperties GetReturnProperties()
        {
            // DistinguishedName is the only value declared as returned, so no other output is
            // declared for callers to read.
            var r = new ReturnProperties();

            r.Add(PropertyFactory.TextProperty("DistinguishedName"));

            return r;
        }

        protected override InputProperties GetInputProperties()
        {
            InputProperties inputProperties = new InputProperties();

            inputProperties.Add(PropertyFactory.TextProperty("Name"));
            inputProperties.Add(PropertyFactory.TextProperty("LegacyName"));
            inputProperties.Add(PropertyFactory.TextProperty("Domain"));
            inputProperties.Add(PropertyFactory.TextProperty("OrganizationalUnit"));
            inputProperties.Add(PropertyFactory.TextProperty("Description"));
            inputProperties.Add(PropertyFactory.TextProperty("ManagedBy"));
            // This is the only yes/no input here; every other input is declared as text, including
            // Scope and Type.
            inputProperties.Add(PropertyFactory.YesNoProperty("ManagerCanUpdateMembershipList"));
            inputProperties.Add(PropertyFactory.TextProperty("Scope"));
            inputProperties.Add(PropertyFactory.TextProperty("Type"));
            inputProperties.Add(PropertyFactory.TextProperty("Email"));

            return inputProperties;
        }

        protected override MethodParameters GetMethodParameters()
        {
            return new MethodParameters();
        }

        protected override RequiredProperties GetRequiredProperties()
        {
            RequiredProperties requiredProperties = new RequiredProperties();

            // Name alone is required, so the other nine inputs, such as Domain or Email, may be
            // left out.
            requiredProperties.Add(PropertyFactory.TextProperty("Name"));

            return requiredProperties;
        }
    }
}
