/*
 * Builds a RestSharp request for each configuration API operation from the templates in
 * RouteConstants. A factory is bound to one API version and one environment, and GetBaseRequest
 * fills those two tokens on every request. Each Create method then picks a route and HTTP method
 * and fills the remaining tokens, query parameters or JSON body. Requests are only built here, not
 * sent.
 */
using SourceCode.Configuration.Client.Models;
using RestSharp;

namespace SourceCode.Configuration.Client.Factories
{
    public class RequestFactory
    {
        /// <summary>
        /// These fields are public and writable. GetBaseRequest reads them on each call, so a
        /// change affects only requests built afterwards.
        /// </summary>
        public string TargetVersion, EnvironmentId;
        public RequestFactory(
            string targetVersion,
            string environmentId)
        {
            TargetVersion = targetVersion;
            EnvironmentId = environmentId;
        }

        /// <summary>
        /// The segment names must match the templates' braced text exactly, constraint included:
        /// version:apiVersion fills {version:apiVersion}. Every route the Create methods use
        /// contains both tokens. Example: a TargetVersion of 1.0 turns the prefix into api/v1.0.
        /// The method defaults to GET.
        /// </summary>
        public RestRequest GetBaseRequest(
            string path,
            Method method = Method.GET)
        {
            var request = new RestRequest(path, method);
            request.AddUrlSegment("version:apiVersion", TargetVersion);
            request.AddUrlSegment("environmentId:guid", EnvironmentId);
            return request;
        }

        /// <summary>
        /// Both the feature name and the new state go into the path of this PUT. The enum is passed
        /// as an object, so its string form fills {status:enabled}. For example, feature Beta
        /// targets .../features/Beta/status/ followed by that text.
        /// </summary>
        public RestRequest CreateUpdateFeatureStateRequest(string featureName, FeatureState featureState)
        {
            var request = GetBaseRequest(Constants.RouteConstants.FeatureStatus.Update, Method.PUT);
            request.AddUrlSegment(Constants.RouteConstants.Feature.Segment, featureName);
            request.AddUrlSegment(Constants.RouteConstants.FeatureStatus.Segment, featureState);
            return request;
        }

        public RestRequest CreateGetFeaturesRequest()
        {
            return GetBaseRequest(Constants.RouteConstants.Feature.All);
        }

        public RestRequest CreateGetFeatureStateRequest(string featureName)
        {
            var request = GetBaseRequest(Constants.RouteConstants.FeatureStatus.Route);
            request.AddUrlSegment(Constants.RouteConstants.Feature.Segment, featureName);
            return request;
        }

        /// <summary>
        /// Only this builder sets Content-Type explicitly before AddJsonBody serializes the
        /// FeatureRequest. Feature.All has no feature token, so the name travels only in the body.
        /// </summary>
        public RestRequest CreatePostFeatureRequest(FeatureRequest newFeature)
        {
            var request = GetBaseRequest(Constants.RouteConstants.Feature.All, Method.POST);
            request.AddHeader(Constants.HttpConstants.ContentType, Constants.HttpConstants.ApplicationJson);
            request.AddJsonBody(newFeature);
            return request;
        }

        public RestRequest CreateDeleteFeatureRequest(string featureName)
        {
            var request = GetBaseRequest(Constants.RouteConstants.Feature.One, Method.DELETE);
            request.AddUrlSegment(Constants.RouteConstants.Feature.Segment, featureName);
            return request;
        }

        /// <summary>
        /// serviceTypeId is substituted as given, so a GUID string like those in
        /// ServiceTypeConstants goes straight into the path.
        /// </summary>
        public RestRequest CreateGetServicesRequest(string serviceTypeId)
        {
            var request = GetBaseRequest(Constants.RouteConstants.Service.All);
            request.AddUrlSegment(Constants.RouteConstants.ServiceType.Segment, serviceTypeId);
            return request;
        }

        /// <summary>
        /// The int serviceId is substituted as text; 42 yields .../services/42.
        /// </summary>
        public RestRequest CreateGetServiceRequest(string serviceTypeId, int serviceId)
        {
            var request = GetBaseRequest(Constants.RouteConstants.Service.One);
            request.AddUrlSegment(Constants.RouteConstants.ServiceType.Segment, serviceTypeId);
            request.AddUrlSegment(Constants.RouteConstants.Service.Segment, serviceId);
            return request;
        }

        public RestRequest CreateAddServiceRequest(string serviceTypeId, ServiceRequest serviceRequest)
        {
            var request = GetBaseRequest(Constants.RouteConstants.Service.All, Method.POST);
            request.AddUrlSegment(Constants.RouteConstants.ServiceType.Segment, serviceTypeId);
            request.AddJsonBody(serviceRequest);

            return request;
        }

