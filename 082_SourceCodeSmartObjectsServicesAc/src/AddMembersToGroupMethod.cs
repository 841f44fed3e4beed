/*
 * Describes an update operation that takes a group name and a multi-value list of members, with no
 * return values and no method parameters. The constructor passes the resource name and null custom
 * properties to SelfDescribingMethod. Each property-list override builds and returns a new
 * collection every time it is called.
 */
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    /// <summary>
    /// XmlSerializer uses "method" as the root element name when it serializes this type.
    /// </summary>
    [XmlRoot("method")]
    public class AddMembersToGroupMethod : SelfDescribingMethod
    {
        public AddMembersToGroupMethod()
            : base(Resources.AddMembersToGroupMethodName, null)
        {
        }

        protected override MethodType GetMethodType()
        {
            return MethodType.Update;
        }

        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.AddMembersToGroupMethodName,
                Resources.AddMembersToGroupMethodDescription);
        }

        protected override ReturnProperties GetReturnProperties()
        {
            return new ReturnProperties();
        }

        protected override InputProperties GetInputProperties()
        {
            var i = new InputProperties();

            i.Add(PropertyFactory.TextProperty("Name"));
            i.Add(PropertyFactory.MultipleValueProperty("Members", "A semicolon delimited list of Users or Groups"));

            return i;
        }

        protected override MethodParameters GetMethodParameters()
        {
            return new MethodParameters();
        }

        protected override RequiredProperties GetRequiredProperties()
        {
            var i = new RequiredProperties();

            // The required list repeats both input properties, so a caller must supply Name and
            // Members. If either list changes, keep the two in step.
            i.Add(PropertyFactory.TextProperty("Name"));
            i.Add(PropertyFactory.MultipleValueProperty("Members", "A semicolon delimited list of Users or Groups"));

            return i;
        }
    }
}
