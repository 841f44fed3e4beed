using Newtonsoft.Json;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Enums;
using System;
using System.Collections.Generic;

namespace SourceCode.Models.Scim
{
    /// <summary>
    /// Describes which optional operations the service provider supports. Six of its members are
    /// marked Required.Always, so Json.NET throws when serializing if any of them is null, and
    /// throws when deserializing if any of them is missing or null in the JSON. Output order
    /// follows the Order values: documentationUri first, authenticationSchemes last.
    /// </summary>
    public class ScimServiceProviderConfig
    {
        #region Properties.Public

        /// <MetadataExpectations Mutability="readOnly" Required="false" Type="reference" ReferenceTypes="external">
        ///    An HTTP-addressable URL pointing to the service provider's human-consumable help documentation.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "documentationUri", Order = 10)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadOnly, Required = false, ReferenceTypes = new[] { "external" }, Type = PropertyType.reference, Description = "An HTTP - addressable URL pointing to the service provider's human-consumable help documentation.")]
        public Uri DocumentationUri { get; set; }

        /// <MetadataExpectations Mutability="readOnly" Required="true" Type="complex">
        ///    A complex type that specifies PATCH configuration options.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "patch", Order = 15, Required = Required.Always)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadOnly, Required = true, Type = PropertyType.complex, Description = "A complex type that specifies PATCH configuration options.")]
        public ScimServiceProviderConfigPatch Patch { get; set; }

        /// <MetadataExpectations Mutability="readOnly" Required="true" Type="complex">
        ///    A complex type that specifies bulk configuration options.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "bulk", Order = 20, Required = Required.Always)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadOnly, Required = true, Type = PropertyType.complex, Description = "A complex type that specifies bulk configuration options.")]
        public ScimServiceProviderConfigBulk Bulk { get; set; }

        /// <MetadataExpectations Mutability="readOnly" Required="true" Type="complex">
        ///    A complex type that specifies FILTER options.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "filter", Order = 25, Required = Required.Always)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadOnly, Required = true, Type = PropertyType.complex, Description = "A complex type that specifies FILTER options.")]
        public ScimServiceProviderConfigFilter Filter { get; set; }

        /// <MetadataExpectations Mutability="readOnly" Required="true" Type="complex">
        ///    A complex type that specifies configuration options related to changing a password.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "changePassword", Order = 30, Required = Required.Always)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadOnly, Required = true, Type = PropertyType.complex, Description = "A complex type that specifies configuration options related to changing a password.")]
        public ScimServiceProviderConfigChangePassword ChangePassword { get; set; }

        /// <MetadataExpectations Mutability="readOnly" Required="true" Type="complex">
        ///    A complex type that specifies sort result options.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "sort", Order = 35, Required = Required.Always)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadOnly, Required = true, Type = PropertyType.complex, Description = "A complex type that specifies sort result options.")]
        public ScimServiceProviderConfigSort Sort { get; set; }

        /// <MetadataExpectations Mutability="readOnly" Required="true">
        ///    A complex type that specifies ETag configuration options.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "etag", Order = 40, Required = Required.Always)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadOnly, Required = true)]
        public ScimServiceProviderConfigEtag Etag { get; set; }

        /// <MetadataExpectations MultiValued="true" Required="true" Type="complex">
        ///    A complex type that specifies supported authentication scheme properties.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "authenticationSchemes", Order = 45, Required = Required.Always)]
        [PropertyMetadata(MultiValued = true, Required = true, Type = PropertyType.complex, Description = "A complex type that specifies supported authentication scheme properties.")]
        public List<ScimServiceProviderConfigAuthenticationScheme> AuthenticationSchemes { get; set; }

        #endregion

        #region Constructors.Public

