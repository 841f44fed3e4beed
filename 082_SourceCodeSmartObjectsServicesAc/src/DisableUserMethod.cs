/*
 * Describes an update operation that takes a single account name, declares no return values and no
 * method parameters, and requires that same name. The two constructors choose between forwarding
 * custom properties and passing null to SelfDescribingMethod. Each property-list override returns
 * a newly built collection.
 */
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    [XmlRoot("method")]
    public class DisableUserMethod : SelfDescribingMethod
    {
        public DisableUserMethod(IEnumerable<Property> customProperties)
            : base(Resources.DisableUserMethodName, customProperties)
        {
        }

        public DisableUserMethod()
            : base(Resources.DisableUserMethodName, null)
        {
        }

        protected override MethodType GetMethodType()
        {
            // It is declared as Update, the same type used by the group membership operations in
            // this namespace.
            return MethodType.Update;
        }

        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.DisableUserMethodName,
                Resources.DisableUserMethodDescription);
        }

        protected override ReturnProperties GetReturnProperties()
        {
            // No properties are added, so nothing is declared as returned.
            return new ReturnProperties();
        }

        protected override InputProperties GetInputProperties()
        {
            var i = new InputProperties();

            i.Add(PropertyFactory.TextProperty("Name"));

            return i;
        }

        protected override MethodParameters GetMethodParameters()
        {
            return new MethodParameters();
        }

        protected override RequiredProperties GetRequiredProperties()
        {
            var i = new RequiredProperties();

            // Name appears in both lists, so it is the one input and it is also mandatory.
            i.Add(PropertyFactory.TextProperty("Name"));

            return i;
        }
    }
}
