/*
 * Holds a user's details as strings, set property by property or through the constructor, which
 * takes untyped values and turns each into a string.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    public class UserResult
    {
        public string FQN { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Manager { get; set; }
        public string ObjectSID { get; set; }

        public UserResult()
        { }

        public UserResult(object fqn, object name, object description, object displayName, object email, object manager, object objectSID)
        {
            // A null argument leaves its property null instead of throwing; any other value
            // becomes its ToString text, so a boxed 5 becomes "5".
            this.FQN = fqn?.ToString();
            this.Name = name?.ToString();
            this.Description = description?.ToString();
            this.DisplayName = displayName?.ToString();
            this.Email = email?.ToString();
            this.Manager = manager?.ToString();
            this.ObjectSID = objectSID?.ToString();
        }
    }
}
