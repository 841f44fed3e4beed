using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using Update.Popups;
using SourceCode.Install.Security;
using SourceCode.Install.VariableStore;

namespace Update
{
	/// <summary>
	/// Provides password retrieval and state helpers for the Update micro version.
	/// </summary>
	public static class MicroPasswordHelper
	{
		/// <summary>
		/// Nothing here adds to this list, so while it stays empty ServiceAccountPasswordRequired
		/// always returns false.
		/// </summary>
		private static readonly List<string> NewComponentsRequiringPassword = new List<string>();

		/// <summary>
		/// Determines whether the configured service account password is required because any of the packages contain
		/// components that need a new service account password.
		/// </summary>
		/// <param name="packages">Packages selected for installation.</param>
		/// <returns><c>true</c> when at least one component requires it; otherwise <c>false</c>.</returns>
		public static bool ServiceAccountPasswordRequired(List<InstallPackage> packages)
		{
			// Only components being added count; an ID in the list on a component with any other
			// action never triggers the requirement.
			return packages.SelectMany(p => p.Components).Any(comp =>
				comp.ComponentAction == ComponentAction.Install && NewComponentsRequiringPassword.Contains(comp.ID));
		}

		/// <summary>
		/// Loads the service account password from host server args.
		/// </summary>
		/// <param name="owner">Owner window for modal prompts.</param>
		/// <param name="promptIfInvalid">Whether to prompt when the password in args is invalid.</param>
		/// <returns><c>false</c> when the prompt is cancelled; otherwise <c>true</c>.</returns>
		public static bool LoadServiceAccountPasswordFromHostServerArgs(Window owner, bool promptIfInvalid = true)
		{
			string password = RedactionHelper.ExtractPasswordFromArgument(Store.GetVariable("[HOSTSERVERARGS]"));
			if (UserAccounts.IsValidPassword(Store.GetVariable("[USERSNAME]"), password))
			{
				Store.SetVariable("[USERSPASS]", password, VariableType.Normal, false);
			}
			else if (promptIfInvalid)
			{
				string inputPassword;
				// Repeats until the entered password validates for the same [USERSNAME]; there is
				// no retry limit, so only a valid entry or cancelling ends the loop.
				do
				{
					SimplePasswordBox simplePasswordBox = new SimplePasswordBox(owner, "CALRELIO Service Account Password");
					// ShowDialog returns a nullable bool, so only an explicit false counts as
					// cancel; [USERSPASS] is left untouched then.
					if (simplePasswordBox.ShowDialog() == false)
						return false;
					inputPassword = simplePasswordBox.Input;
				} while (!UserAccounts.IsValidPassword(Store.GetVariable("[USERSNAME]"), inputPassword));
				Store.SetVariable("[USERSPASS]", inputPassword, VariableType.Normal, false);
			}

			// Also reached when the args password is invalid and promptIfInvalid is false: nothing
			// is stored, yet the result is still true, so true does not mean a password was set.
			return true;
		}
	}
}
