using System;

namespace SourceCode.Models.Scim
{
    /// <summary>
    /// The key a new resource is stored under, worked out from its unique attribute: the userName
    /// of a user and the displayName of a group, lower-cased because SCIM compares them without case.
    /// </summary>
    public static class ScimResourceExtensions
    {
        public static string GenerateKey(this ScimUser user) => GenerateKey(user?.Username, nameof(ScimUser.Username));

        public static string GenerateKey(this ScimGroup group) => GenerateKey(group?.DisplayName, nameof(ScimGroup.DisplayName));

        private static string GenerateKey(string value, string attribute)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(attribute);
            }

            return value.Trim().ToLowerInvariant();
        }
    }
}
