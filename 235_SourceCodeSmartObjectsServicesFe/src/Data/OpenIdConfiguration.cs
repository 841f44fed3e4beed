namespace SourceCode.SmartObjects.Services.FeatureSettings.Data
{
    /// <summary>
    /// The part of a tenant's OpenID configuration document that the broker reads.
    /// </summary>
    class OpenIdConfiguration
    {
        public string authorization_endpoint { get; set; }
    }
}
