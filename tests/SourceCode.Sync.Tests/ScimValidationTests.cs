/*
 * Exercises the SCIM create and patch validators against a ScimStore filled per test. Each
 * validator takes the deserialized request, the store and provider and instance names, and offers
 * IsValid, an async boolean, and Validate, which throws ScimRequestProcessingException; Refusal
 * requires both to refuse and returns the exception so a test can read its status code and
 * message. xUnit builds a new class instance for every test, so _store starts empty each time.
 */
using System.Net;
using Newtonsoft.Json;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Models.Scim.Patching;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Runtime.Validation;
using Xunit;

namespace SourceCode.Sync.Tests
{
    /// <summary>
    /// SCIM requests as the local sync client reads them: the JSON body deserialized, then checked
    /// against the stored identities before a sync runs.
    /// </summary>
    public class ScimValidationTests
    {
        private readonly ScimStore _store = new ScimStore();

        /// <summary>
        /// Builds a one-operation PATCH body; value is inserted raw, so callers pass JSON text such
        /// as a quoted string or an array, while path is placed inside quotes and needs its own
        /// escaping.
        /// </summary>
        internal static string Patch(string op, string path, string value)
            => "{\"schemas\":[\"" + ScimPatch.Urn + "\"],\"Operations\":[{\"op\":\"" + op + "\",\"path\":\"" + path + "\",\"value\":" + value + "}]}";

        private ScimRequestProcessingException Refusal(IValidator validator)
        {
            // IsValid must report false before Validate is asked to throw, so both routes are held
            // to the same refusal.
            Assert.False(validator.IsValid().GetAwaiter().GetResult());
            return Assert.Throws<ScimRequestProcessingException>(() => validator.Validate());
        }

        [Fact]
        public void ACreatedUserIsADuplicateUnlessItsStoredNamesakeIsDeletedAndItsManagerMustExist()
        {
            var bob = JsonConvert.DeserializeObject<ScimUser>("{\"userName\":\"Bob@Denallix.com\"}");
            // The stored key is lower case while the request's userName is mixed case, so the
            // duplicate check must ignore case to give Conflict.
            _store.Add("b1", "bob@denallix.com", IdentityType.User);
            Assert.Equal(HttpStatusCode.Conflict, Refusal(new UserCreateValidator(bob, _store, "SCIM", "i1")).StatusCode);

            // Once the stored namesake is Deleted, the same name is free for a new user.
            _store.Identities[0].Status = IdentityStatus.Deleted;
            Assert.True(new UserCreateValidator(bob, _store, "SCIM", "i1").IsValid().GetAwaiter().GetResult());

            // The manager is referenced by SCIM id b1, which is still stored but now Deleted, and
            // a deleted manager counts as not existing.
            var sue = JsonConvert.DeserializeObject<ScimUser>("{\"userName\":\"sue\",\"urn:ietf:params:scim:schemas:extension:enterprise:2.0:User\":{\"manager\":{\"value\":\"b1\"}}}");
            Assert.Equal("Manager does not exist.", Refusal(new UserCreateValidator(sue, _store, "SCIM", "i1")).Message);
        }

        [Fact]
        public void AGroupNeedsAllItsMembers()
        {
            _store.Add("s1", "sue", IdentityType.User);
            // s1 is stored and x9 is not, so one unknown member makes the whole group a
            // BadRequest.
            var team = JsonConvert.DeserializeObject<ScimGroup>("{\"displayName\":\"Team\",\"members\":[{\"value\":\"s1\"},{\"value\":\"x9\"}]}");
            Assert.Equal(HttpStatusCode.BadRequest, Refusal(new GroupCreateValidator(team, _store, "SCIM", "i1")).StatusCode);

            _store.Add("x9", "ann", IdentityType.User);
            Assert.True(new GroupCreateValidator(team, _store, "SCIM", "i1").IsValid().GetAwaiter().GetResult());
        }

        [Fact]
        public void APatchAppliesToTheStoredUserWhoseIdItNamesAndTheResultMustStillBeValid()
        {
            var bob = _store.Add("b1", "bob", IdentityType.User);
            var rename = JsonConvert.DeserializeObject<ScimUserPatch>(Patch("replace", "displayName", "\"Robert\""));

            // With no stored user passed in the patch has nothing to apply to and is NotFound,
            // even though the store holds b1.
            Assert.Equal(HttpStatusCode.NotFound, Refusal(new UserPatchValidator(rename, _store, "SCIM", "i1", "b1", null)).StatusCode);
            // The id named in the request must match the passed user's SCIM id.
            Assert.Equal("Resource identifier mismatch.", Refusal(new UserPatchValidator(rename, _store, "SCIM", "i1", "b2", bob)).Message);

            // "B1" against b1 passes, so the id comparison ignores case; a successful check also
            // marks the patch as HasChanged.
            Assert.True(new UserPatchValidator(rename, _store, "SCIM", "i1", "B1", bob).IsValid().GetAwaiter().GetResult());
            Assert.True(rename.HasChanged);

            // The operation itself is well formed, but the patched user would hold an invalid
            // email, so the check runs on the result as well as on the operation.
            var badEmail = JsonConvert.DeserializeObject<ScimUserPatch>(Patch("add", "emails", "[{\"value\":\"not-an-address\"}]"));
            var refusal = Refusal(new UserPatchValidator(badEmail, _store, "SCIM", "i1", "b1", bob));
            Assert.Equal(HttpStatusCode.BadRequest, refusal.StatusCode);
            Assert.Contains("email", refusal.Message);

            // An op outside the SCIM set of add, remove and replace is a BadRequest too.
            var unknownOp = JsonConvert.DeserializeObject<ScimUserPatch>(Patch("move", "displayName", "\"Robert\""));
            Assert.Equal(HttpStatusCode.BadRequest, Refusal(new UserPatchValidator(unknownOp, _store, "SCIM", "i1", "b1", bob)).StatusCode);
        }
    }
}
