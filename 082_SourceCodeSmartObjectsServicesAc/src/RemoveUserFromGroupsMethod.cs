/*
 * Describes an update operation that takes an account name and a multi-value Groups list. It is
 * the removal counterpart of the add-to-groups operation, with identical inputs and requirements.
 * No return values or method parameters are declared, and each property-list override returns a
 * newly created collection.
 */
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    [XmlRoot("method")]
    public class RemoveUserFromGroupsMethod : SelfDescribingMethod
    {
        /// <summary>
        /// Forwards custom properties to SelfDescribingMethod; the parameterless constructor passes
        /// null instead.
        /// </summary>
        public RemoveUserFromGroupsMethod(IEnumerable<Property> customProperties)
            : base(Resources.RemoveUserFromGroupsMethodName, customProperties)
        {
        }

        public RemoveUserFromGroupsMethod()
            : base(Resources.RemoveUserFromGroupsMethodName, null)
        {
        }

        protected override MethodType GetMethodType()
        {
            return MethodType.Update;
        }

        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.RemoveUserFromGroupsMethodName,
                Resources.RemoveUserFromGroupsMethodDescription);
        }

        protected override ReturnProperties GetReturnProperties()
        {
            return new ReturnProperties();
        }

        protected override InputProperties GetInputProperties()
        {
            var i = new InputProperties();

            i.Add(PropertyFactory.TextProperty("Name"));
            // Groups is multi-valued, and its description tells callers to separate the group
            // names with semicolons in one value.
            i.Add(PropertyFactory.MultipleValueProperty("Groups", "A semicolon delimited list of Groups"));

            return i;
        }

        protected override MethodParameters GetMethodParameters()
        {
            return new MethodParameters();
        }

        protected override RequiredProperties GetRequiredProperties()
        {
            var i = new RequiredProperties();

            // Both inputs are required, so a call that leaves out either Name or Groups does not
            // satisfy the declared requirements.
            i.Add(PropertyFactory.TextProperty("Name"));
            i.Add(PropertyFactory.MultipleValueProperty("Groups", "A semicolon delimited list of Groups"));

            return i;
        }
    }
}
