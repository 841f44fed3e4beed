namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// The logging settings of the SmartObject runtime that the management server updates.
    /// </summary>
    public enum BrokerLogging
    {
        BrokerPackageIn,
        BrokerPackageOut,
        ServicePackageIn,
        ServicePackageOut,
        TimeStamping,
        ServiceAuthentication
    }
}
