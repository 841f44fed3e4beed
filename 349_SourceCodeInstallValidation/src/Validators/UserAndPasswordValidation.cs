/*
 * Extends the password check with a user name that is also written out. Commit stores the password
 * under OutputVariable and the user under OutputUser, and both names are reported as outputs.
 * Validation itself is inherited unchanged. EnableUserInput is a string, "true" by default,
 * resolved through smart variables.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Validation.Validators
{
    public class UserAndPasswordValidation : PasswordValidation
    {
        public string EnableUserInput { get; set; } = "true";

        internal UserAndPasswordValidation() : base()
        {
            InputType = ValidatorType.UserAndPassword;
        }

        public string OutputUser { get; set; }

        public override void Tokenize()
        {
            base.Tokenize();
            EnableUserInput = SmartVariables.GetSmartVariable(EnableUserInput);

            Log.WriteDebug("EnableUserInput: {0}", EnableUserInput);
        }

        public override void Commit()
        {
            Log.Write("Update password variable");
            Store.SetVariable(OutputVariable, Password, VariableType.Normal);
            Store.SetVariable(OutputUser, User, VariableType.Normal);
        }

        public override string[] GetOutputVariables()
        {
            return new string[] { OutputVariable, OutputUser };
        }
    }
}