        /// <summary>
        /// A freshly constructed instance can be serialized without setting anything. Every
        /// Required.Always member is filled here, so none of them can raise a serialization error
        /// by being null.
        /// </summary>
        public ScimServiceProviderConfig()
        {
            // Json.NET by default populates an existing object instead of replacing it.
            // Deserialized "patch" values are therefore written into this instance, and the member
            // is only left null if the JSON explicitly sets it to null, which Required.Always
            // rejects.
            this.Patch = new ScimServiceProviderConfigPatch();
            // Starts with Supported false and both limits 0. A caller that turns bulk support on
            // must also set MaxOperations and MaxPayloadSize, or 0 is written out for both.
            this.Bulk = new ScimServiceProviderConfigBulk();
            // Starts with Supported false and MaxResults 0. MaxResults is written out as 0 unless
            // it is set.
            this.Filter = new ScimServiceProviderConfigFilter();
            // A non-null default is needed because changePassword is Required.Always. The default
            // is written out as supported false.
            this.ChangePassword = new ScimServiceProviderConfigChangePassword();
            // A non-null default is needed because sort is Required.Always. The default is written
            // out as supported false.
            this.Sort = new ScimServiceProviderConfigSort();
            // A non-null default is needed because etag is Required.Always. The default is written
            // out as supported false.
            this.Etag = new ScimServiceProviderConfigEtag();
            // An empty list satisfies Required.Always, since only a missing or null value fails,
            // and is written as []. On deserialization, Json.NET appends incoming schemes to this
            // existing list by default. Reusing an instance for a second read therefore
            // accumulates entries.
            this.AuthenticationSchemes = new List<ScimServiceProviderConfigAuthenticationScheme>();
        }

        #endregion
    }

    /// <summary>
    /// PATCH support flag. "supported" is Required.Always, so JSON without it fails to deserialize
    /// even though the bool defaults to false in C#.
    /// </summary>
    public class ScimServiceProviderConfigPatch
    {
        #region Properties.Public

        /// <MetadataExpectations Required="true">
        ///    A Boolean value specifying whether or not the operation is supported.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "supported", Order = 10, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = "A Boolean value specifying whether or not the operation is supported.")]
        public bool Supported { get; set; }

        #endregion
    }

    /// <summary>
    /// Bulk limits. All three members are Required.Always. The two limits are plain ints with no
    /// range check, so 0 or negative values pass through unchanged in both directions.
    /// </summary>
    public class ScimServiceProviderConfigBulk
    {
        #region Properties.Public

        /// <MetadataExpectations Required="true">
        ///    A Boolean value specifying whether or not the operation is supported.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "supported", Order = 10, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = "A Boolean value specifying whether or not the operation is supported.")]
        public bool Supported { get; set; }

        /// <MetadataExpectations Required="true" Type="integer">
        ///    An integer value specifying the maximum number of operations.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "maxOperations", Order = 20, Required = Required.Always)]
        [PropertyMetadata(Required = true, Type = PropertyType.integer, Description = "An integer value specifying the maximum number of operations.")]
        public int MaxOperations { get; set; }

        /// <MetadataExpectations Required="true" Type="integer">
        ///    An integer value specifying the maximum payload size in bytes.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "maxPayloadSize", Order = 30, Required = Required.Always)]
        [PropertyMetadata(Required = true, Type = PropertyType.integer, Description = "An integer value specifying the maximum payload size in bytes.")]
        public int MaxPayloadSize { get; set; }

        #endregion
    }

    /// <summary>
    /// Filter support and result cap. Both members are Required.Always. MaxResults is not
    /// range-checked here.
    /// </summary>
    public class ScimServiceProviderConfigFilter
    {
        #region Properties.Public

        /// <MetadataExpectations Required="true">
        ///    A Boolean value specifying whether or not the operation is supported.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "supported", Order = 10, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = "A Boolean value specifying whether or not the operation is supported.")]
        public bool Supported { get; set; }

