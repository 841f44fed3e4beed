/*
 * Holds a server's URL and Guid Id and gives it value equality: two servers are equal when both Id
 * and URL match, and GetHashCode XORs those two hashes.
 */
namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    using System;
    using SourceCode.Runtime.Services.SharePoint.Interfaces;

    [Serializable]
    public class SPServer : ISPServer, IEquatable<ISPServer>
    {
        public string URL { get; set; }

        public Guid Id { get; set; }

        /// <summary>
        /// URL is compared with an instance call, so a null URL on this object throws
        /// NullReferenceException here and in GetHashCode; the match is ordinal and case-sensitive.
        /// </summary>
        public bool Equals(ISPServer server)
        {
            if ((object)server == null)
            {
                return false;
            }

            bool idEqual = this.Id.Equals(server.Id);
            bool urlEqual = this.URL.Equals(server.URL);

            return idEqual && urlEqual;
        }

        public override bool Equals(object obj)
        {
            if ((object)obj == null)
            {
                return false;
            }

            return obj is ISPServer ? this.Equals(obj as ISPServer) : false;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode() ^ this.URL.GetHashCode();
        }
    }
}
