using System;

namespace SourceCode.Net.Dns
{
    /// <summary>
    /// Stores DNS query results.
    /// </summary>
    public struct DnsRecord
    {
        /// <summary>
        /// Value specifying the type of DNS reource record.
        /// </summary>
        public DnsRecordTypes Type { get; set; }
        /// <summary>
        /// Contains the DNS resource record specified by Type as the return value.
        /// </summary>
        public Object Value { get; set; }
        public DnsRecord(DnsRecordTypes type, Object value) 
            : this()
        {
            this.Type    = type; 
            this.Value   = value; 
        }
        public override string ToString()
        {
            if (Value == null) return Type.ToString(); 
            return Value.ToString();
        }
        public override int GetHashCode()
        {
            // A null value hashes as -1, so a record with no value still gets a stable hash that
            // depends on its type.
            return Type.GetHashCode() ^ (Value == null ? -1 : Value.GetHashCode());
        }
        public override bool Equals(Object obj) 
        { 
            if (obj is DnsRecord) 
            { 
                DnsRecord rec = (DnsRecord) obj; 
                // Value is compared by reference, so two boxed records with equal contents are not
                // equal; this is consistent only with hashes for reference types that keep default
                // equality.
                return (rec.Type == Type && rec.Value == Value); 
            } 
            return false; 
        } 
    }
}
