using Newtonsoft.Json;
using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.Attributes;

namespace SourceCode.Models.Scim
{
    /// <summary>
    /// User Name Represents a user's real name.
    /// </summary>
    [JsonObject("name")]
    public class ScimUserName
    {

        /// <summary>
        /// Matches the name given in the JsonObject attribute on this class. It is private, so no
        /// code outside this class can read it.
        /// </summary>
        private const string ElementName = "name";
        /// <summary>
        /// Gets or sets the user's first name and last name Formatted: The full name, including all middle names, titles, and suffixes as appropriate, formatted for display (e.g. Ms. Barbara J Jensen, III).
        /// </summary>
        /// <value>The user's named, formatted and adapted for display to the user. </value>
        [JsonProperty(Order = 10, PropertyName = "formatted", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string Formatted { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name of the user.</value>
        [JsonProperty(Order = 20, PropertyName = "givenName", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, Description = "givenName")]
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name of the user (sometimes called 'surname').</value>
        [JsonProperty(Order = 30, PropertyName = "familyName", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, Description = "familyName")]
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the middle name(s) of the user
        /// </summary>
        /// <value>The middle name(s) of the user</value>
        /// <example>Jane</example>
        [JsonProperty(Order = 40, PropertyName = "middleName", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string MiddleName { get; set; }

        /// <summary>
        /// Gets or sets the honorific prefix(es) of the user - these will be inserted after the formatted name and usually (but not always) with a ',' 
        /// </summary>
        /// <value>The honorific prefix(es) of the user</value>
        /// <example>Ms.</example>
        [JsonProperty(Order = 50, PropertyName = "honorificPrefix", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string Prefix { get; set; }

        /// <summary>
        /// Gets or sets the honorific suffix(es) of the user - these will be inserted after the formatted name and usually with a ','
        /// </summary>
        /// <value>The honorific suffix(es) of the user</value>
        /// <example>III</example>
        [JsonProperty(Order = 60, PropertyName = "honorificSuffix", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string Suffix { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScimUserName"/> class.
        /// </summary>
        [JsonConstructor]
        public ScimUserName()
        {
        }
    }
}
