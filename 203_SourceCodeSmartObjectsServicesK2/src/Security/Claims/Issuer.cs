/*
 * Converts claims issuers between the platform model and this service model, one at a time or as
 * lazy sequences, so service methods can return and accept issuers with the same seven properties.
 * Platform-to-service conversion goes through CopyTo, which fills an existing instance from a
 * platform issuer. The reverse direction builds a new platform object with an initializer. Both
 * sequence helpers pass their input through EmptyIfNull before enumerating it.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Security.Claims
{
    public class Issuer
    {
        public string Description { get; set; }
        public int ID { get; set; }
        public string IssuerName { get; set; }
        public string Name { get; set; }
        public string Thumbprint { get; set; }
        public string Uri { get; set; }
        public bool UseForLogin { get; set; }

        /// <summary>
        /// Creates an empty instance and lets CopyTo overwrite every property from value.
        /// </summary>
        internal static Issuer Convert(SourceCode.Security.Claims.Issuer value)
        {
            Issuer issuer = new Issuer();
            issuer.CopyTo(value);
            return issuer;
        }

        internal static SourceCode.Security.Claims.Issuer Convert(Issuer value)
        {
            return new SourceCode.Security.Claims.Issuer()
            {
                Description = value.Description,
                ID = value.ID,
                IssuerName = value.IssuerName,
                Name = value.Name,
                Thumbprint = value.Thumbprint,
                Uri = value.Uri,
                UseForLogin = value.UseForLogin,
            };
        }

        /// <summary>
        /// Data flows from the argument into this instance; the platform issuer is only read, never
        /// changed.
        /// </summary>
        internal void CopyTo(SourceCode.Security.Claims.Issuer value)
        {
            this.Description = value.Description;
            this.ID = value.ID;
            this.IssuerName = value.IssuerName;
            this.Name = value.Name;
            this.Thumbprint = value.Thumbprint;
            this.Uri = value.Uri;
            this.UseForLogin = value.UseForLogin;
        }

        /// <summary>
        /// The overload is chosen by element type. Both overloads are deferred, so nothing is
        /// converted until the result is enumerated, and each enumeration converts again.
        /// </summary>
        internal static IEnumerable<Issuer> GetEnumerable(IEnumerable<SourceCode.Security.Claims.Issuer> values)
        {
            foreach (SourceCode.Security.Claims.Issuer value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }

        internal static IEnumerable<SourceCode.Security.Claims.Issuer> GetEnumerable(IEnumerable<Issuer> values)
        {
            foreach (Issuer value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }
    }
}
