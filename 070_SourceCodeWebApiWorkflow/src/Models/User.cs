/*
 * Copies the caller-visible user attributes from an IUser into a serializable response object,
 * with ordered camel-case JSON names.
 */
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Models
{
    using Newtonsoft.Json;

    public class User
    {
        public User(IUser user)
        {
            // With a null source, construction still succeeds but leaves every property null.
            if (user == null) return;

            Username = user.Name;
            FQN = user.FQN;
            Email = user.Email;
            Manager = user.Manager;
            DisplayName = user.DisplayName;
        }

        [JsonProperty(PropertyName = "username", Order = 1)]
        public string Username { get; internal set; }

        [JsonProperty(PropertyName = "fqn", Order = 2)]
        public string FQN { get; internal set; }
        
        [JsonProperty(PropertyName = "email", Order = 3)]
        public string Email { get; internal set; }

        [JsonProperty(PropertyName = "manager", Order = 4)]
        public string Manager { get; internal set; }

        [JsonProperty(PropertyName = "displayName", Order = 5)]
        public string DisplayName { get; internal set; }
    }
}
