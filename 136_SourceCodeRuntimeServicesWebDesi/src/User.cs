/*
 * Describes a user by a value string plus optional email, display name and resolver.
 */
namespace SourceCode.Runtime.Services.WebDesigner
{
    public class User
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string Resolver { get; set; }
        public string Value { get; set; }

        public User(string value, string email, string displayName, string resolver)
        {
            Email = email;
            DisplayName = displayName;
            Resolver = resolver;
            Value = value;
        }
        /// <summary>
        /// Email, DisplayName and Resolver stay null when only the value is given.
        /// </summary>
        public User(string value)
        {
            Value = value;
        }
    }
}