        /// <MetadataExpectations Required="true" Type="integer">
        ///    An integer value specifying the maximum number of resources returned in a response.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "maxResults", Order = 20, Required = Required.Always)]
        [PropertyMetadata(Required = true, Type = PropertyType.integer, Description = "An integer value specifying the maximum number of resources returned in a response.")]
        public int MaxResults { get; set; }

        #endregion
    }

    /// <summary>
    /// Password-change support flag. "supported" must be present in incoming JSON.
    /// </summary>
    public class ScimServiceProviderConfigChangePassword
    {
        #region Properties.Public

        /// <MetadataExpectations Required="true">
        ///    A Boolean value specifying whether or not the operation is supported.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "supported", Order = 10, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = "A Boolean value specifying whether or not the operation is supported.")]
        public bool Supported { get; set; }

        #endregion
    }

    /// <summary>
    /// Sort support flag. "supported" must be present in incoming JSON.
    /// </summary>
    public class ScimServiceProviderConfigSort
    {
        #region Properties.Public

        /// <MetadataExpectations Required="true">
        ///    A Boolean value specifying whether or not the operation is supported.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "supported", Order = 10, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = "A Boolean value specifying whether or not the operation is supported.")]
        public bool Supported { get; set; }

        #endregion
    }

    /// <summary>
    /// ETag support flag. "supported" must be present in incoming JSON.
    /// </summary>
    public class ScimServiceProviderConfigEtag
    {
        #region Properties.Public

        /// <MetadataExpectations Required="true">
        ///    A Boolean value specifying whether or not the operation is supported.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "supported", Order = 10, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = "A Boolean value specifying whether or not the operation is supported.")]
        public bool Supported { get; set; }

        #endregion
    }

    /// <summary>
    /// One entry of authenticationSchemes. Type, name and description are Required.Always, so a
    /// null string throws on serialization, while an empty string is accepted. A null specUri is
    /// left out of the output because DefaultValueHandling.Ignore skips default values. A null
    /// documentationUri has no such setting and is written as null.
    /// </summary>
    public class ScimServiceProviderConfigAuthenticationScheme
    {
        #region Properties.Public

        /// <MetadataExpectations Required="true">
        ///    The authentication scheme.  This specification defines the values 'oauth', 'oauth2', 'oauthbearertoken', 'httpbasic', and 'httpdigest'.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "type", Order = 10, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = " The authentication scheme.")]
        public string Type { get; set; }

        /// <MetadataExpectations Required="true">
        ///    The common authentication scheme name, e.g., HTTP Basic.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "name", Order = 20, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = "The common authentication scheme name, e.g., HTTP Basic.")]
        public string Name { get; set; }

        /// <MetadataExpectations Required="true">
        ///    A description of the authentication scheme.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "description", Order = 30, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = "A description of the authentication scheme.")]
        public string Description { get; set; }

        /// <MetadataExpectations Type="reference" ReferenceTypes="external">
        ///    An HTTP-addressable URL pointing to the authentication scheme's specification.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "specUri", Order = 40, DefaultValueHandling = DefaultValueHandling.Ignore)]
        [PropertyMetadata(ReferenceTypes = new[] { "external" }, Type = PropertyType.reference, Description = "An HTTP-addressable URL pointing to the authentication scheme's specification.")]
        public Uri SpecUri { get; set; }

        /// <MetadataExpectations Type="reference" ReferenceTypes="external">
        ///    An HTTP-addressable URL pointing to the authentication scheme's usage documentation.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "documentationUri", Order = 50)]
        [PropertyMetadata(ReferenceTypes = new[] { "external" }, Type = PropertyType.reference, Description = "An HTTP-addressable URL pointing to the authentication scheme's usage documentation.")]
        public Uri DocumentationUri { get; set; }

        #endregion
    }

