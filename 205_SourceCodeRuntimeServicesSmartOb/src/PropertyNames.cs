/*
 * Property-name constants shared by the deployment code, such as Guid and Path for services; each
 * value comes from nameof, so renaming a constant also changes the string it holds.
 */
namespace SourceCode.Runtime.Services.SmartObjects
{
    public class PropertyNames
    {
        public const string AssociationType = nameof(AssociationType);
        public const string Extra = nameof(Extra);
        public const string Guid = nameof(Guid);
        public const string Impersonate = nameof(Impersonate);
        public const string Password = nameof(Password);
        public const string Path = nameof(Path);
        public const string SecurityProvider = nameof(SecurityProvider);
        public const string UserName = nameof(UserName);
    }
}
