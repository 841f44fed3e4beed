/*
 * Provides user and group maintenance over one domain PrincipalContext that is opened in the
 * constructor and shared by every call. Each operation resolves objects through the
 * IActiveDirectoryObjectProvider, changes them, and saves them. Failures whose inner exception is
 * a DirectoryServicesCOMException are rethrown as ActiveDirectionException, usually with a
 * resource message. Existence checks run first and throw the typed already-exists or not-exists
 * exceptions. Dispose releases the shared context.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using SourceCode.Security.AccountManagement.Exceptions;
using SourceCode.Security.AccountManagement.Extensions;

namespace SourceCode.Security.AccountManagement
{
    public class AccountManagement : IAccountManagement
    {
	    /// <summary>
	    /// Created once by the provider and used for every lookup that is not redirected to another
	    /// domain. It is released only by Dispose.
	    /// </summary>
	    private PrincipalContext _context;

		public IActiveDirectoryObjectProvider ActiveDirectoryObjects { get; private set; }

        public AccountManagement(string domain, string container, bool useSSL)
            : this(new ActiveDirectoryObjectProvider(), domain, container, useSSL)
        {
        }

	    /// <summary>
	    /// Stored so that contexts opened for other domains in FindExistingGroup use the same SSL
	    /// choice as the main context.
	    /// </summary>
	    private bool _useSSL = true;
        public AccountManagement(IActiveDirectoryObjectProvider adProvider, string domain, string container, bool useSSL)
        {
			ActiveDirectoryObjects = adProvider;
            _context = adProvider.GetDomainPrincipalContext(domain, container, useSSL);
	        _useSSL = useSSL;
        }

		//only call once for each user
		public string CreateADUser(ADProperties props)
		{
			try
			{
				var accountName = props.SamAccountName;
				// Checks for the account before creating it, so a duplicate name fails with
				// UserAlreadyExistsException before anything is written.
				ThrowExceptionIfUserExists(accountName);

				using (var newUser = ActiveDirectoryObjects.GetNewActiveDirectoryUser(_context, props))
				{
					// The empty exclusion list maps every supplied property onto the new user.
					newUser.MapProperties(props, new string[0]);
					// The first save commits the object, and its flags are then changed and
					// committed by the second save.
					newUser.Save();

					newUser.UserAccountControl = newUser.UserAccountControl - 34;
					// Bit 2 is put back only when the account reads as disabled after the first
					// save, so the enabled state that the first save produced decides the final
					// flags.
					if (newUser.AccountDisabled)
						newUser.UserAccountControl = newUser.UserAccountControl + 2;

					newUser.Save();

					// The distinguished name is read after both saves, so it reflects the stored
					// object.
					return newUser.DistinguishedName;
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DirectoryServicesCOMException)
				{
					throw new ActiveDirectionException(Properties.Resources.ErrorUserCouldNotBeCreated,
						(DirectoryServicesCOMException)ex.InnerException);
				}
				throw ex;
			}
		}

		public void UpdateADUser(ADProperties props)
		{
			try
			{
				var accountName = props.SamAccountName;

				using (var user = FindExistingUser(accountName))
				{
					var excludeList = new string[] {"Name"};
					// Of the validation checks, the first throws the same message as the second.
					// In effect, ChangePasswordAtLogon with CannotChangePassword gives one
					// warning, and ChangePasswordAtLogon with PasswordNeverExpires gives another.
					// They run before mapping, so a rejected request writes nothing.
					if (props.ContainsKey("ChangePasswordAtLogon") && props["ChangePasswordAtLogon"].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) && props.ContainsKey("CannotChangePassword") && props["CannotChangePassword"].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) && props.ContainsKey("PasswordNeverExpires") && props["PasswordNeverExpires"].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase))
					{
						throw new Exception(Properties.Resources.WarningCannotSelectBothMustChangePasswordAndCannotChangePassword);
					}
					if (props.ContainsKey("ChangePasswordAtLogon") && props["ChangePasswordAtLogon"].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) && props.ContainsKey("CannotChangePassword") && props["CannotChangePassword"].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase))
						throw new Exception(Properties.Resources.WarningCannotSelectBothMustChangePasswordAndCannotChangePassword);

					if (props.ContainsKey("ChangePasswordAtLogon") && props["ChangePasswordAtLogon"].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) && props.ContainsKey("PasswordNeverExpires") && props["PasswordNeverExpires"].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase))
						throw new Exception(Properties.Resources.WarningPasswordNeverExpires);

					// Name is excluded, so an update never changes the user's name.
					user.MapProperties(props, excludeList);
					user.Save();

					// The password is set separately after the save, and only when a Password key
					// is supplied.
					if (props.ContainsKey("Password"))
						user.SetPassword(props["Password"]);
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DirectoryServicesCOMException)
				{
					throw new ActiveDirectionException(Properties.Resources.ErrorUserCouldNotBeUpdated,
						(DirectoryServicesCOMException)ex.InnerException);
				}
				throw ex;
			}
		}

		public void DisableADUser(string name)
		{
			try
			{
				using (var user = FindExistingUser(name))
				{
					user.Enabled = false;
					user.Save();
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DirectoryServicesCOMException)
				{
					throw new ActiveDirectionException(
						Properties.Resources.ErrorUserCouldNotBeDisabled, (DirectoryServicesCOMException)ex.InnerException);
				}
				throw ex;
			}
		}

		public void AddUserToGroups(string name, params string[] groups)
		{
			try
			{
				using (var user = FindExistingUser(name))
				{
					foreach (var groupName in groups)
					{
						var group = FindExistingGroup(groupName);
						// Each group is saved even when the user was already a member. If a later
						// group fails, the groups already processed stay saved.
						if (!group.HasMember(user))
						{
							group.AddMember(user);
						}
						group.Save();
					}
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DirectoryServicesCOMException)
				{
					// This one pair of COM error code and extended error is reported with the
					// LDAP_NO_IMPERSONATION resource message instead of the general wrapper.
					if (((DirectoryServicesCOMException)ex.InnerException).ErrorCode == -2147016672 && ((DirectoryServicesCOMException)ex.InnerException).ExtendedError == 1244)
					{
						throw new Exception(Properties.Resources.LDAP_NO_IMPERSONATION, ex.InnerException);
					}

					throw new ActiveDirectionException((DirectoryServicesCOMException) ex.InnerException);
				}
				throw ex;
			}
		}

		public void RemoveUserFromGroups(string name, string[] groups)
		{
			try
			{
				using (var user = FindExistingUser(name))
				{
					foreach (var groupName in groups)
					{
						var group = FindExistingGroup(groupName);
						if (group.HasMember(user))
						{
							group.RemoveMember(user);
						}
						group.Save();
					}
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DirectoryServicesCOMException)
				{
					throw new ActiveDirectionException((DirectoryServicesCOMException)ex.InnerException);
				}
				throw ex;
			}
		}

		/// <summary>
		/// This function will remove the user from all the groups that he is part of
		/// </summary>
		public void RemoveUserFromAllGroups(string name)
		{
			try
			{
				using (var user = FindExistingUser(name))
				{
					// Every returned name is resolved through FindExistingGroup, so a name that
					// cannot be found stops the loop with GroupNotExistsException after the
					// earlier groups are saved.
					var groupNames = user.GetGroupNames();
					foreach (var groupName in groupNames)
					{
						var group = FindExistingGroup(groupName);
						group.RemoveMember(user);
						group.Save();
					}
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DirectoryServicesCOMException)
				{
					throw new ActiveDirectionException((DirectoryServicesCOMException)ex.InnerException);
				}
				throw ex;
			}
		}

		public string CreateADGroup(ADProperties props)
		{
			try
			{
				var groupName = props.SamAccountName;
				// A duplicate group name fails with GroupAlreadyExistsException before any object
				// is created.
				ThrowExceptionIfGroupExists(groupName);

				using (var newGroup = ActiveDirectoryObjects.GetNewActiveDirectoryGroup(_context, props))
				{
					newGroup.MapProperties(props);
					newGroup.Save();

					return newGroup.DistinguishedName;
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DirectoryServicesCOMException)
				{
					throw new ActiveDirectionException(Properties.Resources.ErrorGroupCouldNotBeCreated,
				                                                (DirectoryServicesCOMException) ex.InnerException);
				}
				throw ex;
			}
		}

		public void UpdateADGroup(ADProperties props)
		{
			try
			{
				var groupName = props.SamAccountName;

				using (var group = FindExistingGroup(groupName))
				{
					group.MapProperties(props);
					group.Save();
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DirectoryServicesCOMException)
				{
					throw new ActiveDirectionException(Properties.Resources.ErrorGroupCouldNotBeUpdated,
				                                                (DirectoryServicesCOMException) ex.InnerException);
				}
				throw ex;
			}
		}

		public void RemoveADGroup(string name)
		{
			try
			{
				using (var group = FindExistingGroup(name))
				{
					group.Delete();
				}
			}
			catch (Exception ex)
			{
                if (ex.InnerException is DirectoryServicesCOMException)
				{
					throw new ActiveDirectionException(Properties.Resources.ErrorGroupCouldNotBeRemoved,
				                                                (DirectoryServicesCOMException) ex.InnerException);
				}
				throw ex;
			}
		}

		public void AddMembersToGroup(string name, string[] members)
		{
			try
			{
				using (var group = FindExistingGroup(name))
				{
					foreach (var memberName in members)
					{
						// Each name is tried as a user first. Only when no user matches is it
						// looked up as a group, which must exist or the whole call throws.
						var user = ActiveDirectoryObjects.FindActiveDirectoryUser(_context, memberName);
						if (user != null)
						{
							if (!group.HasMember(user))
							{
								group.AddMember(user);
							}
						}
						else
						{
							var childGroup = FindExistingGroup(memberName);
							if (!group.HasMember(childGroup))
							{
								group.AddMember(childGroup);
							}
						}
					}
					// The group is saved once after the loop, so a failure on any member name
					// leaves this call's membership changes unsaved.
					group.Save();
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DirectoryServicesCOMException)
				{
					throw new ActiveDirectionException((DirectoryServicesCOMException)ex.InnerException);
				}
				throw ex;
			}
		}

		public void RemoveMembersFromGroup(string name, string[] members)
		{
			try
			{
				using (var group = FindExistingGroup(name))
				{
					foreach (var memberName in members)
					{
						var user = ActiveDirectoryObjects.FindActiveDirectoryUser(_context, memberName);
						if (user != null)
						{
							if (group.HasMember(user))
							{
								group.RemoveMember(user);
							}
						}
						else
						{
							var childGroup = FindExistingGroup(memberName);
							if (group.HasMember(childGroup))
							{
								group.RemoveMember(childGroup);
							}
						}
					}
					// As with adding, changes are committed once, only after every name has been
					// resolved.
					group.Save();
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DirectoryServicesCOMException)
				{
					throw new ActiveDirectionException((DirectoryServicesCOMException)ex.InnerException);
				}
				throw ex;
			}
		}

		private void ThrowExceptionIfGroupExists(string groupName)
		{
			if (ActiveDirectoryObjects.FindActiveDirectoryGroup(_context, groupName) != null)
			{
				throw new GroupAlreadyExistsException(
					String.Format(Properties.Resources.ErrorGroupAlreadyExists, groupName));
			}
		}

		private void ThrowExceptionIfUserExists(string accountName)
		{
			if (ActiveDirectoryObjects.FindActiveDirectoryUser(_context, accountName) != null)
			{
				throw new UserAlreadyExistsException(
					String.Format(Properties.Resources.ErrorUserAlreadyExists, accountName));
			}
		}

		private IADUser FindExistingUser(string accountName)
		{
			var user = ActiveDirectoryObjects.FindActiveDirectoryUser(_context, accountName);
			if (user == null)
			{
				throw new UserNotExistsException(
					String.Format(Properties.Resources.ErrorUserDoesNotExist, accountName));
			}
			else
			{
				return user;
			}
		}

		private IADGroup FindExistingGroup(string groupName)
		{
			// The provider already redirects names written as "DOMAIN\name" or containing DC= to
			// that domain, so the code below is a second attempt.
			var group = ActiveDirectoryObjects.FindActiveDirectoryGroup(_context, groupName);

            if (group == null)
			{
				if (groupName != null && groupName.Contains(@"\"))
				{
					var domain = ActiveDirectoryObjectProvider.GetDomain(groupName);
					if (domain != null)
					{
						var container = ActiveDirectoryObjectProvider.GetContainer(domain);
						var adProvider = new ActiveDirectoryObjectProvider();
						var temp = adProvider.GetDomainPrincipalContext(domain, container, _useSSL);

						// Searches the other domain for the part after the first backslash. For
						// example, "CORP\Sales" looks up "Sales" in CORP's context.
						var split = groupName.Split('\\');
						if (split.Length>1)
							group = ActiveDirectoryObjects.FindActiveDirectoryGroup(temp, split[1]);
					}
				}
			}


			if (group == null)
			{
				// Formatted with the invariant culture, and reached only when both the direct
				// lookup and the cross-domain lookup find nothing.
				throw new GroupNotExistsException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
				                                                Properties.Resources.ErrorGroupDoesNotExist, groupName));
			}
			
			return group;
		}

		/// <summary>
		/// Dispose method calls the Dispose of the principal context member
		/// </summary>
		public void Dispose()
		{
			_context.Dispose();
		}
    }
}
