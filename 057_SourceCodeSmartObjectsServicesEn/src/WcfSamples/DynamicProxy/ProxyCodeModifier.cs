namespace WcfSamples.DynamicProxy
{
    /// <summary>
    /// Represents the callback used to modify proxy code.
    /// </summary>
    /// <param name="proxyCode">The proxy code to modify.</param>
    /// <returns>The modified proxy code.</returns>
    public delegate string ProxyCodeModifier(string proxyCode);
}
