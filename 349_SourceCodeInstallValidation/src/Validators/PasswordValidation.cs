/*
 * Verifies a user's password through a replaceable delegate that calls
 * UserAccounts.IsValidPassword by default. Tokenize resolves the user name and decrypts any
 * password already stored under OutputVariable. Validate fails on an empty password without
 * calling the delegate, and Commit writes the password back.
 */
using System;
using System.Xml.Serialization;
using SourceCode.Install.Logging;
using SourceCode.Install.Security;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Validation.Validators
{
    [Serializable]
    public class PasswordValidation : ValidatorBase
    {
        public override string Message { get; set; } = "Incorrect user name or password.";
        
        [NonSerialized]
        [XmlIgnore]
        public ValidatePasswordMethod PasswordValidator = SourceCode.Install.Security.UserAccounts.IsValidPassword;

        /// <summary>
        /// Leaves InputType at its default, unlike the parameterless constructor.
        /// </summary>
        public PasswordValidation(string user)
        {
            User = user;
        }

        internal PasswordValidation()
        {
            InputType = ValidatorType.Password;
        }

        public string Password { get; set; }
        public string User { get; set; }
        
        public override void Commit()
        {
            Log.Write("Update password variable");
            Store.SetVariable(OutputVariable, Password, VariableType.Normal);
        }

        public override void Tokenize()
        {
            User = SmartVariables.GetSmartVariable(User);
            if (Store.VariableExists(OutputVariable))
            {
                // The stored value is decrypted before use. With no stored variable, Password
                // becomes empty and Validate fails.
                Password = Security.Encryption.DecryptAndDecode(SmartVariables.GetSmartVariable(OutputVariable));
            }
            else
            {
                Password = "";
            }

            Log.WriteDebug("User: {0}", User);
            Log.WriteDebug("Password set: {0}", !string.IsNullOrEmpty(Password));
        }

        public override bool Validate()
        {
            if (string.IsNullOrEmpty(Password))
            {
                Log.Write("Password empty.");
                return false;
            }

            var result = PasswordValidator(User, Password);
            Log.Write($"Password valid: {result}");
            return result;
        }
    }
}