        /// <summary>
        /// Three tokens follow the base pair: service type, service id, and the new status, which
        /// fills {status:serviceState}.
        /// </summary>
        public RestRequest CreateUpdateServiceStatusRequest(string serviceTypeId, int serviceId, ServiceState status)
        {
            var request = GetBaseRequest(Constants.RouteConstants.ServiceStatus.Route, Method.PUT);
            request.AddUrlSegment(Constants.RouteConstants.ServiceType.Segment, serviceTypeId);
            request.AddUrlSegment(Constants.RouteConstants.Service.Segment, serviceId);
            request.AddUrlSegment(Constants.RouteConstants.ServiceStatus.Segment, status);
            return request;
        }

        /// <summary>
        /// Update and remove share ServiceType.One and differ only in method and body. Add uses
        /// ServiceType.All, which has no service type token.
        /// </summary>
        public RestRequest CreateUpdateServiceTypesRequest(string serviceTypeId, ServiceTypeRequest newType)
        {
            var request = GetBaseRequest(Constants.RouteConstants.ServiceType.One, Method.PUT);
            request.AddUrlSegment(Constants.RouteConstants.ServiceType.Segment, serviceTypeId);
            request.AddJsonBody(newType);
            return request;
        }

        public RestRequest CreateRemoveServiceTypesRequest(string serviceTypeId)
        {
            var request = GetBaseRequest(Constants.RouteConstants.ServiceType.One, Method.DELETE);
            request.AddUrlSegment(Constants.RouteConstants.ServiceType.Segment, serviceTypeId);
            return request;
        }

        public RestRequest CreateAddServiceTypesRequest(ServiceTypeRequest newType)
        {
            var request = GetBaseRequest(Constants.RouteConstants.ServiceType.All, Method.POST);
            request.AddJsonBody(newType);
            return request;
        }

        public RestRequest CreateGetServiceTypeRequest(string serviceTypeId)
        {
            var request = GetBaseRequest(Constants.RouteConstants.ServiceType.One);
            request.AddUrlSegment(Constants.RouteConstants.ServiceType.Segment, serviceTypeId);
            return request;
        }

        public RestRequest CreateGetServiceTypesRequest()
        {
            return GetBaseRequest(Constants.RouteConstants.ServiceType.All);
        }

        /// <summary>
        /// Shard requests need no token of their own. Shard.One reuses {environmentId:guid}, which
        /// GetBaseRequest already fills, so the shard addressed is the factory's environment. This
        /// builder is internal and typed as IRestRequest.
        /// </summary>
        internal IRestRequest CreateGetShardRequest()
        {
            return GetBaseRequest(Constants.RouteConstants.Shard.One);
        }

        public RestRequest CreateDeleteShardRequest()
        {
            return GetBaseRequest(Constants.RouteConstants.Shard.One, Method.DELETE);
        }

        /// <summary>
        /// The new value travels as the query parameter named value, for example ?value=abc, not in
        /// a body.
        /// </summary>
        public RestRequest CreateUpdateShardRequest(string value)
        {
            var request = GetBaseRequest(Constants.RouteConstants.Shard.One, Method.PUT);
            request.AddQueryParameter(Constants.RouteConstants.Shard.ValueId, value);
            return request;
        }

        /// <summary>
        /// Reads go through the node-scoped path, which contains this machine's name as captured
        /// when RouteConstants.Variable was initialised.
        /// </summary>
        public RestRequest CreateGetVariablesRequest()
        {
            return GetBaseRequest(Constants.RouteConstants.Variable.All);
        }

        public RestRequest CreateGetVariableRequest(string variableToken)
        {
            var request = GetBaseRequest(Constants.RouteConstants.Variable.One);
            request.AddUrlSegment(Constants.RouteConstants.Variable.Segment, variableToken);
            return request;
        }

        /// <summary>
        /// Writes use the environment path plus /variables, without the node segment used for
        /// reads. All three inputs are query parameters, and bool.ToString sends encrypt as True or
        /// False. Example: token a, value b and encrypt true give
        /// ?variableToken=a&amp;variableValue=b&amp;encrypt=True.
        /// </summary>
        public RestRequest CreateSetVariableRequest(string variableToken, string variableValue, bool encrypt)
        {
            var request = GetBaseRequest(Constants.RouteConstants.Environment.One + "/variables", Method.PUT);
            request.AddQueryParameter(Constants.RouteConstants.Variable.Id, variableToken);
            request.AddQueryParameter("variableValue", variableValue);
            request.AddQueryParameter("encrypt", encrypt.ToString());
            return request;
        }

        /// <summary>
        /// Addresses the variable by the same variableToken query parameter and the same path as
        /// the set request.
        /// </summary>
        public RestRequest CreateDeleteVariableRequest(string variableToken)
        {
            var request = GetBaseRequest(Constants.RouteConstants.Environment.One + "/variables", Method.DELETE);
            request.AddQueryParameter(Constants.RouteConstants.Variable.Id, variableToken);
            return request;
        }
    }
}