    /// <summary>
    /// Describes one resource type the service exposes. Name, endpoint and schema are
    /// Required.Always and must be non-null on both read and write. Id and description may be null
    /// and are then written as null. SchemaExtensions is not created here. When it is null,
    /// NullValueHandling.Ignore drops "schemaExtensions" from the output entirely, and when it is
    /// empty it is written as [].
    /// </summary>
    public class ScimServiceProviderResourceType
    {
        #region Properties.Public

        /// <MetadataExpectations>
        ///    The resource type's server unique id. May be the same as the 'name' attribute.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "id", Order = 10)]
        [PropertyMetadata(Description = "The resource type's server unique id. May be the same as the 'name' attribute.")]
        public string Id { get; set; }

        /// <MetadataExpectations Required="true">
        ///    The resource type name.  When applicable, service providers MUST specify the name, e.g., 'User'.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "name", Order = 15, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = "The resource type name.  When applicable, service providers MUST specify the name, e.g., 'User'.")]
        public string Name { get; set; }

        /// <MetadataExpectations>
        ///    The resource type's human-readable description.  When applicable, service providers MUST specify the description.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "description", Order = 20)]
        [PropertyMetadata(Description = "The resource type's human-readable description.  When applicable, service providers MUST specify the description.")]
        public string Description { get; set; }

        /// <MetadataExpectations Required="true" Type="reference" ReferenceTypes="uri">
        ///    The resource type's HTTP-addressable endpoint relative to the Base URL, e.g., '/Users'.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "endpoint", Order = 25, Required = Required.Always)]
        [PropertyMetadata(Required = true, ReferenceTypes = new[] { "uri" }, Type = PropertyType.reference, Description = "The resource type's HTTP-addressable endpoint relative to the Base URL, e.g., '/Users'.")]
        public string Endpoint { get; set; }

        /// <MetadataExpectations Required="true" CaseExact="true" Type="reference" ReferenceTypes="uri">
        ///    The resource type's primary/base schema URI.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "schema", Order = 30, Required = Required.Always)]
        [PropertyMetadata(Required = true, CaseExact = true, ReferenceTypes = new[] { "uri" }, Type = PropertyType.reference, Description = "The resource type's primary/base schema URI.")]
        public string Schema { get; set; }

        /// <MetadataExpectations Omissible="true" Required="true" Type="complex">
        ///    A list of URIs of the resource type's schema extensions.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "schemaExtensions", Order = 35, NullValueHandling = NullValueHandling.Ignore)]
        [PropertyMetadata(Required = true, Type = PropertyType.complex, Description = "A list of URIs of the resource type's schema extensions.")]
        public List<ScimServiceProviderResourceTypeSchemaExtension> SchemaExtensions { get; set; }

        #endregion
    }

    /// <summary>
    /// One schema extension entry of a resource type. Inside this class the property named Required
    /// hides the Newtonsoft.Json.Required enum. That is why the JsonProperty arguments name the
    /// enum by its full namespace, and shortening them to Required.Always would not compile.
    /// </summary>
    public class ScimServiceProviderResourceTypeSchemaExtension
    {
        #region Properties.Public

        /// <MetadataExpectations Required="true" CaseExact="true" Type="reference" ReferenceTypes="uri">
        ///    The URI of a schema extension.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "schema", Order = 50, Required = Newtonsoft.Json.Required.Always)]
        [PropertyMetadata(Required = true, CaseExact = true, ReferenceTypes = new[] { "uri" }, Type = PropertyType.reference, Description = "The URI of a schema extension.")]
        public string Schema { get; set; }

        /// <MetadataExpectations Required="true">
        ///    A Boolean value that specifies whether r not the schema extension is required for the resource type.  If true, a resource of this type MUST include this schema extension and also include any attributes declared as required in this schema extension. If false, a resource of this type MAY omit this schema extension.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "required", Order = 55, Required = Newtonsoft.Json.Required.Always)]
        [PropertyMetadata(Required = true, Description = "A Boolean value that specifies whether r not the schema extension is required for the resource type.  If true, a resource of this type MUST include this schema extension and also include any attributes declared as required in this schema extension. If false, a resource of this type MAY omit this schema extension.")]
        public bool Required { get; set; }

