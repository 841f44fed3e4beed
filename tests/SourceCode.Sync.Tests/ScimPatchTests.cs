/*
 * Applies SCIM PATCH documents to deserialized users and checks the outcome. The Patch helper
 * builds the request JSON with ScimValidationTests.Patch, deserializes it as a ScimUserPatch and
 * returns what Apply gives back, so each test reassigns its user to the result.
 */
using System.Linq;
using Newtonsoft.Json;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Models.Scim.Patching;
using Xunit;

namespace SourceCode.Sync.Tests
{
    /// <summary>
    /// SCIM patch requests applied to a user, as the sync client applies them before it stores it.
    /// </summary>
    public class ScimPatchTests
    {
        private static ScimUser Patch(ScimUser user, string op, string path, string value)
            => JsonConvert.DeserializeObject<ScimUserPatch>(ScimValidationTests.Patch(op, path, value)).Apply(user);

        [Fact]
        public void AFilteredPathChangesOnlyTheValuesItSelects()
        {
            var bob = JsonConvert.DeserializeObject<ScimUser>("{\"userName\":\"bob\",\"emails\":[{\"value\":\"bob@work.test\",\"type\":\"work\"},{\"value\":\"bob@home.test\",\"type\":\"home\"}]}");

            // The escaped quotes reach the JSON as \", so the path reads emails[type eq
            // "work"].value and selects only the work address.
            bob = Patch(bob, "replace", "emails[type eq \\\"work\\\"].value", "\"robert@work.test\"");

            // Order is kept and the unselected home entry is left untouched.
            Assert.Equal(new[] { "robert@work.test", "bob@home.test" }, bob.Emails.Select(e => e.Value).ToArray());
        }

        [Fact]
        public void AddingAnAbsentReadOnlyAttributeIsRefusedAsAMutabilityError()
        {
            var bob = JsonConvert.DeserializeObject<ScimUser>("{\"userName\":\"bob\"}");

            // The enterprise manager's displayName is read-only, so adding it to a user with no
            // manager is refused.
            var refusal = Assert.Throws<ScimModelException>(() => Patch(bob, "add", "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User:manager.displayName", "\"Ann\""));

            // The exception's ErrorKind, not just its type, marks the refusal as a mutability
            // error.
            Assert.Equal(ScimErrorKind.Mutability, refusal.ErrorKind);
        }
    }
}
