using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using SourceCode.Configuration.Client.Extensions;
using SourceCode.Configuration.Client.Factories;
using SourceCode.Configuration.Client.Helpers;
using SourceCode.Configuration.Client.Interfaces;
using SourceCode.Configuration.Client.Models;

namespace SourceCode.Configuration.Client
{
    /// <summary>
    /// Configuration client for managing configuration and environment based features.
    /// </summary>
    public sealed class ConfigurationClient : IConfigurationClient
    {
        /// <summary>
        /// Request factory for building request messages
        /// </summary>
        private readonly RequestFactory _requestFactory;

        /// <summary>
        /// REST client used to send request messages.
        /// </summary>
        private readonly IRestClient _restClient;

        /// <summary>
        /// Creates an instance if the client.
        /// </summary>
        /// <param name="client">Rest client to use for requests.</param>
        /// <param name="environmentId">GUID of the current environment.</param>
        internal ConfigurationClient(IRestClient client, Guid environmentId)
        {
            // The client keeps this REST client for its whole lifetime; every request in this
            // class goes through it, carrying whatever certificate it was built with.
            _restClient = client;
            // Every request built by this factory carries the literal "1.0" and the environment
            // GUID in its default string form, so all calls from one client target a single
            // environment.
            _requestFactory = new RequestFactory("1.0", environmentId.ToString());
        }

        /// <summary>
        /// Creates an instance of the client by the service URI.
        /// </summary>
        public static ConfigurationClient Create(Uri serviceEndpoint, Guid environmentId)
        {
            // Load cert from store instead of file
            var cert = CertificateHelper.GetLocalEnvironmentOwnerCertificate();

            // forward call
            return Create(serviceEndpoint, environmentId, cert);
        }

        /// <summary>
        /// Creates an instance of the client using a certificate file and password to access the service.
        /// </summary>
        public static ConfigurationClient Create(Uri serviceEndpoint, Guid environmentId, string certFile, string certPassword)
        {
            // create cert from file instead of loading from store
            var cert = CertificateHelper.LoadCertificateFromFile(certFile, certPassword);

            // forward call
            return Create(serviceEndpoint, environmentId, cert);
        }

        /// <summary>
        /// Creates an instance of the client using an X509 Certificate to access the service.
        /// </summary>
        public static ConfigurationClient Create(Uri serviceEndpoint, Guid environmentId, X509Certificate2 authCertificate)
        {
            // make sure the security protocol used for the service is configured
            ConfigureSecurityProtocol();

            // These checks run only after ConfigureSecurityProtocol has already changed the
            // process-wide protocol setting, so a call that throws here still leaves that global
            // change in place.
            if (serviceEndpoint == null)
                throw new ArgumentException("serviceEndpoint");

            // Guid.Empty is rejected because the id is sent with every request; an all-zero id
            // could never pick out a real environment.
            if (environmentId == default(Guid))
                throw new ArgumentException("environmentId cannot be a default GUID.", nameof(environmentId));

            if (authCertificate == null)
                throw new ArgumentException("authCertificate");

            // A relative URI is refused here because the REST client needs a full scheme and host
            // to build request URLs from the base string.
            if (!serviceEndpoint.IsAbsoluteUri)
                throw new ArgumentException("Parameter serviceEndpoint should be an absolute URI.", nameof(serviceEndpoint));

            var restClient = new RestClient(serviceEndpoint.ToString().TrimEnd('/')) {
                ClientCertificates = new X509CertificateCollection(new[] { authCertificate })
            };

            // The certificate is attached once, to the REST client, so every call made by this
            // instance presents the same client certificate.
            return new ConfigurationClient(restClient, environmentId);
        }

        /// <summary>
        /// Ensures protocol is configured for service level access.
        /// </summary>
        public static void ConfigureSecurityProtocol()
        {
            // ServicePointManager.SecurityProtocol is static, so this changes TLS settings for
            // every HTTP connection in the process, not just this client. The
            // "SecurityProtocolType" app setting is read as the enum's integer value. A missing or
            // non-numeric value falls back to SystemDefault, leaving the operating system to
            // choose. Any integer that parses is cast without range checking.
            if (Int32.TryParse(ConfigurationManager.AppSettings[@"SecurityProtocolType"], out var result))
                ServicePointManager.SecurityProtocol = (SecurityProtocolType)result;
            else
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
        }

