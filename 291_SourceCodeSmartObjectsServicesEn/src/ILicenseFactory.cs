namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    using Features.Licensing;

    /// <summary>
    /// A <see cref="ILicense" /> factory.
    /// </summary>
    public interface ILicenseFactory
    {
        /// <summary>
        /// The method to create a Licensing instance.
        /// </summary>
        /// <param name="nonce">nonce value.</param>
        /// <param name="identifier">Identifier value.</param>
        ILicense Create(byte[] nonce, byte[] identifier);
    }
}
