/*
 * Represents a dependency identified by its class and system name, with equality over both fields
 * and a separate checksum that mixes both.
 */
using System;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

namespace SourceCode.SmartObjects.Runtime
{
    public class Dependency: IEquatable<Dependency>
    {
        public const string SmartObjectClass = "SmartObject";

        public string Class { get; set; }
        public string SystemName { get; set; }

        public bool Equals(Dependency other)
        {
            if (other == null) { return false; }

            return SystemName == other.SystemName && Class == other.Class;
        }

        /// <summary>
        /// Anything that is not a Dependency, including null, becomes null through the cast and so
        /// compares unequal.
        /// </summary>
        public override bool Equals(object other)
        {
            return Equals(other as Dependency);
        }

        public int GetCheckSum()
        {
            return HashCode.Hash(HashCode.Hash(17, SystemName), Class);
        }

        /// <summary>
        /// Hashes only SystemName; objects that are equal share a SystemName, so this agrees with
        /// Equals, but dependencies differing only by Class share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Hash(17, SystemName);
        }
    }
}