        #region Client API Implementation

        #region Features

        /// <summary>
        /// Returns a list of all features by status.
        /// </summary>
        public IEnumerable<FeatureResponse> GetFeatures() => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<IEnumerable<FeatureResponse>>(_requestFactory.CreateGetFeaturesRequest(), CancellationToken.None));

        /// <summary>
        /// Asynchronously returns a list of all features by status.
        /// </summary>
        public Task<IEnumerable<FeatureResponse>> GetFeaturesAsync(CancellationToken cancellationToken) => _restClient.ExecuteAndEnsure<IEnumerable<FeatureResponse>>(_requestFactory.CreateGetFeaturesRequest(), cancellationToken);

        /// <summary>
        /// Retrieves a feature by its name.
        /// </summary>
        /// <param name="featureName">Name of the feature to retrieve.</param>
        public FeatureState GetFeatureState(string featureName) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<FeatureState>(_requestFactory.CreateGetFeatureStateRequest(featureName), CancellationToken.None));

        /// <summary>
        /// Retrieves a feature by its name.
        /// </summary>
        /// <param name="featureName">Name of the feature to retrieve.</param>
        public Task<FeatureState> GetFeatureStateAsync(string featureName, CancellationToken cancelToken) => _restClient.ExecuteAndEnsure<FeatureState>(_requestFactory.CreateGetFeatureStateRequest(featureName), cancelToken);

        /// <summary>
        /// Changes the status of the feature state.
        /// </summary>
        /// <param name="featureName">Feature name for state to edit.</param>
        ///  <param name="featureState">Feature state to set.</param>
        public void UpdateFeatureState(string featureName, FeatureState featureState) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure(_requestFactory.CreateUpdateFeatureStateRequest(featureName, featureState), CancellationToken.None));

        /// <summary>
        /// Changes the status of the feature state.
        /// </summary>
        /// <param name="featureName">Feature name for state to edit.</param>
        /// <param name="featureState">Feature state to set.</param>
        public Task UpdateFeatureStateAsync(string featureName, FeatureState featureState, CancellationToken cancelToken) => _restClient.ExecuteAndEnsure(_requestFactory.CreateUpdateFeatureStateRequest(featureName, featureState), cancelToken);

        /// <summary>
        /// Registers a feature flag with the service. THIS IS A SECURED METHOD. ONLY PLATFORM ADMIN HAS ACCESS TO IT.
        /// </summary>
        /// <param name="featureName">Unique feature name.</param>
        /// <param name="displayName">Display name for the feature.</param>
        /// <param name="description">Description for the feature.</param>
        /// <param name="isActive">True if active, otherwise false.</param>
        public void RegisterFeature(string featureName, string displayName, string description, bool isActive)
        {
            // The blocking and asynchronous RegisterFeature overloads build the same request body;
            // keep their field mappings in step when the model changes.
            var newFeature = new FeatureRequest {
                FeatureName = featureName,
                DisplayName = displayName,
                Description = description,
                IsActive = isActive
            };

            // The blocking form runs the async call on the default thread pool and waits for it,
            // so it does not capture a caller's synchronization context. It cannot be cancelled.
            AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure(_requestFactory.CreatePostFeatureRequest(newFeature), CancellationToken.None));
        }

        /// <summary>
        /// Asynchronously register a feature flag with the service. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        /// <param name="featureName">Unique feature name.</param>
        /// <param name="displayName">Display name for the feature.</param>
        /// <param name="description">Description for the feature.</param>
        /// <param name="isActive">True if active, otherwise false.</param>
        public Task RegisterFeatureAsync(string featureName, string displayName, string description, bool isActive, CancellationToken cancellationToken)
        {
            // Same body as the blocking overload, but the caller's token is passed through so the
            // request can be cancelled.
            var feature = new FeatureRequest {
                FeatureName = featureName,
                DisplayName = displayName,
                Description = description,
                IsActive = isActive
            };

            // The task is returned without awaiting, so argument errors from the factory surface
            // when this method is called, while HTTP failures surface when the task is awaited.
            return _restClient.ExecuteAndEnsure(_requestFactory.CreatePostFeatureRequest(feature), cancellationToken);
        }

        /// <summary>
        /// Removes a feature configuration. THIS IS A SECURED METHOD. ONLY PLATFORM ADMIN HAS ACCESS TO IT.
        /// </summary>
        /// <param name="featureName">Feature to remove.</param>
        public void UnregisterFeature(string featureName) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure(_requestFactory.CreateDeleteFeatureRequest(featureName), CancellationToken.None));

        /// <summary>
        /// Removes a feature configuration. THIS IS A SECURED METHOD. ONLY PLATFORM ADMIN HAS ACCESS TO IT.
        /// </summary>
        public Task UnregisterFeatureAsync(string featureName, CancellationToken cancellationToken) => _restClient.ExecuteAndEnsure(_requestFactory.CreateDeleteFeatureRequest(featureName), cancellationToken);

        #endregion

        #region Services

        /// <summary>
        /// Retrieves a service by type and instance id.
        /// </summary>
        /// <param name="serviceTypeId">Service Type Id (Portal, SmartBox, CALRELIO)</param>
        /// <param name="serviceId">Service Id (instance Id)</param>
        public Service GetService(string serviceTypeId, int serviceId) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<Service>(_requestFactory.CreateGetServiceRequest(serviceTypeId, serviceId), CancellationToken.None));

        /// <summary>
        /// Retrieves a service by type and instance id.
        /// </summary>
        /// <param name="serviceTypeId">Service Type Id (Portal, SmartBox, CALRELIO)</param>
        /// <param name="serviceId">Service Id (instance Id)</param>
        public Task<Service> GetServiceAsync(string serviceTypeId, int serviceId, CancellationToken cancelToken = default) => _restClient.ExecuteAndEnsure<Service>(_requestFactory.CreateGetServiceRequest(serviceTypeId, serviceId), cancelToken);

        /// <summary>
        /// Retrieves all services registered with the service. If a type name is provided, it will ask specifically for that type only.
        /// </summary>
        /// <param name="serviceTypeId">Service type name (Portal, SmartBox, CALRELIO)</param>
        /// <returns>List of service objects.</returns>
        public IEnumerable<Service> GetServices(string serviceTypeId) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<IEnumerable<Service>>(_requestFactory.CreateGetServicesRequest(serviceTypeId), CancellationToken.None));

        /// <summary>
        /// Retrieves all services registered with the service. If a type name is provided, it will ask specifically for that type only.
        /// </summary>
        /// <param name="serviceTypeId">Service type name (Portal, SmartBox, CALRELIO)</param>
        /// <returns>List of service objects.</returns>
        public Task<IEnumerable<Service>> GetServicesAsync(string serviceTypeId, CancellationToken cancellationToken = default) => _restClient.ExecuteAndEnsure<IEnumerable<Service>>(_requestFactory.CreateGetServicesRequest(serviceTypeId), cancellationToken);

        /// <summary>
        /// Sends a status update. Used by services to update their availability status.
        /// </summary>
        /// <param name="serviceTypeId">Service Type (Portal, SmartBox, CALRELIO)</param>
        /// <param name="serviceId">Service Id</param>
        /// <param name="status">New state of the service.</param>
        public void UpdateServiceStatus(string serviceTypeId, int serviceId, ServiceState status) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure(_requestFactory.CreateUpdateServiceStatusRequest(serviceTypeId, serviceId, status), CancellationToken.None));

        /// <summary>
        /// Sends a status update. Used by services to update their availability status.
        /// </summary>
        /// <param name="serviceTypeId">Service Type (Portal, SmartBox, CALRELIO)</param>
        /// <param name="serviceId">Service Id</param>
        /// <param name="status">New state of the service.</param>
        public Task UpdateServiceStatusAsync(string serviceTypeId, int serviceId, ServiceState status, CancellationToken cancelToken = default) => _restClient.ExecuteAndEnsure(_requestFactory.CreateUpdateServiceStatusRequest(serviceTypeId,serviceId, status), cancelToken);

        /// <summary>
        /// Registers a new service with the service.
        /// </summary>
        /// <param name="serviceTypeId">Service Type Id</param>
        /// <param name="serviceRequest">New Service request.</param>
        public Task<Service> RegisterServiceAsync(string serviceTypeId, ServiceRequest serviceRequest, CancellationToken cancellationToken = default) => _restClient.ExecuteAndEnsure<Service>(_requestFactory.CreateAddServiceRequest(serviceTypeId, serviceRequest), cancellationToken);

        /// <summary>
        /// Registers a new service with the service.
        /// </summary>
        /// <param name="serviceTypeId">Service Type Id</param>
        /// <param name="serviceRequest">New Service request.</param>
        public Service RegisterService(string serviceTypeId, ServiceRequest serviceRequest, CancellationToken cancellationToken = default) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<Service>(_requestFactory.CreateAddServiceRequest(serviceTypeId, serviceRequest), cancellationToken));

        #endregion

        #region Service Type

        /// <summary>
        /// Registers a new service type. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        /// <param name="serviceTypeRequest">Service type request object.</param>
        public ServiceType AddServiceType(ServiceTypeRequest serviceTypeRequest) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<ServiceType>(_requestFactory.CreateAddServiceTypesRequest(serviceTypeRequest), CancellationToken.None));

        /// <summary>
        /// Registers a new service type. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        /// <param name="serviceTypeRequest">Service type request object.</param>
        public Task<ServiceType> AddServiceTypeAsync(ServiceTypeRequest serviceTypeRequest, CancellationToken cancellationToken = default) => _restClient.ExecuteAndEnsure<ServiceType>(_requestFactory.CreateAddServiceTypesRequest(serviceTypeRequest), cancellationToken);

        /// <summary>
        /// Retrieves a service type.
        /// </summary>
        /// <param name="serviceTypeId">Service type id.</param>
        public ServiceType GetServiceType(string serviceTypeId) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<ServiceType>(_requestFactory.CreateGetServiceTypeRequest(serviceTypeId), CancellationToken.None));

        /// <summary>
        /// Retrieves a service type.
        /// </summary>
        /// <param name="serviceTypeId">Service type id.</param>
        public Task<ServiceType> GetServiceTypeAsync(string serviceTypeId, CancellationToken cancellationToken = default) => _restClient.ExecuteAndEnsure<ServiceType>(_requestFactory.CreateGetServiceTypeRequest(serviceTypeId), cancellationToken);

        /// <summary>
        /// Retrieves a list of all service types.
        /// </summary>
        public IEnumerable<ServiceType> GetServiceTypes() => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<IEnumerable<ServiceType>>(_requestFactory.CreateGetServiceTypesRequest(), CancellationToken.None));

        /// <summary>
        /// Retrieves a list of all service types.
        /// </summary>
        public Task<IEnumerable<ServiceType>> GetServiceTypesAsync(CancellationToken cancellationToken = default) => _restClient.ExecuteAndEnsure<IEnumerable<ServiceType>>(_requestFactory.CreateGetServiceTypesRequest(), cancellationToken);

        /// <summary>
        /// Removes a service type configuration. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        /// <param name="serviceTypeId">Id of the service type to remove.</param>
        public void RemoveServiceType(string serviceTypeId) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure(_requestFactory.CreateRemoveServiceTypesRequest(serviceTypeId), CancellationToken.None));

        /// <summary>
        /// Removes a service type configuration. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        /// <param name="serviceTypeId">Id of the service type to remove.</param>
        public Task RemoveServiceTypeAsync(string serviceTypeId, CancellationToken cancellationToken = default) => _restClient.ExecuteAndEnsure(_requestFactory.CreateRemoveServiceTypesRequest(serviceTypeId), cancellationToken);

        /// <summary>
        /// Updates a service type configuration. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        /// <param name="serviceTypeId">Id of the service type to update.</param>
        /// <param name="serviceTypeRequest">Service type information request object.</param>
        public void UpdateServiceType(string serviceTypeId, ServiceTypeRequest serviceTypeRequest) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure(_requestFactory.CreateUpdateServiceTypesRequest(serviceTypeId, serviceTypeRequest), CancellationToken.None));

        /// <summary>
        /// Updates a service type configuration. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        /// <param name="serviceTypeId">Id of the service type to update.</param>
        /// <param name="serviceTypeRequest">Service type information request object.</param>
        public Task UpdateServiceTypeAsync(string serviceTypeId, ServiceTypeRequest serviceTypeRequest, CancellationToken cancellationToken = default) => _restClient.ExecuteAndEnsure(_requestFactory.CreateUpdateServiceTypesRequest(serviceTypeId, serviceTypeRequest), cancellationToken);

        #endregion

        #region Shard

        /// <summary>
        /// Retrieves the global sharding configuration from the service.
        /// </summary>
        public ShardResponse GetShard() => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<ShardResponse>(_requestFactory.CreateGetShardRequest(), CancellationToken.None));

        /// <summary>
        /// Retrieves the global sharding configuration from the service.
        /// </summary>
        public Task<ShardResponse> GetShardAsync(CancellationToken cancelToken) => _restClient.ExecuteAndEnsure<ShardResponse>(_requestFactory.CreateGetShardRequest(), cancelToken);

        /// <summary>
        /// Deletes the sharding configuration from the service. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        public void DeleteShard() => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure(_requestFactory.CreateDeleteShardRequest(), CancellationToken.None));

        /// <summary>
        /// Deletes the sharding configuration from the service. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        public Task DeleteShardAsync(CancellationToken cancelToken) => _restClient.ExecuteAndEnsure(_requestFactory.CreateDeleteShardRequest(), cancelToken);

        /// <summary>
        /// Sets a new sharding configuration with the service. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        public void UpdateShard(string value) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure(_requestFactory.CreateUpdateShardRequest(value), CancellationToken.None));

        /// <summary>
        /// Sets a new sharding configuration with the service. THIS IS A SECURED METHOD. REQUIRES ELEVATION TO ACCESS IT.
        /// </summary>
        public Task UpdateShardAsync(string value, CancellationToken cancelToken) => _restClient.ExecuteAndEnsure(_requestFactory.CreateUpdateShardRequest(value), cancelToken);

        #endregion

        #region Variables

        /// <summary>
        /// Retrieves a system variable.
        /// </summary>
        public Variable GetVariable(string variableToken) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<Variable>(_requestFactory.CreateGetVariableRequest(variableToken), CancellationToken.None));
        
        /// <summary>
        /// Retrieves a system variable.
        /// </summary>
        public Task<Variable> GetVariableAsync(string variableToken, CancellationToken cancelToken) => _restClient.ExecuteAndEnsure<Variable>(_requestFactory.CreateGetVariableRequest(variableToken), cancelToken);

        /// <summary>
        /// Retrieves a list of system variables.
        /// </summary>
        public IEnumerable<Variable> GetVariables() => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<IEnumerable<Variable>>(_requestFactory.CreateGetVariablesRequest(), CancellationToken.None));

        /// <summary>
        /// Retrieves a list of system variables.
        /// </summary>
        public Task<IEnumerable<Variable>> GetVariablesAsync(CancellationToken cancellationToken) => _restClient.ExecuteAndEnsure<IEnumerable<Variable>>(_requestFactory.CreateGetVariablesRequest(), cancellationToken);

        /// <summary>
        /// Sets a system variable value.
        /// </summary>
        /// <param name="variableToken">Variable token name.</param>
        /// <param name="variableValue">Variable value.</param>
        /// <param name="encrypt">Whether or not the service should encrypt the value being set.</param>
        public void SetVariable(string variableToken, string variableValue, bool encrypt) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<Variable>(_requestFactory.CreateSetVariableRequest(variableToken, variableValue, encrypt), CancellationToken.None));

        /// <summary>
        /// Sets a system variable value.
        /// </summary>
        /// <param name="variableToken">Variable token name.</param>
        /// <param name="variableValue">Variable value.</param>
        /// <param name="encrypt">Whether or not the service should encrypt the value being set.</param>
        public Task SetVariableAsync(string variableToken, string variableValue, bool encrypt, CancellationToken cancelToken) => _restClient.ExecuteAndEnsure<Variable>(_requestFactory.CreateSetVariableRequest(variableToken, variableValue, encrypt), cancelToken);

        /// <summary>
        /// Deletes a variable.
        /// </summary>
        /// <param name="variableToken">Variable token name.</param>
        public void DeleteVariable(string variableToken) => AsyncHelper.RunAsSync(() => _restClient.ExecuteAndEnsure<Variable>(_requestFactory.CreateDeleteVariableRequest(variableToken), CancellationToken.None));

        /// <summary>
        /// Deletes a variable.
        /// </summary>
        /// <param name="variableToken">Variable token name.</param>
        public Task DeleteVariableAsync(string variableToken, CancellationToken cancelToken) => _restClient.ExecuteAndEnsure<Variable>(_requestFactory.CreateDeleteVariableRequest(variableToken), cancelToken);

        #endregion

        #endregion
    }
}
