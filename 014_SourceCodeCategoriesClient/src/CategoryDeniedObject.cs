/*
 * Records an object that was denied for a category, together with the identity it was denied for,
 * and moves it to and from an ArchiveX stream. Save writes the name, data type, GUID, category
 * path, identity name and identity type (as a byte). Create reads them back in that same order, so
 * the two methods must change together.
 */
using System;
using SourceCode.Serialization;

namespace SourceCode.Categories.Client {
    /// <summary>
    /// Used to capture information about denied categrory records
    /// </summary>
    public class CategoryDeniedObject {
        public string Name { get; internal set; }
        public string DataType { get; internal set; }
        public Guid Guid { get; internal set; }
        public string CategoryPath { get; internal set; }
        public string IdentityFQN { get; internal set; }
        public Hosting.Server.Interfaces.IdentityType IdentityType { get; internal set; }

        /// <summary>
        /// Uses no identity name and the User identity type.
        /// </summary>
        public CategoryDeniedObject(string name, string dataType, System.Guid guid, string categoryPath) : this(name, dataType, guid, categoryPath, null, Hosting.Server.Interfaces.IdentityType.User) {
        }

        public CategoryDeniedObject(string name, string dataType, System.Guid guid, string categoryPath, string identityFQN, Hosting.Server.Interfaces.IdentityType identityType) {
            // Empty strings are rejected just like null for name and data type, and Guid.Empty
            // throws ArgumentOutOfRangeException. Category path and identity name may be null.
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }
            if (string.IsNullOrEmpty(dataType)) {
                throw new ArgumentNullException("dataType");
            }
            if (guid.Equals(System.Guid.Empty)) {
                throw new ArgumentOutOfRangeException("guid");
            }

            Name = name;
            DataType = dataType;
            Guid = guid;
            CategoryPath = categoryPath;
            IdentityFQN = identityFQN;
            IdentityType = identityType;
        }

        public static CategoryDeniedObject Create(ArchiveX ax) {
            if (null == ax) {
                throw new ArgumentNullException("ax");
            }

            // Arguments are evaluated left to right, so fields are read in the order Save wrote
            // them. The values then pass through the validating constructor, which throws on an
            // empty name, data type or Guid.
            return new CategoryDeniedObject(ax.GetString(), ax.GetString(), ax.GetGuid(), ax.GetString(), ax.GetString(), (Hosting.Server.Interfaces.IdentityType)ax.GetByte());
        }

        /// <summary>
        /// Serializes the object with the CM client
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX"/> trasport object stream to serialize to</param>
        public void Save(ArchiveX ax) {
            if (null == ax) {
                throw new ArgumentNullException("ax");
            }

            ax.AddString(this.Name);
            ax.AddString(this.DataType);
            ax.AddGuid(this.Guid);
            ax.AddString(this.CategoryPath);
            ax.AddString(this.IdentityFQN);
            // The identity type is stored as one byte, so only values from 0 to 255 come back
            // unchanged.
            ax.AddByte((byte)this.IdentityType);
        }
    }
}
