/*
 * Describes an update operation that takes a group name and a multi-value Members list, the same
 * inputs as the add-members operation. It declares no return values and no method parameters. Each
 * property-list override builds its collection anew.
 */
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    [XmlRoot("method")]
    public class RemoveMembersFromGroupMethod : SelfDescribingMethod
    {
        /// <summary>
        /// There is only a parameterless constructor, so the base class receives null and this
        /// class has no way to forward custom properties.
        /// </summary>
        public RemoveMembersFromGroupMethod()
            : base(Resources.RemoveMembersFromGroupMethodName, null)
        {
        }

        protected override MethodType GetMethodType()
        {
            return MethodType.Update;
        }

        protected override MetaData GetMetaData()
        {
            return new MetaData(Resources.RemoveMembersFromGroupMethodName,
                Resources.RemoveMembersFromGroupMethodDescription);
        }

        protected override ReturnProperties GetReturnProperties()
        {
            return new ReturnProperties();
        }

        protected override InputProperties GetInputProperties()
        {
            var i = new InputProperties();

            i.Add(PropertyFactory.TextProperty("Name"));
            // The description asks for semicolon-separated entries, each naming a user or a group.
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

            // Both inputs are required, matching the input list one for one, so change the two
            // lists together.
            i.Add(PropertyFactory.TextProperty("Name"));
            i.Add(PropertyFactory.MultipleValueProperty("Members", "A semicolon delimited list of Users or Groups"));

            return i;
        }
    }
}
