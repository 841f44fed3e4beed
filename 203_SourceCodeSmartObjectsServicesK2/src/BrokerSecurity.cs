namespace SourceCode.SmartObjects.Services.K2Management
{
    using System;
    using System.Linq;
    using System.Reflection;

    using SourceCode.SmartObjects.Services.Endpoints.Common;
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
    using SourceCode.SmartObjects.Services.K2Management.Attributes;
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using SourceCode.SmartObjects.Services.K2Management.Workflow.Management;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// Security management class to answer basic security queries.
    /// </summary>
    internal static class BrokerSecurity
    {
        #region Methods

        /// <summary>
        /// Determines whether the specified method (and DeclaringType) is authorized for the current install type.
        /// </summary>
        /// <param name="method">The method info.</param>
        /// <returns>
        ///   <c>true</c> if the specified method is authorized for the current install type; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsInstallTypeAuthorized(MethodInfo method)
        {
            // First check if we have an explicit exclusion on the type itself.
            var typeExclusion = method.DeclaringType.GetCustomAttributes(typeof(ExcludedInstallTypeAttribute), true).OfType<ExcludedInstallTypeAttribute>().FirstOrDefault();
            // The type-level exclusion is checked first, and one match excludes every method of
            // the type whatever the method's own attribute says. Inherited attributes count, and
            // only the first one found is consulted.
            if (typeExclusion != null)
            {
                // The method is explicitly excluded if it is part of a type with an explicit exclusion on it for the current install type.
                if (typeExclusion.ExcludedInstallTypes.Contains(K2ManagementServerBase.InstallType))
                {
                    return false;
                }
            }

            // Then let's check if we have an explicit exclusion on the method itself.
            var methodExclusion = method.GetCustomAttributes(typeof(ExcludedInstallTypeAttribute), true).OfType<ExcludedInstallTypeAttribute>().FirstOrDefault();
            // A method without the attribute has no restriction at this level. Only the first
            // attribute found is used.
            if (methodExclusion != null)
            {
                // The method is excluded if it has the attribute with an explicit exclusion on it for the current install type.
                if (methodExclusion.ExcludedInstallTypes.Contains(K2ManagementServerBase.InstallType))
                {
                    return false;
                }
            }

            // Allow by default: with no exclusion on the type or the method, every install type
            // passes.
            return true;
        }

        /// <summary>
        /// Determines whether the specified broker is authorized for the specified method.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="broker">The broker.</param>
        /// <returns>
        ///   <c>true</c> if the specified broker is authorized for the specified method; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsUserAuthorized(Method method, MethodInfo methodInfo, BrokerBase broker)
        {
            // Order matters: the three admin permissions pass before any attribute is read, so
            // they are allowed even on methods with no access attribute. Everyone-type endpoint
            // methods come next, and only then does the method's access attribute decide.
            broker.ThrowIfNull("broker");
            method.ThrowIfNull("method");
            methodInfo.ThrowIfNull("methodInfo");

            // If WorkflowService user has sufficient rights
            if (broker.ManagementSitePermission == ManagementSitePermission.ServerAdmin ||
                broker.ManagementSitePermission == ManagementSitePermission.SecurityAdmin ||
                broker.ManagementSitePermission == ManagementSitePermission.SecurityWorkflowAdmin)
            {
                return true;
            }

            // Since the end user has not access, see if the method is designed for everyone.
            if (method.GetEndpointMethodType() == EndpointMethodType.Everyone)
            {
                return true;
            }

            // Then, let's get the authorize attribute attached to the method (if any)
            var accessMethodAttribute = methodInfo.GetAccessMethodAttribute(broker.BrokerType);

            // Without an access attribute on the method, access is denied
            if (accessMethodAttribute == null)
            {
                return false;
            }

            switch (accessMethodAttribute.AuthorizationInfo)
            {
                case AuthorizationInfo.ServerAdmin:
                    return broker.ManagementSitePermission == ManagementSitePermission.ServerAdmin;

                case AuthorizationInfo.WorkflowAdmin:
                    return broker.ManagementSitePermission == ManagementSitePermission.ServerAdmin ||
                        broker.ManagementSitePermission == ManagementSitePermission.WorkflowAdmin;

                case AuthorizationInfo.Everyone:
                    return true;

                // Self-service case: allowed only when the method's OOF user array names the
                // caller.
                case AuthorizationInfo.ModifySelfIdentifiedByOOFUserArray:
                    return IsUserAuthorizedOnOOFUserArray(method, methodInfo, broker.UserName);

                // Self-service case: allowed only when the method's FQN property equals the
                // caller's user name.
                case AuthorizationInfo.ModifySelfIdentifiedByFQN:
                    return IsUserAuthorizedOnFQNProperty(method, methodInfo, broker.UserName);

                case AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess:
                    return broker.CheckUserHasAccessAndSTSIRights();
            }

            // Any AuthorizationInfo value not handled above is denied.
            return false;
        }

        /// <summary>
        /// Determines whether a user is authorized on a operation identified with the ModifySelfIdentifiedByFQNAttribute.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        ///   <c>true</c> if [is user authorized on FQN property] [the specified method]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsUserAuthorizedOnFQNProperty(Method method, MethodInfo methodInfo, string userName)
        {
            // A blank caller name throws rather than returning false.
            userName.ThrowIfNullOrWhiteSpace("userName");

            // If not identified in the given data, then the user is not privileged
            var fqn = methodInfo.GetValue<ModifySelfFQNAttribute>(method) as string;
            return userName.Equals(fqn, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Determines whether a user is authorized on a operation identified with the ModifySelfIdentifiedByOOFUserArrayAttribute.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        ///   <c>true</c> if [is user authorized on oof user array] [the specified method]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsUserAuthorizedOnOOFUserArray(Method method, MethodInfo methodInfo, string userName)
        {
            userName.ThrowIfNullOrWhiteSpace("userName");

            // If not identified in the given data, then the user is not privileged
            var users = methodInfo.GetValue<ModifySelfOOFUserArrayAttribute>(method) as OOFUser[];

            // The array must hold exactly one entry. An empty array, or one with several users, is
            // denied even if the caller is among them.
            return users != null && users.Length == 1 && userName.Equals(users?.SingleOrDefault()?.FQN, StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion
    }
}
