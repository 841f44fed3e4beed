/*
 * Describes the group service object: the properties it exposes and the methods it offers. The
 * base class receives the group service object definition. The two overrides then fill in the
 * object: AddProperties adds a fixed set of group, user and site-location properties. AddMethods
 * adds whatever a GroupServiceObjectMethodBuilder creates; that builder is made once in the
 * constructor and reused.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Builders
{
    /// <summary>
    /// Group service object builder.
    /// </summary>
    internal class GroupServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// Made in the constructor and used by each AddMethods call on this builder.
        /// </summary>
        private GroupServiceObjectMethodBuilder _groupServiceObjectMethodBuilder;

        internal GroupServiceObjectBuilder(
            IOperationContext executionContext,
            Configuration serviceSettings,
            ILogger logger) : base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.GroupServiceObject)
        {
            _groupServiceObjectMethodBuilder = new GroupServiceObjectMethodBuilder();
        }

        /// <summary>
        /// Overriden to include specific group properties.
        /// </summary>
        /// <param name="serviceObject"></param>
        public override void AddProperties(ServiceObject serviceObject)
        {
            // Id is added on its own, next to InternalGroupId and GroupIds, so the object exposes
            // a general Id as well as the group-specific id properties.
            serviceObject.AddProperty(PropertyDefinitions.Id);

            // Group settings and the current user's rights on the group are each exposed as
            // separate properties, not packed into one value.
            serviceObject.AddProperty(PropertyDefinitions.InternalGroupId);
            serviceObject.AddProperty(PropertyDefinitions.GroupIds);
            serviceObject.AddProperty(PropertyDefinitions.Title);
            serviceObject.AddProperty(PropertyDefinitions.Description);
            serviceObject.AddProperty(PropertyDefinitions.Url);
            serviceObject.AddProperty(PropertyDefinitions.Owner);
            serviceObject.AddProperty(PropertyDefinitions.OwnerTitle);
            serviceObject.AddProperty(PropertyDefinitions.AllowEditMembership);
            serviceObject.AddProperty(PropertyDefinitions.AllowRequestToJoin);
            serviceObject.AddProperty(PropertyDefinitions.AutoAcceptRequestToJoin);
            serviceObject.AddProperty(PropertyDefinitions.CanCurrentUserEditMembership);
            serviceObject.AddProperty(PropertyDefinitions.CanCurrentUserManageGroup);
            serviceObject.AddProperty(PropertyDefinitions.CanCurrentUserViewMembership);
            serviceObject.AddProperty(PropertyDefinitions.OnlyAllowViewMembership);
            serviceObject.AddProperty(PropertyDefinitions.PrincipalType);
            serviceObject.AddProperty(PropertyDefinitions.RequestToJoinLeaveEmailSetting);

            // User fields and InGroup are added to the group object itself, so values about a user
            // are exposed through the same property set as the group fields.
            serviceObject.AddProperty(PropertyDefinitions.UserId);
            serviceObject.AddProperty(PropertyDefinitions.UserEmail);
            serviceObject.AddProperty(PropertyDefinitions.UserTitle);
            serviceObject.AddProperty(PropertyDefinitions.UserLogInName);
            serviceObject.AddProperty(PropertyDefinitions.InGroup);

            // Name and GroupDisplayName are added as well as Title, so the object has more than
            // one property that can label a group.
            serviceObject.AddProperty(PropertyDefinitions.Name);
            serviceObject.AddProperty(PropertyDefinitions.GroupDisplayName);

            // SubSiteRelativeUrl is added beside Url, so a location relative to a subsite can be
            // given as its own property.
            serviceObject.AddProperty(PropertyDefinitions.SubSiteRelativeUrl);
        }

        /// <summary>
        /// Overriden to include specific group methods.
        /// </summary>
        /// <param name="serviceObject"></param>
        public override void AddMethods(ServiceObject serviceObject)
        {
            // The method list comes wholly from the method builder; this class adds no methods of
            // its own.
            var methods = _groupServiceObjectMethodBuilder.Create();

            serviceObject.AddMethods(methods);
        }
    }
}
