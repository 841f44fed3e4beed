/*
 * Describes the service object for a SharePoint user/group field. AddProperties adds one property
 * built from the given field, then four shared user properties: id, name, display name and email.
 * AddMethods takes its method list from UserGroupFieldServiceObjectMethodBuilder. The helper
 * objects are created once in the constructor and reused on each call.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Builders
{
    class UserGroupFieldServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// This is the SharePoint field whose definition shapes the field-specific property.
        /// </summary>
        private readonly IK2Field _userGroupField;

        /// <summary>
        /// This creation info is built from the service settings and passed to the property builder
        /// for the field-specific property.
        /// </summary>
        private readonly FieldServicePropertyCreationInfo _userGroupFieldServicePropertyCreationInfo;

        private readonly UserGroupFieldServiceObjectMethodBuilder _userGroupFieldServiceObjectMethodBuilder;

        public UserGroupFieldServiceObjectBuilder(IK2Field userGroupField,
            IOperationContext executionContext, Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition)
            : base(executionContext, serviceSettings, logger, serviceObjectDefinition)
        {
            _userGroupField = userGroupField;

            // Both helpers depend only on the constructor arguments, so later calls to
            // AddProperties and AddMethods reuse them instead of rebuilding them.
            _userGroupFieldServicePropertyCreationInfo = new FieldServicePropertyCreationInfo(serviceSettings);
            _userGroupFieldServiceObjectMethodBuilder = new UserGroupFieldServiceObjectMethodBuilder();
        }

        public override void AddProperties(ServiceObject serviceObject)
        {
            // A new UserFieldServicePropertyBuilder is created on each call, and its single
            // property is added ahead of the shared user properties.
            var property = new UserFieldServicePropertyBuilder(_userGroupField, _userGroupFieldServicePropertyCreationInfo).Create();
            serviceObject.AddProperty(property);

            #region Public User Service Properties

            // These four definitions are the same ones the Search method uses as inputs and
            // returns. They must stay on the object so that the method's properties resolve
            // against it.
            serviceObject.AddProperty(PropertyDefinitions.StringId);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalUserName);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalUserDisplayName);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalUserEmail);

            #endregion
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            // The methods come from the method builder, which currently returns a one-element list
            // with Search.
            IList<Method> methods = _userGroupFieldServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(methods);
        }
    }
}
