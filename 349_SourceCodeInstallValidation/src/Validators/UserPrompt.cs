/*
 * Fills a user and password from the variable store, checks them, and writes them back. Tokenize
 * takes the user from the stored output variable, or else from DefaultUser, and decrypts any
 * stored password. Validate rejects an empty password or user, then hands both to
 * PasswordValidator. Commit adds the current domain to an unqualified user name and saves both
 * values as global variables.
 */
namespace SourceCode.Install.Validation.Validators
{
    using System;
    using System.Xml.Serialization;
    using SourceCode.Install.Logging;
    using SourceCode.Install.Security;
    using SourceCode.Install.VariableStore;

    [Serializable]
    public class UserPrompt : IValidator
    {
        /// <summary>
        /// Marked to be left out of both binary and XML serialization; it defaults to
        /// UserAccounts.IsValidPassword and can be replaced.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public ValidatePasswordMethod PasswordValidator = UserAccounts.IsValidPassword;

        internal UserPrompt()
        {
            this.InputType = ValidatorType.UserPrompt;
        }

        public string Condition { get; set; }

        public ValidatorType InputType { get; set; }

        public string Label { get; set; }

        public string Message { get; set; }

        public string ExtraMessage { get; set; }

        public string OutputVariable { get; set; }

        public string PasswordOutputVariable { get; set; }

        public string Password { get; set; }

        public string User { get; set; }

        public string DefaultUser { get; set; }

        public bool MessageOnly { get; set; }

        public void Commit()
        {
            // A leading backslash gets the domain added ("\bob" becomes "DOMAIN\bob"), as does a
            // bare name ("bob"); "CORP\bob" and "bob@corp" are kept unchanged.
            if (this.User.Contains("\\"))
            {
                var userSplit = this.User.Split('\\');
                if (userSplit[0].Length == 0)
                {
                    this.User = String.Format("{0}\\{1}", Environment.UserDomainName, userSplit[1]);
                }
            }
            else if (!this.User.Contains("@"))
            {
                this.User = String.Format("{0}\\{1}", Environment.UserDomainName, this.User);
            }

            Log.Write("Update user + password variables");

            Store.SetVariable(this.OutputVariable, this.User, VariableType.Global);
            Store.SetVariable(this.PasswordOutputVariable, this.Password, VariableType.Global);
        }

        public void Tokenize()
        {
            if (Store.VariableExists(this.OutputVariable))
            {
                // A stored value takes precedence over DefaultUser; if neither exists, User keeps
                // its current value.
                this.User = Store.Variables.ReplaceVariables(this.OutputVariable, false);
            }
            else if (!String.IsNullOrEmpty(this.DefaultUser))
            {
                this.User = Store.Variables.ReplaceVariables(this.DefaultUser, false);
            }

            if (Store.VariableExists(this.PasswordOutputVariable))
            {
                // The stored password is decrypted; if none exists the password becomes empty,
                // which Validate then rejects.
                this.Password = Security.Encryption.DecryptAndDecode(Store.Variables.ReplaceVariables(this.PasswordOutputVariable, false));
            }
            else
            {
                this.Password = "";
            }

            Log.WriteDebug(String.Format("User: {0}", this.User));
            // Only whether a password is present is logged, not its value.
            Log.WriteDebug(String.Format("Password set: {0}", !String.IsNullOrEmpty(this.Password)));
        }

        public bool Validate()
        {
            if (String.IsNullOrEmpty(this.Password))
            {
                Log.Write("Password empty.");
                return false;
            }

            if (String.IsNullOrEmpty(this.User))
            {
                Log.Write("User empty.");
                return false;
            }

            // Reached only when both values are non-empty.
            bool valid = this.PasswordValidator(this.User, this.Password);

            Log.Write(String.Format("Password valid: {0}", valid));

            return valid;
        }
    }
}
