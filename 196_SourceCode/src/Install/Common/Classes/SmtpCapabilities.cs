using System;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// What an SMTP server answered that it supports; AnyLogin is set with either login kind.
    /// </summary>
    [Flags]
    public enum SmtpCapabilities
    {
        None = 0,
        Exists = 1,
        StartTls = 2,
        AnyLogin = 4,
        SecureLogin = 8,
        InsecureLogin = 16,
        ExchangeServer = 32
    }
}
