using System;
using System.Collections.Generic;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// This interface provides the public contract to allow users to work programmatically with the framework.
    /// </summary>
    /// <remarks>
    /// Used for Framework implementation. This interface or the Framework is not supported for unassisted development.<br/>
    /// Please use the HostServer object (within the HostServer namespace) to interact with the Framework
    /// </remarks>
    public interface IFramework
    {
        /// <summary>
        /// Starts the host server.
        /// </summary>
        void StartHostServer();

        /// <summary>
        /// Starts the host server.  Assumes it is running as a Windows Service.
        /// </summary>
        void StartHostServerAsService();

        /// <summary>
        /// Stops the host server.
        /// </summary>
        void StopHostServer();

        /// <summary>
        /// Enrolls the type into the Framework.<br/>
        /// Essentially this performs exactly the same as adding the assembly.type name into the object config file.
        /// </summary>
        /// <param name="hostableType">The Type that needs enrolling.</param>
        void EnrollHostableType(Type hostableType);

        /// <summary>
        /// Determines whether the specified hosted type name is hosted.
        /// </summary>
        /// <param name="hostedTypeName">Name of the hosted type.</param>
        /// <returns>
        /// 	<c>true</c> if the specified hosted type name is hosted; otherwise, <c>false</c>.
        /// </returns>
        bool IsTypeHosted(string hostedTypeName);
        /// <summary>
        /// Takes a hosted server type name, not a hosted type name. It sits alongside
        /// GetExternalMarshalHostServer and GetExternalMarshalPort, which take the same argument.
        /// </summary>
        bool IsTypeHostedExternal(string hostedServerTypeName);

        ///<summary>
        ///Returns a type given a hosted type name.
        ///</summary>
        ///<param name="hostedTypeName">Name of the hosted type.</param>
        Type GetHostedType(string hostedTypeName);

        /// <summary>
        /// Lists the hosted types.
        /// </summary>
        /// <param name="interfaceName">Name of the interface.</param>
        /// <returns>A string array containing hosted types.</returns>
        string[] ListHostedTypes(string interfaceName);

        /// <summary>
        /// Lists the hosted types.
        /// </summary>
        /// <returns>A string array containing hosted types.</returns>
        string[] ListHostedTypes();

        /// <summary>
        /// Enrolls the hostable type instance.
        /// </summary>
        /// <param name="hostableTypeInstance">The hostable type instance.</param>
        void EnrollHostableTypeInstance(IHostableType hostableTypeInstance);

        /// <summary>
        /// Enrolls the authentication provider.
        /// </summary>
        /// <param name="authenticationProvider">The authentication provider.</param>
        /// <param name="hostedTypeInstanceName">Name of the hosted type instance.</param>
        void EnrollAuthenticationProvider(string authenticationProvider, string hostedTypeInstanceName);

        /// <summary>
        /// Enrolls the role provider.
        /// </summary>
        /// <param name="roleProvider">The role provider.</param>
        /// <param name="hostedTypeInstanceName">Name of the hosted type instance.</param>
        void EnrollRoleProvider(string roleProvider, string hostedTypeInstanceName);

        /// <summary>
        /// Group providers are addressed by security label plus provider name, so one label can
        /// carry several. Authentication and role providers take only a label.
        /// </summary>
        void EnrollGroupProvider(string securityLabelName, string providerName, string hostedTypeInstanceName);

        /// <summary>
        /// Gets the service marshalling context.
        /// </summary>
        /// <returns>An <see cref="IServiceMarshalling"/> object.</returns>
        IServiceMarshalling GetServiceMarshallingContext();

        /// <summary>
        /// Gets the server marshalling context.
        /// </summary>
        /// <returns>An <see cref="IServerMarshaling"/> object.</returns>
        IServerMarshaling GetServerMarshallingContext();

        /// <summary>
        /// Gets the session manager context.
        /// </summary>
        /// <returns>An <see cref="ISessionManager"/> object.</returns>
        ISessionManager GetSessionManagerContext();

        /// <summary>
        /// Returns the load-balanced server manager, alongside the other Get...Context accessors.
        /// </summary>
        ILoadBalancedServerManager GetLoadBalancedServerManagerContext();

        /// <summary>
        /// Adds a hosted service.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="instance">The instance.</param>
        void AddHostedService(Type type, object instance);

        /// <summary>
        /// Gets a hosted service given the hosted service type name.
        /// </summary>
        /// <param name="hostedServiceTypeName">Name of the hosted service.</param>
        object GetHostedService(string hostedServiceTypeName);

        /// <summary>
        /// Gets a singleton hosted server given the type.
        /// </summary>
        /// <param name="type">Type of the singleton to get.</param>
        object GetHostedService(Type type);

        /// <summary>
        /// Determines whether the specified hosted service type name is service hosted.
        /// </summary>
        /// <param name="hostedServiceTypeName">Name of the hosted service type.</param>
        /// <returns>
        /// 	<c>true</c> if the specified hosted service type name is hosted; otherwise, <c>false</c>.
        /// </returns>
        bool IsServiceHosted(string hostedServiceTypeName);

        /// <summary>
        /// Lists the hosted services.
        /// </summary>
        /// <returns>A string array containing all services.</returns>
        string[] ListHostedServices();

        /// <summary>
        /// Gets the hosted type status.
        /// </summary>
        /// <param name="hostedTypeName">Name of the hosted type.</param>
        HostedTypeStatus GetHostedTypeStatus(string hostedTypeName);

        /// <summary>
        /// Adds the hosted server dependency.
        /// </summary>
        /// <param name="hostedServerTypeName">Name of the hosted server type.</param>
        /// <param name="dependsOn">The depends on.</param>
        void AddHostedServerDependency(string hostedServerTypeName, List<string> dependsOn);

        /// <summary>
        /// Gets a singleton hosted server given the hostedServerTypeName.
        /// </summary>
        /// <param name="hostedServerTypeName">Name of the hosted server type.</param>
        object GetHostedSingletonServer(string hostedServerTypeName);

        /// <summary>
        /// Determines whether the specified hosted server type name is hosted.
        /// </summary>
        /// <param name="hostedServerTypeName">Name of the hosted server type.</param>
        /// <returns>
        /// 	<c>true</c> if the specified hosted server type name is hosted; otherwise, <c>false</c>.
        /// </returns>
        bool IsSingletonServerHosted(string hostedServerTypeName);

        /// <summary>
        /// Lists the hosted singleton servers.
        /// </summary>
        /// <returns></returns>
        string[] ListHostedSingletonServers();

        /// <summary>
        /// Gets an OAuthToken extension.
        /// </summary>
        /// <param name="oAuthExtensionName">Name of the OAuthToken extension.</param>
        object GetOAuthExtension(string oAuthExtensionName);

        /// <summary>
        /// Determines whether the specified OAuthToken extension name is hosted.
        /// </summary>
        /// <param name="oAuthExtensionName">Name of the OAuthToken extension.</param>
        /// <returns>
        /// 	<c>true</c> if the specified OAuthToken extension name is hosted; otherwise, <c>false</c>.
        /// </returns>
        bool IsOAuthExtensionHosted(string oAuthExtensionName);

        /// <summary>
        /// Returns the list of loaded OAuthToken extensions.
        /// </summary>
        /// <returns>List of OAuthToken extension names</returns>
        string[] ListOAuthExtensions();

        /// <summary>
        /// Host name used to marshal calls for the given hosted server type. GetExternalMarshalPort
        /// gives the matching port.
        /// </summary>
        string GetExternalMarshalHostServer(string hostedServerTypeName);
        int GetExternalMarshalPort(string hostedServerTypeName);
        /// <summary>
        /// Same question that IConfigurationManager.IsRunningAsService answers.
        /// </summary>
        bool IsRunningAsService();
        void ReconnectDB();
        /// <summary>
        /// Takes object rather than IHostableType, so the compiler does not restrict which instance
        /// is passed.
        /// </summary>
        void SetHostableTypeDBConnection(object hostableTypeInstance);
        void SubscribeHostableTypeEvents(object hostableTypeInstance);
        ISecurityManager GetSecurityManagerContext();
        /// <summary>
        /// Lists provider types. The next two list security labels that have an authentication or
        /// role provider.
        /// </summary>
        string[] ListAllSecurityProviders();
        string[] ListAllAuthenticationProviderLabels();
        string[] ListAllRoleProviderLabels();
        /// <summary>
        /// Providers are added as untyped objects under a name, and the matching Remove methods
        /// take only that name.
        /// </summary>
        void AddAuthenticationProvider(string authProvider, object authInstance);
        void AddRoleProvider(string roleProvider, object roleInstance);
        /// <summary>
        /// Group providers take the label and provider name pair here and in every other
        /// group-provider member.
        /// </summary>
        void AddGroupProvider(string securityLabelName, string providerName, object groupInstance);
        void RemoveAuthenticationProvider(string authProvider);
        void RemoveRoleProvider(string roleProvider);
        void RemoveGroupProvider(string securityLabelName, string providerName);
        /// <summary>
        /// Removes every group provider registered for the label. RemoveGroupProvider removes a
        /// single one.
        /// </summary>
        void RemoveGroupProviders(string securityLabelName);
        bool IsProviderHosted(string securityProviderTypeName);
        bool IsAuthProviderHosted(string securityLabelName);
        bool IsRoleProviderHosted(string securityLabelName);
        bool IsGroupProviderHosted(string securityLabelName, string providerName);
        /// <summary>
        /// Each Get...Context lookup takes the same key as its Is...Hosted check.
        /// </summary>
        IHostableSecurityProvider GetSecurityProviderContext(string providerTypeName);
        IAuthenticationProvider GetAuthenticationProviderContext(string securityLabelName);
        IRoleProvider GetRoleProviderContext(string securityLabelName);
        IGroupProvider GetGroupProviderContext(string securityLabelName, string providerName);
        /// <summary>
        /// The same arguments as IAuthenticationProvider.AuthenticateUser, plus providerType to
        /// choose the provider.
        /// </summary>
        bool AuthenticateUser(string providerType, string userName, string password, string extraData);
        IConfigurationManager GetConfigurationManagerContext();
        string GetAssemblyExecutionPath();
        /// <summary>
        /// Both timeouts are plain ints.
        /// </summary>
        int GetSessionTimeout();
        int GetSessionDisconnectTimeout();
        string GetHostServerConnectionString();
        int GetServerDownTimeout();
        ILicenseManager GetLicenseManagerContext();
        int GetPort();
        /// <summary>
        /// Mirrors IConfigurationManager.UseFips.
        /// </summary>
        bool GetFips();
        string GetApplicationDomain();
        bool UseAssemblyRegistration();
        /// <summary>
        /// enabledOnly narrows the result. The tokens come back as strings for the given assembly
        /// name.
        /// </summary>
        List<string> GetAssemblyRegistrationPublicKeyToken(string assemblyName, bool enabledOnly);
    }
}