        #endregion
    }

    /// <summary>
    /// Describes one schema and its attributes. Only "id" is Required.Always for Json.NET. Name and
    /// description are optional during deserialization and are written as null when unset.
    /// </summary>
    public class ScimServiceProviderSchema
    {
        #region Properties.Public

        /// <MetadataExpectations Required="true">
        ///    The unique URI of the schema. When applicable, service providers MUST specify the URI.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "id", Order = 10, Required = Required.Always)]
        [PropertyMetadata(Required = true, Description = "The unique URI of the schema. When applicable, service providers MUST specify the URI.")]
        public string Id { get; set; }

        /// <MetadataExpectations Required="true">
        ///    The schema's human-readable name.  When applicable, service providers MUST specify the name, e.g., 'User'.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "name", Order = 15)]
        [PropertyMetadata(Required = true, Description = "The schema's human-readable name.  When applicable, service providers MUST specify the name, e.g., 'User'.")]
        public string Name { get; set; }

        /// <MetadataExpectations>
        ///    The schema's human-readable description.  When applicable, service providers MUST specify the description.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "description", Order = 20)]
        [PropertyMetadata(Description = "The schema's human-readable description.  When applicable, service providers MUST specify the description.")]
        public string Description { get; set; }

        /// <MetadataExpectations Mutability="readOnly" Required="true" MultiValued="true" Type="complex">
        ///    A complex attribute that includes the attributes of a schema.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "attributes", Order = 25)]
        [PropertyMetadata(Mutability = PropertyMutability.ReadOnly, Required = true, MultiValued = true, Type = PropertyType.complex, Description = "A complex attribute that includes the attributes of a schema.")]
        public List<ScimServiceProviderSchemaAttribute> Attributes { get; set; }

        #endregion

        #region Constructors.Public

        /// <summary>
        /// Constructor
        /// </summary>
        public ScimServiceProviderSchema()
        {
            // Attributes has no NullValueHandling. Starting with an empty list makes a new schema
            // serialize as "attributes": [] instead of null. On deserialization, incoming
            // attributes are appended to this list by default.
            this.Attributes = new List<ScimServiceProviderSchemaAttribute>();
        }

        #endregion
    }

    /// <summary>
    /// Schema attribute member
    /// </summary>
    public class ScimServiceProviderSchemaAttribute
    {
        #region Properties.Public

        /// <MetadataExpectations Required="true" CaseExact="true">
        ///    The attribute's name.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "name", Order = 40, Required = Newtonsoft.Json.Required.Always)]
        [PropertyMetadata(Required = true, CaseExact = true, Description = "The attribute's name.")]
        public string Name { get; set; }

        /// <MetadataExpectations Required="true" CanonicalValues="string,complex,boolean,decimal,integer,dateTime,reference">
        ///    The attribute's data type. Valid values include 'string', 'complex', 'boolean', 'decimal', 'integer', 'dateTime', 'reference'.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "type", Order = 45, Required = Newtonsoft.Json.Required.Always)]
        [PropertyMetadata(Required = true, CanonicalValues = new[] { "string", "complex", "boolean", "decimal", "integer", "dateTime", "reference" }, Description = "The attribute's data type. Valid values include 'string', 'complex', 'boolean', 'decimal', 'integer', 'dateTime', 'reference'.")]
        public string Type { get; set; }

        /// <MetadataExpectations Required="true">
        ///    A Boolean value indicating an attribute's plurality.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "multiValued", Order = 50)]
        [PropertyMetadata(Required = true, Description = "A Boolean value indicating an attribute's plurality.")]
        public bool MultiValued { get; set; }

