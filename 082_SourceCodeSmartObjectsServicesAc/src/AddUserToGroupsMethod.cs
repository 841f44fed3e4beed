/*
 * Describes an update operation that takes one account name and a multi-value list of groups, with
 * no return values or method parameters. It follows the same shape as the member-list operations,
 * but its multi-value input is named Groups. Each property-list override builds a new collection
 * per call, and the required list matches the input list exactly.
 */
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    [XmlRoot("method")]
    public class AddUserToGroupsMethod : SelfDescribingMethod
    {
        /// <summary>
        /// Forwards the caller's custom properties to the base class. The parameterless constructor
        /// below passes null in their place.
        /// </summary>
        public AddUserToGroupsMethod(IEnumerable<Property> customProperties)
            : base(Resources.AddUserToGroupsMethodName, customProperties)
        {
        }

        public AddUserToGroupsMethod()
            : base(Resources.AddUserToGroupsMethodName, null)
        {
        }

        protected override MethodType GetMethodType()
        {
            return MethodType.Update;
        }

        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.AddUserToGroupsMethodName,
                Resources.AddUserToGroupsMethodDescription);
        }

        protected override ReturnProperties GetReturnProperties()
        {
            return new ReturnProperties();
        }

        protected override InputProperties GetInputProperties()
        {
            var i = new InputProperties();

            i.Add(PropertyFactory.TextProperty("Name"));
            // The description text tells callers to separate entries with semicolons, for example
            // two group names given as one string with a semicolon between them.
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

            i.Add(PropertyFactory.TextProperty("Name"));
            i.Add(PropertyFactory.MultipleValueProperty("Groups", "A semicolon delimited list of Groups"));

            return i;
        }
    }
}
