namespace SourceCode.Forms.SmartObjects.ObjectModel
{
    using System;

    /// <summary>
    /// Contract for the SmartObject Designer portal implementation.
    /// </summary>
    internal interface ISmartObjectDesigner : IDisposable
    {
        /// <summary>
        /// Loads the SmartObject instance.
        /// </summary>
        /// <param name="smoGuid">The smartobject guid.</param>
        /// <param name="xsltPath">The xslt path for the smartobject conversion.</param>
        /// <returns>The SmartObject HTML as string.</returns>
        string LoadSO(Guid smoGuid, string xsltPath);
    }
}