        /// <MetadataExpectations Omissible="true" CaseExact="true">
        ///    A human-readable description of the attribute.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "description", Order = 55, NullValueHandling = NullValueHandling.Ignore)]
        [PropertyMetadata(CaseExact = true, Description = "A human-readable description of the attribute.")]
        public string Description { get; set; }

        /// <MetadataExpectations>
        ///    A boolean value indicating whether or not the attribute is required.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "required", Order = 60)]
        [PropertyMetadata(Description = "A boolean value indicating whether or not the attribute is required.")]
        public bool Required { get; set; }

        /// <MetadataExpectations Omissible="true" Type="string" MultiValued="true" CaseExact="true">
        ///    A collection of canonical values.  When applicable, service providers MUST specify the canonical types, e.g., 'work', 'home'.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "canonicalValues", Order = 65, NullValueHandling = NullValueHandling.Ignore)]
        [PropertyMetadata(Type = PropertyType.@string, MultiValued = true, CaseExact = true, Description = "A collection of canonical values.  When applicable, service providers MUST specify the canonical types, e.g., 'work', 'home'.")]
        public string[] CanonicalValues { get; set; }

        /// <MetadataExpectations>
        ///    A Boolean value indicating whether or not a string attribute is case sensitive.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "caseExact", Order = 70)]
        [PropertyMetadata(Description = "A Boolean value indicating whether or not a string attribute is case sensitive.")]
        public bool CaseExact { get; set; }

        /// <MetadataExpectations CaseExact="true" CanonicalValues="always,never,default,request">
        ///    Indicates whether or not an attribute is modifiable.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "mutability", Order = 75)]
        [PropertyMetadata(CaseExact = true, CanonicalValues = new[] { "always", "never", "default", "request" }, Description = "Indicates whether or not an attribute is modifiable.")]
        public string Mutability { get; set; }

        /// <MetadataExpectations CaseExact="true" CanonicalValues="readOnly,readWrite,immutable,writeOnly">
        ///    Indicates when an attribute is returned in a response (e.g., to a query).
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "returned", Order = 80)]
        [PropertyMetadata(CaseExact = true, CanonicalValues = new[] { "readOnly", "readWrite", "immutable", "writeOnly" }, Description = "Indicates when an attribute is returned in a response (e.g., to a query).")]
        public string Returned { get; set; }

        /// <MetadataExpectations CaseExact="true" CanonicalValues="none,server,global">
        ///    Indicates how unique a value must be.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "uniqueness", Order = 85)]
        [PropertyMetadata(CaseExact = true, CanonicalValues = new[] { "none", "server", "global" }, Description = "Indicates how unique a value must be.")]
        public string Uniqueness { get; set; }

        /// <MetadataExpectations Omissible="true" Type="string" MultiValued="true" CaseExact="true">
        ///    Used only with an attribute of type 'reference'.  Specifies a SCIM resourceType that a reference attribute MAY refer to, e.g., 'User'.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "referenceTypes", Order = 90, NullValueHandling = NullValueHandling.Ignore)]
        [PropertyMetadata(Type = PropertyType.@string, MultiValued = true, CaseExact = true, Description = "Used only with an attribute of type 'reference'.  Specifies a SCIM resourceType that a reference attribute MAY refer to, e.g., 'User'.")]
        public string[] ReferenceTypes { get; set; }

        /// <MetadataExpectations Omissible="true" Type="complex" MultiValued="true">
        ///    Used to define the sub-attributes of a complex attribute.  If not specified then no sub-attributes are defined or contained in the body of the  resource.
        /// </MetadataExpectations>
        [JsonProperty(PropertyName = "subAttributes", Order = 95, NullValueHandling = NullValueHandling.Ignore)]
        [PropertyMetadata(Type = PropertyType.complex, MultiValued = true, Description = "Used to define the sub-attributes of a complex attribute.")]
        public List<ScimServiceProviderSchemaAttribute> SubAttributes { get; set; }

        #endregion
    }
}
