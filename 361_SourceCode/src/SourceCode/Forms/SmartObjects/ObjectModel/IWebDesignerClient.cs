namespace SourceCode.Forms.SmartObjects.ObjectModel
{
    /// <summary>
    /// Contract for the WebDesignerClient implementation.
    /// </summary>
    internal interface IWebDesignerClient
    {
        /// <summary>
        /// Verifies if an object is linked to any parent product.
        /// </summary>
        /// <param name="smoGuid">The object to verify.</param>
        /// <param name="product">The target product, identified by the location parameter, that contains metadata about it.</param>
        /// <returns>The xml template for the linked in respose. If no items are linked a no rows xml is returned.</returns>
        string IsSmartObjectLinked(string smoGuid, string product);
    }
}
