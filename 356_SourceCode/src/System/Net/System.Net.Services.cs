/*
 * Collects service names as lowercase string constants in the System.Net namespace, so code that
 * already imports that namespace reaches them as Services; because they are const, their values
 * are copied into calling assemblies when those compile.
 */
namespace System.Net
{
    /// <summary>
    /// Provides known service names.
    /// </summary>
    public static class Services
    {
        public const string Autodiscover = "autodiscover";
        public const string XmppClient = "xmpp-client";
        public const string XmppServer = "xmpp-server";
        public const string Clipboard = "clipboard";
        public const string Domain = "domain";
        public const string Ftp = "ftp";
        /// <summary>
        /// The value is gpnp, which is not a spelled-out form of the member name.
        /// </summary>
        public const string GridPlugAndPlay = "gpnp";
        public const string Http = "http";
        public const string Https = "https";
        public const string Kerberos = "kerberos";
        public const string KerberosAdministration = "kerberos-adm";
        public const string Ldap = "ldap";
        public const string Login = "login";
        public const string Ntp = "ntp";
        public const string Pop3 = "pop3";
        /// <summary>
        /// The member is spelled Presense, but its value is presence.
        /// </summary>
        public const string Presense = "presence";
        public const string Rdp = "rdp";
        public const string Sip = "sip";
        public const string SipUri = "sipuri";
        public const string Smb = "smb";
        public const string Soap = "soap";
        public const string Ssh = "ssh";
        public const string Telnet = "telnet";
        public const string Upnp = "upnp";
        public const string Webdav = "webdav";
        /// <summary>
        /// Webdavs and Https are separate entries, not derived from their plain forms.
        /// </summary>
        public const string Webdavs = "webdavs";
        public const string WebService = "ws";
    }
}
