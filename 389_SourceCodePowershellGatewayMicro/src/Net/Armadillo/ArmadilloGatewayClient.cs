/*
 * Holds one gateway client aimed at the Armadillo base URI, with a certificate thumbprint set
 * once, and uses it to create, read, update and delete a per-environment config and to ping the
 * service. Each call builds its URI from the shared base through the query builder, turns any
 * request object into UTF-8 JSON, sends it, and deserializes the reply into a config response.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Armadillo
{
	using System;
	using System.Net.Http;
	using System.Web;
	using Newtonsoft.Json;

	public class ArmadilloGatewayClient
	{
		/// <summary>
		/// Created once in the constructor and shared by every call; its BaseUri is the root from
		/// which each query URI is built.
		/// </summary>
		private readonly GatewayClient _gatewayClient;

		/// <summary>
		/// The environment id goes in the JSON body and the request is a POST to the collection
		/// URI. Update instead puts the id in the URI and sends PATCH.
		/// </summary>
		public BasicConfigResponse CreatePearlConfig(Guid environmentId, string badgerUri, string badgerApiVersion, string apimKey)
		{
			Uri query = ArmadilloQueryBuilder.Config.BuildPearlConfigQuery(_gatewayClient.BaseUri);
			var content = new StringContent(JsonConvert.SerializeObject(new CreateConfigRequest(environmentId, badgerUri, badgerApiVersion, apimKey)), System.Text.Encoding.UTF8, "application/json");

			return JsonConvert.DeserializeObject<BasicConfigResponse>(_gatewayClient.ExecutePostOrPatchOrPutQuery(query, content, HttpVerb.POST));
		}

		public void DeletePearlConfig(Guid environmentId)
		{
			Uri query = ArmadilloQueryBuilder.Config.BuildPearlConfigInstanceQuery(_gatewayClient.BaseUri, environmentId);

			_gatewayClient.ExecuteDeleteQuery(query, null, 1500);
		}

		public BasicConfigResponse GetPearlConfig(Guid environmentId)
		{
			Uri query = ArmadilloQueryBuilder.Config.BuildPearlConfigInstanceQuery(_gatewayClient.BaseUri, environmentId);

			return JsonConvert.DeserializeObject<BasicConfigResponse>(_gatewayClient.ExecuteGetQuery(query));
		}

		public BasicConfigResponse UpdatePearlConfig(Guid environmentId, string badgerUri, string badgerApiVersion, string apimKey)
		{
			Uri query = ArmadilloQueryBuilder.Config.BuildPearlConfigInstanceQuery(_gatewayClient.BaseUri, environmentId);
			var content = new StringContent(JsonConvert.SerializeObject(new UpdateConfigRequest(badgerUri, badgerApiVersion, apimKey)), System.Text.Encoding.UTF8, "application/json");

			return JsonConvert.DeserializeObject<BasicConfigResponse>(_gatewayClient.ExecutePostOrPatchOrPutQuery(query, content, HttpVerb.PATCH));
		}



		public ArmadilloGatewayClient(Uri armadilloUri, string certThumbprint)
		{
			_gatewayClient = new GatewayClient(armadilloUri)
			{
				CertThumbprint = certThumbprint,
			};
		}

		/// <summary>
		/// Returns true when the ping GET completes without throwing. An HttpException is rethrown
		/// to the caller, and error gets no value. Any other exception becomes false, with its
		/// message in error.
		/// </summary>
		public bool ValidateArmadillo(out string error)
		{
			try
			{
				Uri query = ArmadilloQueryBuilder.Health.BuildArmadilloPingUri(_gatewayClient.BaseUri);

				_gatewayClient.ExecuteGetQuery(query);
				error = null;
				return true;
			}
			catch (HttpException)
			{
				throw;
			}
			catch (Exception e)
			{
				error = e.Message;
				return false;
			}
		}
	}
}
