namespace SourceCode.SmartObjects.Services.SalesForce
{
    /// <summary>
    /// Messages of the Salesforce service broker. Invoke messages are followed by a space and the
    /// exception's own message, the unsupported type message by a space and the type name.
    /// </summary>
    internal static class SOSFresource
    {
        internal const string ErrorExtendNotSupported = "The Salesforce service does not support extending its service objects.";
        internal const string ErrorInvokeEx = "Calling the Salesforce library failed:";
        internal const string ErrorInvokeInnerEx = "Inner exception:";
        internal const string ErrorNoUserNamePassword = "The Salesforce service needs a user name and password.";
        internal const string ErrorUnsupportedMSType = "The Salesforce metadata names an unsupported .NET type:";
    }
}
