// Stand-in (see the project file): an authority, by name, with the issuer names it signs as and
// the thumbprints of the certificates it signs with.
using System.Collections.Generic;

namespace System.IdentityModel.Tokens
{
    public class IssuingAuthority
    {
        public IssuingAuthority(string name)
        {
            Name = name;
            Issuers = new List<string>();
            Thumbprints = new List<string>();
        }

        public string Name { get; private set; }

        public ICollection<string> Issuers { get; private set; }

        public ICollection<string> Thumbprints { get; private set; }
    }
}
