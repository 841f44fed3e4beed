/*
 * Describes an update operation on a group, with nine inputs and no return values or method
 * parameters; only Name is required. The input set follows the create-group operation but replaces
 * Domain and OrganizationalUnit with NewName, so neither of those two can be given here. Each
 * property-list override returns a fresh collection, and the two constructors differ only in
 * whether custom properties reach SelfDescribingMethod.
 */
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    [XmlRoot("method")]
    public class UpdateGroupMethod : SelfDescribingMethod
    {
        public UpdateGroupMethod(IEnumerable<Property> customProperties)
            : base(Resources.UpdateGroupMethodName, customProperties)
        {
        }

        public UpdateGroupMethod()
            : base(Resources.UpdateGroupMethodName, null)
        {
        }

        protected override MethodType GetMethodType()
        {
            return MethodType.Update;
        }

        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.UpdateGroupMethodName,
                Resources.UpdateGroupMethodDescription);
        }

        protected override ReturnProperties GetReturnProperties()
        {
            return new ReturnProperties();
        }

        protected override InputProperties GetInputProperties()
        {
            InputProperties inputProperties = new InputProperties();

            // Name is the input listed as required below, while NewName is a separate, optional
            // text input.
            inputProperties.Add(PropertyFactory.TextProperty("Name"));
            inputProperties.Add(PropertyFactory.TextProperty("NewName"));
            inputProperties.Add(PropertyFactory.TextProperty("LegacyName"));
            inputProperties.Add(PropertyFactory.TextProperty("Description"));
            inputProperties.Add(PropertyFactory.TextProperty("ManagedBy"));
            // This is declared as yes/no, the only non-text input in this list.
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

            // Only Name is mandatory, so a call may supply Name plus any subset of the other eight
            // inputs.
            requiredProperties.Add(PropertyFactory.TextProperty("Name"));

            return requiredProperties;
        }
    }
}
