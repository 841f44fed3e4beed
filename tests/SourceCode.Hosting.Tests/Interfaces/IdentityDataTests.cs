/*
 * Checks IdentityData serialization round trips and equality rules. Groups are built through one
 * helper that sets Description and Email properties.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SourceCode.Hosting.Server.Interfaces;
using Xunit;

namespace SourceCode.Hosting.Tests.Interfaces
{
    public class IdentityDataTests
    {
        /// <summary>
        /// Email is always the same, so tests vary only the name and the Description property.
        /// </summary>
        private static IdentityData Group(string fqn, string description)
        {
            return new IdentityData(new FQName(fqn), IdentityType.Group,
                new Dictionary<string, object> { { "Description", description }, { "Email", "sales@corp" } });
        }

        [Fact]
        public void SerializationRoundTripKeepsNameTypeAndProperties()
        {
            IdentityData original = Group(@"K2:CORP\Sales", "Sales team");

            // BinaryFormatter round trip, so IdentityData and everything it holds must be
            // serializable.
            var formatter = new BinaryFormatter();
            IdentityData copy;
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, original);
                stream.Position = 0;
                copy = (IdentityData)formatter.Deserialize(stream);
            }

            // The copy equals the original and keeps the FQN and properties.
            Assert.Equal(original, copy);
            Assert.Equal(@"K2:CORP\Sales", copy.FullyQualifiedName.FQN);
            Assert.Equal("Sales team", copy.Properties["Description"]);
        }

        [Fact]
        public void EqualityIgnoresNameCaseButNotPropertyValuesOrType()
        {
            IdentityData a = Group(@"K2:CORP\Sales", "Sales team");

            // Equality ignores name case but compares property values and identity type.
            Assert.Equal(a, Group(@"k2:corp\SALES", "Sales team"));
            Assert.NotEqual(a, Group(@"K2:CORP\Sales", "Other"));
            Assert.NotEqual(a, new IdentityData(new FQName(@"K2:CORP\Sales"), IdentityType.User, a.Properties));
        }
    }
}
