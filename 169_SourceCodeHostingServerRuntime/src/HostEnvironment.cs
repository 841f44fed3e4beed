/*
 * Holds a fixed description of the hosting environment: numeric id, name, GUID, licensed product
 * and product version. The constructor sets each value once and read-only properties expose it.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Licensing;

namespace SourceCode.Hosting.Server.Runtime
{
    class HostEnvironment : IHostEnvironment
    {
        /// <summary>
        /// Name, guid and productVersion are validated and id is accepted unchecked. The
        /// productVersion check runs after four properties are already set, but the throw still
        /// aborts construction, so no half-filled instance escapes.
        /// </summary>
        public HostEnvironment(int id, string name, Guid guid, LicenseProduct product, string productVersion)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (guid == Guid.Empty)
            {
                throw new ArgumentException("guid");
            }

            Name = name;
            ID = id;
            Guid = guid;
            Product = product;
            if (string.IsNullOrEmpty(productVersion))
            {
                throw new ArgumentNullException("productVersion");
            }
            ProductVersion = productVersion;
        }

        #region IHostEnvironment Implementation

        public int ID { get; }

        public string Name { get; }

        public Guid Guid { get; }

        public LicenseProduct Product { get; }

        public string ProductVersion { get; }

        #endregion IHostEnvironment Implementation
    }
}
