/*
 * Checks that a configured host name resolves to at least one address that also belongs to the
 * local machine. OnLoad stores the host attribute as a Resolver. OnValidate resolves both the
 * configured name and the local host name through DNS and compares every pair of addresses.
 * MyResult then shows a pass or fail line naming the host. Repair has nothing to change and only
 * validates again.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using System.Net;
using System.Xml;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class CheckDnsRecord : Task
    {
        public Resolver _hostName;

        protected override void OnValidate()
        {
            // Lookup errors from either GetHostEntry call are not caught here. They leave
            // OnValidate before any result is built.
            IPHostEntry hostToCheck = Dns.GetHostEntry((string)_hostName);
            IPHostEntry ourHost = Dns.GetHostEntry(Dns.GetHostName());
            bool match = false;
            // The break leaves only the inner loop; the outer loop keeps scanning, but match can
            // only stay true. Addresses are compared as raw bytes, so an IPv4 and an IPv6 address
            // never match because their lengths differ (4 bytes against 16).
            foreach (var checkIP in hostToCheck.AddressList)
            {
                foreach (var meIP in ourHost.AddressList)
                {
                    if (ArrayEqual(checkIP.GetAddressBytes(), meIP.GetAddressBytes()))
                    {
                        match = true;
                        break;
                    }
                }
            }

            new MyResult(this, match);
        }

        public class MyResult : Result
        {
            public MyResult(Task parent, bool success)
                : base(parent, success)
            {
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                CheckDnsRecord checkDnsRecord = (CheckDnsRecord)Parent;

                if (IsSuccess)
                {
                    view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                    view.CreateText(string.Format(TaskResources.Dns_Pass, checkDnsRecord._hostName));
                }
                else
                {
                    if (IsWarning)
                    {
                        view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
                    }
                    else
                    {
                        view.CreateText(Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
                    }
                    view.CreateText(string.Format(TaskResources.Dns_Fail, checkDnsRecord._hostName));
                }
            }
        };

        private bool ArrayEqual(byte[] a, byte[] b)
        {
            if (a == null && b == null) return true;
            if (a == null || b == null) return false;
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i]) return false;
            }
            return true;
        }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);

            _hostName = new Resolver(
                (XmlAttribute)element.SelectSingleNode("@host")
                );
        }

        protected override void OnRepair()
        {
            Validate();
        }
    }
}
