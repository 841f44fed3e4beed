using System;

namespace SourceCode.Configuration.Checklist.Tasks.Kerberos
{
    /// <summary>
    /// The delegation flags of an account's userAccountControl that a service principal name relies on.
    /// </summary>
    [Flags]
    public enum DelegationLevels
    {
        NotDelegated = 0,
        Unconstrained = 0x80000,
        Constrained = 0x1000000
    }
}
