/*
 * Holds the full tenant record returned by GetTenantAsync, CreateTenantAsync and
 * UpdateTenantAsync. The tenant's subscriptions are nested as DetailSubscriptionResponse items.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    [JsonObject(Id = "DetailTenantResponse")]
    public sealed class DetailTenantResponse
    {
        private const string ElementName = "DetailTenantResponse";

        /// <summary>
        /// The id is read as a Guid here, unlike BasicTenantResponse's string Id.
        /// </summary>
        [JsonProperty(PropertyName = "Id", Order = 0)]
        public Guid Id { get; private set; }

        [JsonProperty(PropertyName = "Name", Order = 1)]
        public string Name { get; private set; }

        [JsonProperty(PropertyName = "PrimaryContact", Order = 2)]
        public string PrimaryContact { get; private set; }

        /// <summary>
        /// When reading, Json.NET fills this IList with a List&lt;DetailSubscriptionResponse&gt;.
        /// If the JSON has no Subscriptions key, it stays null, not empty.
        /// </summary>
        [JsonProperty(PropertyName = "Subscriptions", Order= 3)]
        public IList<DetailSubscriptionResponse> Subscriptions { get; private set; }

        public DetailTenantResponse() { } //to support deserialization

        /// <summary>
        /// The constructor stores the given list itself, so later changes to that list show
        /// through.
        /// </summary>
        internal DetailTenantResponse(Guid id, string name, string primaryContact, IList<DetailSubscriptionResponse> subscriptions)
        {
            Id = id;
            Name = name;
            PrimaryContact = primaryContact;
            Subscriptions = subscriptions;
        }
    }
}
