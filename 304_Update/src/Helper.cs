using SourceCode.Install.VariableStore;
using System.Collections.Generic;
using System.Windows;
using Update.Popups;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using System.Linq;
using SourceCode.Install.Security;

namespace Update
{
    public static class Helper
    {
        /// <summary>
        /// Component IDs whose update needs the service account password. Only components being
        /// added are checked against this list.
        /// </summary>
        public static List<string> ComponentIdsRequiringPassword = new List<string> { "PDF" };
        
        /// <summary>
        /// Checks if the service account password will be required to update the components.
        /// </summary>
        public static bool ServiceAccountPasswordRequired(List<InstallPackage> packages)
        {
            // Only components with ComponentAction.Install count, so a package whose password
            // component is skipped never triggers the prompt.
            return packages.SelectMany(p => p.Components).Any(comp => comp.ComponentAction == ComponentAction.Install && ComponentIdsRequiringPassword.Contains(comp.ID));
        }

        /// <summary>
        /// Obtains the CALRELIO service account password from the host server arguments.  First, validate whether or not it is valid.  If not valid,  prompt the user (optionally).
        /// </summary>
        /// <param name="owner">Parent form/window.  PParameter is optional.</param>
        /// <param name="promptIfInvalid">If true, prompt the user for the password if the password in the host server arguments is invalid.  Parameter is optional.</param>
        public static bool GetServiceAccountPassword(Window owner, bool promptIfInvalid = true)
        {
            var hostArgument = Store.GetVariable("[HOSTSERVERARGS]");
            // The password is first taken from the host server arguments, so a valid stored value
            // avoids any prompt.
            var password = RedactionHelper.ExtractPasswordFromArgument(hostArgument);

            if (UserAccounts.IsValidPassword(Store.GetVariable("[USERSNAME]"), password))
            {
                //Save it to the variable store, so it can be used to update the components.
                Store.SetVariable("[USERSPASS]", password, VariableType.Normal, false);
            }
            else if (promptIfInvalid)
            {
                // Repeats until a valid password is entered or the dialog is cancelled; an invalid
                // entry simply shows the box again.
                do
                {
                    var passwordBox = new SimplePasswordBox(owner, "CALRELIO Service Account Password");
                    if (passwordBox.ShowDialog() == false)
                    {
                        // Cancelling returns false and leaves [USERSPASS] unchanged.
                        return false;
                    }
                    password = passwordBox.Input;

                } while (!UserAccounts.IsValidPassword(Store.GetVariable("[USERSNAME]"), password));

                Store.SetVariable("[USERSPASS]", password, VariableType.Normal, false);
            }
            
            // Also returns true when the password is invalid and promptIfInvalid is false, so
            // callers cannot treat true as proof of a valid password.
            return true;
        }
    }
}
