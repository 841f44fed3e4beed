/*
 * Serializable description of a token issuer with its thumbprints, login and metadata settings and
 * claim type mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Security.Claims
{
    [Serializable]
    public class Issuer
    {
        public int ID { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }

        public string IssuerName { get; set; }

        /// <summary>
        /// Exposes the thumbprint list as one pipe-separated string on write: "a|b" gives ["a","b"]
        /// and reads back "a"; null gives [""], so Count is 1 and the getter returns an empty
        /// string.
        /// </summary>
        public string Thumbprint {
            get { 
                return this.Thumbprints.Count>0 ? Thumbprints.First() : "";
            }
            set { 
            this.Thumbprints = (value == null ? "" : value.ToString()).Split('|').ToList(); 
            }
        }

        public List<string> Thumbprints { get; set; }
    

        public string Uri { get; set; }
        public bool UseForLogin { get; set; }
        public string MetadataUrl { get; set; }
        public List<ClaimTypeMapping> ClaimTypeMappings { get; set; }

        public Issuer()
        {
            ClaimTypeMappings = new List<ClaimTypeMapping>();
            this.Thumbprints = new List<string>();
        }

    }
}
