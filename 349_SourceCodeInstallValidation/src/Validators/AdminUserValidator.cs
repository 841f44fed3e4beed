/*
 * Adds a rule to the user-and-password check: the account must be a local administrator, and
 * Message is set only when this second rule fails.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.Security;

namespace SourceCode.Install.Validation.Validators
{
    public class AdminUserValidator : UserAndPasswordValidation
    {
        public override bool Validate()
        {
            if (base.Validate())
            {
                if (UserAccounts.UserIsAdmin(User))
                {
                    return true;
                }

                Message = $"{User} is not a local administrator.";
                return false;
            }

            return false;
        }
    }
}
