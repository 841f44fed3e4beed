using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Enums;
using System.Linq;
using System.Collections.Generic;

namespace SourceCode.Models.Scim
{
    /// <summary>
    /// User Represents a user.
    /// </summary>
    [JsonObject("user")]
    public class ScimUser : ScimResource, SourceCode.Models.Scim.Validation.IValidator
    {
        /// <summary>
        /// The name of the SCIM Json object.
        /// </summary>
        public const string ElementName = "user";
        /// <summary>
        /// The type of resource.
        /// </summary>
        public const string ResourceType = "User";
        /// <summary>
        /// The schema URN for this concrete implementation.
        /// </summary>        
        public const string Urn = "urn:ietf:params:scim:schemas:core:2.0:User";
        
        /// <summary>
        /// Gets the schemas.
        /// </summary>
        /// <value>The schemas.</value>
        public override IList<string> Schemas
        {
            // Builds a new list on every read, so changes a caller makes to the returned list are
            // never kept on the user.
            get
            {
                // The enterprise extension schema is listed only while an EnterpriseUser object is
                // attached, so the schemas in the output always match the extension data that is
                // actually serialized.
                if (this.EnterpriseUser != null)
                {
                    // The core User URN always comes first, and the enterprise extension URN
                    // follows it.
                    return new List<string>
                    {
                        Urn,
                        "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User",
                    };
                }
                else
                {
                    // Without the extension, the core URN is the only schema reported.
                    return new List<string>
                    {
                        Urn,
                    };
                }
            }
        }

        /// <summary>
        /// Gets or sets the username. REQUIRED. 
        /// </summary> 
        /// <value>The username.</value>
        [JsonProperty(Order = 10, PropertyName = "userName", Required = Required.Always)]
        [PropertyMetadata(Mutability = PropertyMutability.Immutable, Required = true, Uniqueness = PropertyUniqueness.server, Description = "Unique identifier for the User, typically used by the user to directly authenticate to the service provider. Each User MUST include a non-empty userName value. This identifier MUST be unique across the service provider's entire set of Users. REQUIRED.")]
        public string Username { get; set; }
        
        /// <summary>
        /// Gets or sets the name suitable for display to end-users. OPTIONAL 
        /// </summary>
        /// <value>The name suitable for display to end-users.</value>
        [JsonProperty(Order = 20, PropertyName = "displayName", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, Description = "The name of the User, suitable for display to end-users. The name SHOULD be the full name of the User being described, if known.")]
        public string DisplayName { get; set; }
            
        /// <summary>
        /// Gets or sets the active. 
        /// Possible values include True and False.
        /// </summary>
        /// <value>
        /// Possible values include True and False.
        /// </value>
        [JsonProperty(Order = 60, PropertyName = "active", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]        
        [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, Description = "A Boolean value indicating the User's administrative status.")]
        public bool Active { get; set; }

        /// <summary>
        /// Gets or sets the email addresses for the user. The value SHOULD be canonicalized by the service provider, e.g., 'bjensen@example.com' instead of 'bjensen@EXAMPLE.COM'. Canonical type values of 'work', 'home', and 'other'.
        /// </summary>
        /// <value>A complex type that contains user email addresses.</value>
        [JsonProperty(Order = 65, PropertyName = "emails", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, MultiValued = true, Type = PropertyType.complex, Description = "Email addresses for the user. The value SHOULD be canonicalized by the service provider, e.g., 'bjensen@example.com' instead of 'bjensen@EXAMPLE.COM'. Canonical type values of 'work', 'home', and 'other'.")]
        public ScimEmail[] Emails { get; set; }

