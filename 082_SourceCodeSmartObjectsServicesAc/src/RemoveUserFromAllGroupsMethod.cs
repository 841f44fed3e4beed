/*
 * Describes an update operation that needs only an account name, with no return values and no
 * method parameters. Unlike the per-group removal operation, it takes no Groups input. Each
 * property-list override builds a fresh collection, and the two constructors choose between
 * forwarding custom properties and passing null.
 */
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    [XmlRoot("method")]
    public class RemoveUserFromAllGroupsMethod : SelfDescribingMethod
    {
        /// <summary>
        /// Custom properties passed here reach SelfDescribingMethod; the parameterless form below
        /// passes null instead.
        /// </summary>
        public RemoveUserFromAllGroupsMethod(IEnumerable<Property> customProperties)
            : base(Resources.RemoveUserFromAllGroupsMethodName, customProperties)
        {
        }

        public RemoveUserFromAllGroupsMethod()
            : base(Resources.RemoveUserFromAllGroupsMethodName, null)
        {
        }

        protected override MethodType GetMethodType()
        {
            return MethodType.Update;
        }

        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.RemoveUserFromAllGroupsMethodName,
                Resources.RemoveUserFromAllGroupsMethodDescription);
        }

        protected override ReturnProperties GetReturnProperties()
        {
            // The return collection is left empty, so no output values are declared.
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

            // Name is both the sole input and the sole required property.
            i.Add(PropertyFactory.TextProperty("Name"));

            return i;
        }
    }
}
