/*
 * Describes a delete operation keyed by a group name, with no return values or method parameters.
 * Its one text input is also its only required property. Each property-list override returns a
 * newly built collection, and the two constructors differ only in passing custom properties or
 * null to SelfDescribingMethod.
 */
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    [XmlRoot("method")]
    public class RemoveGroupMethod : SelfDescribingMethod
    {
        public RemoveGroupMethod(IEnumerable<Property> customProperties)
            : base(Resources.RemoveGroupMethodName, customProperties)
        {
        }

        public RemoveGroupMethod()
            : base(Resources.RemoveGroupMethodName, null)
        {
        }

        protected override MethodType GetMethodType()
        {
            // This is the only operation among these classes declared as Delete; the others are
            // Update or, for group creation, Create.
            return MethodType.Delete;
        }

        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.RemoveGroupMethodName,
                Resources.RemoveGroupMethodDescription);
        }

        protected override ReturnProperties GetReturnProperties()
        {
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

            // The required list duplicates the single input, so a call without Name does not meet
            // the declared requirements.
            i.Add(PropertyFactory.TextProperty("Name"));

            return i;
        }
    }
}