        /// <summary>
        /// Gets or sets Enterprise User schema extension. 
        /// </summary>
        [JsonProperty(Order = 80, PropertyName = "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadWrite)]
        public virtual ScimEnterpriseUser EnterpriseUser {get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScimUser"/> class.
        /// </summary>
        [JsonConstructor]
        public ScimUser() : base()
        {
        }

        /// <summary>
        /// Validates this request model.
        /// Perform simple validation to check that we have enough information to process the request.
        /// </summary>
        /// <returns>An instance of <c>ScimError</c>.</returns>
        public ScimError ValidateRequestModel()
        {
            // A null or empty login name is rejected before any other check. Whitespace alone is
            // not caught here, so "  " passes.
            if (string.IsNullOrEmpty(Username))
            {
                // Returns 400 Bad Request with the invalid-value kind, so the caller can pass the
                // error straight back as the response.
                return new ScimError(
                    System.Net.HttpStatusCode.BadRequest,
                    "Username is always required.",
                    ScimErrorKind.InvalidValue);
            }

            // The manager check runs only when both EnterpriseUser and its Manager are present. If
            // either is null, managerResult stays null and validation goes on.
            var
                managerResult =
                    this.EnterpriseUser?.Manager?
                        .ValidateRequestModel();

            // The first error found wins, so a manager error hides any email problems that come
            // after it.
            if (managerResult != null)
            {
                // The manager's own error is passed through unchanged.
                return managerResult;
            }

            // A null or empty emails array is valid, so a user with no addresses passes this step.
            if (Emails != null && Emails.Length > 0)
            {
                // Filled by EmailsIsValid only when it returns false.
                ScimError error;
                // Stops at the first failing email rule and returns that error.
                if (!EmailsIsValid(out error))
                {
                    // Returns the error from the email checks as it is.
                    return error;
                }
            }
            // Null means the request model passed every check. Callers treat a non-null result as
            // a failure.
            return null;
        }

        /// <summary>
        /// Each email is checked first on its own, then for a repeated address and type pair, and
        /// last for more than one primary. Returns false with error set at the first rule that
        /// fails. Call it only when Emails is non-null, because the array is read directly.
        /// </summary>
        private bool EmailsIsValid(out ScimError error)
        {
            // Maps "address|type" keys to the lowercased type, to find repeats within this one
            // request.
            var lookup = new Dictionary<string, string>();
            // Cleared at the start so a true result always leaves error as null.
            error = null;
            // Checks run in array order, so the error names the first offending email.
            foreach (var email in Emails)
            {
                // Each email's own checks run before the pair check. An email that fails its own
                // rules ends the whole check.
                error = email.ValidateRequestModel();
                // Any error from a single email stops the loop right away.
                if (error != null) { return false; }

                //Check type only exists at most once per email, case-insensitive.
                if (email.Kind != null)
                {
                    // The type is compared without regard to case, so "Work" and "work" count as
                    // the same type.
                    var kind = email.Kind.ToLower();
                    var key = email.Value.ToLowerInvariant() + "|" + kind;
                    // Because the key already holds the type, a repeat of the same address and
                    // type pair is reported as a uniqueness error. Emails with no type are never
                    // tracked, so they never clash.
                    if (lookup.ContainsKey(key) && lookup[key].Equals(kind))
                    {
                        // Uses the uniqueness error kind with 400 Bad Request, and names the
                        // address that was repeated.
                        error = new ScimError(
                        System.Net.HttpStatusCode.BadRequest,
                        "The type attribute value must be unique for email '" + email.Value + "'.",
                        ScimErrorKind.Uniqueness);
                        // Stops at the first repeated pair.
                        return false;
                    }
                    else
                    {
                        //Keep track of seen email and type pairs
                        lookup.Add(key, kind);
                    }
                }                
            }

            // Only emails whose primary flag is exactly true are counted. Zero or one primary
            // address is allowed, and two or more are rejected.
            if (Emails.Count(x => x.IsPrimary == true) > 1)
            {
                // The check against more than one primary runs after every email has passed its
                // own checks.
                error = new ScimError(
                System.Net.HttpStatusCode.BadRequest,
                "The primary attribute value 'true' must appear no more than once.",
                ScimErrorKind.Uniqueness);
                // Returns false with a uniqueness error when two or more emails are marked
                // primary.
                return false;
            }
            // Reached only when every email is valid, no address and type pair repeats, and at
            // most one email is primary.
            return true;
        }
        /// <summary>
        /// Gets or sets the user's name.
        /// </summary>
        /// <value>The user's name.</value>
        [JsonProperty(Order = 15, PropertyName = "name", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, Description = "Name")]
        public ScimUserName Name { get; set; }


        /// <summary>
        /// Gets or sets the casual way to address the user in real life
        /// </summary>
        /// <value>The casual way to address the user in real life</value>
        /// <example>BJ</example>
        [JsonProperty(Order = 25, PropertyName = "nickName", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string NickName { get; set; }



        /// <summary>
        /// Gets or sets the URI that is a URL pointing to the user's blog, or other location of their own, that may contain further information
        /// </summary>
        /// <value>The URI of where further information for the user can be obtained</value>
        /// <example>https://login.example.com/bjensen</example>
        [JsonProperty(Order = 30, PropertyName = "profileUrl", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string ProfileUrl { get; set; }


        /// <summary>
        /// Gets or sets the user's title - generally associated with a job function
        /// </summary>
        /// <value>The user's title - generally associated with a job function</value>
        /// <example>Tour Guide</example>
        [JsonProperty(Order = 35, PropertyName = "title", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the user's job function
        /// </summary>
        /// <value>The user's job function - i.e. shepherd, developer, employee</value>
        /// <example>Shepherd</example>
        [JsonProperty(Order = 40, PropertyName = "userType", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string UserType { get; set; }

        /// <summary>
        /// Gets or sets the user's preferred written or spoken language indicated.
        /// <remarks>
        /// The format MUST be a 2-letter language code value determined by ISO 639-1 and an ISO 3166-1 alpha-2 country code (e.g. en-US). Although the values MAY be changeable at any time via the API itself, display to user and selection from it (where implemented) is typically set in the initial user requrest.
        /// </remarks>
        /// </summary>
        /// <value>The written or spoken language indicated by 2 letter code and country. </value>
        /// <example>en-US</example>
        [JsonProperty(Order = 45, PropertyName = "preferredLanguage", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the user's locale or geographic 
        /// <remarks>
        /// The format MUST be a 2-letter language code value determined by ISO 639-1 and an ISO 3166-1 alpha-2 country code (e.g. en-US). Although the values MAY be changeable at any time via the API itself, display to user and selection from it (where implemented) is typically set in the initial user requrest.
        /// </remarks>
        /// </summary>
        /// <value>The geographic location indicated as a 2 letter language code and a country.</value>
        /// <example>en-US</example>
        [JsonProperty(Order = 50, PropertyName = "locale", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string Locale { get; set; }

        /// <summary>
        /// Gets or sets the user's timezone in 'Olson' format
        /// </summary>
        /// <value>The user's timezone in 'Olson' format</value>
        /// <example>America/Los_Angeles</example>
        [JsonProperty(Order = 55, PropertyName = "timezone", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public string Timezone { get; set; }

        /// <summary>
        /// Gets or sets the phone numbers for the user. The value SHOULD be canonicalized by the service provider according to the format specified in RFC 3966, e.g., 'tel:+1-201-555-0123'. Canonical type values of 'work', 'home', 'mobile', 'fax', 'pager', and 'other'.
        /// </summary>
        /// <value>A complex type that contains user phone numbers.</value>
        [JsonProperty(Order = 67, PropertyName = "phoneNumbers", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public ScimPhone[] PhoneNumbers { get; set; }

        /// <summary>
        /// Gets or sets the instant messaging addresses for the User. 
        /// The value SHOULD be canonicalized by the service provider, e.g., 'im:bjensen@example.com' instead of 'bjensen@EXAMPLE.COM'. Canonical type values of 'aim', 'gtalk', 'icq', 'xmpp', 'msn', 'skype', 'qq' and 'yahoo'.
        /// </summary>
        /// <value>A complex type that contains user instant messaging addresses.</value>
        [JsonProperty(Order = 68, PropertyName = "ims", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public ScimIM[] IMs { get; set; }

        /// <summary>
        /// Gets or sets the URLs of photos of the User.
        /// The value SHOULD be canonicalized by the service provider, e.g., 'https://photos.example.com/profilephoto/72930000000Ccne/F' instead of 'https://photos.example.com/profilephoto/72930000000Ccne/T'.
		/// Canonical type values of 'photo' and 'thumbnail'.
        /// </summary>
        /// <value>A complex type that contains user photo urls.</value>
        [JsonProperty(Order = 70, PropertyName = "photos", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public ScimPhoto[] Photos { get; set; }

        /// <summary>
        /// Gets or sets the physical mailing addresses for this User, e.g., ""Mailing Address"".
        /// Canonical type values of 'work', 'home', and 'other'.
        /// </summary>
        /// <value>A complex type that contains user street, locality, region, postalcode and country fields </value>
        [JsonProperty(Order = 75, PropertyName = "addresses", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public ScimAddress[] Addresses { get; set; }

        /// <summary>
        /// Gets or sets the groups to which the user belongs, either through direct membership, nested groups, or dynamically calculated. 
        /// The values are meant to enable expression of common group-based or role-based access control rule.
        /// It is expected that the number of possible roles for a User can be enumerated by inspection of the SCIM protocol data.
        /// </summary>
        /// <value>A complex type containing group email addresses with group id (value), name (display), a URI pointing to the group ($ref)</value>
        [JsonProperty(Order = 80, PropertyName = "groups", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public ScimMember[] Groups { get; set; }

        /// <summary>
        /// Gets or sets the entitlements for the User, corresponding to a capability granted by a permission. 
        /// The values are meant to enumerate provisioned capabilities for a user which typically does NOT convey access control information, but MAY.
        /// </summary>
        /// <value>A complex type containing entitlements (entitlement) with a lookup id (value), name (display), a URI pointing to the definition ($ref), or type (type).</value>
        [JsonProperty(Order = 85, PropertyName = "entitlements", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public ScimEntitlement[] Entitlements { get; set; }           
        
        /// <summary>
        /// Gets or sets the roles for the User, corresponding typically to a set membership or a job function. 
        /// The values are meant to be used for expression of common group-based or role-based access control policies, but MAY used for almost anything (e.g. personality = friendly, leadership)
        /// </summary>
        /// <value>A complex type containing roles (role) with a lookup id (value), name (display), a URI pointing to the definition ($ref), or type (type).</value>
        [JsonProperty(Order = 90, PropertyName = "roles", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public ScimRole[] Roles { get; set; }    

        /// <summary>
        /// Gets or sets the public keys assigned to the User intended for purposes including, but not limited to, digital signature and encryption. 
        /// Common scenarios include the generation of self-signed X509 certificates during the call to one's IdP, and the subsequent publishing of that certificate to the well-known endpoint specific to SAML authentication.
        /// The format of the value attribute is a binary value, and it is RECOMMENDED that the service provider farm out the storage of the keys and the X509 certs could be much larger than 128 characters.
        /// Values including and above 1024 bits are RECOMMENDED.
        /// </summary>
        /// <value>A complex type containing x509 certificate(s) (value), a default key (primary) and two types of certificate (type) #signing|encryption.</value>
        [JsonProperty(Order = 95, PropertyName = "x509Certificates", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonIgnore]
        public ScimCertificate[] Certificates { get; set; }             

    }
}
