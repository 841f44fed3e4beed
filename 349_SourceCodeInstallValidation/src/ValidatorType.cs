namespace SourceCode.Install.Validation
{
    /// <summary>
    /// The kind of input a validator asks for; picks its control in ValidatorUILookup.
    /// </summary>
    public enum ValidatorType
    {
        Message,
        ConnectionString,
        ConnectionStringParameter,
        Directory,
        UserAndPassword,
        UserPrompt,
        Password,
        LicenseKey
    }
}
