/*
 * Keeps eight rights categories of one authorization entry as string settings drawn from the
 * Setting constants, and all of them start as None. SetPermission maps an action bit mask to one
 * category and stores a setting there. The Contains properties report whether any category holds
 * an inherited or an explicit setting, and ConvertInheritedToExplicit rewrites inherited settings
 * to their explicit forms. Clone copies all eight values onto another instance, and the static
 * HasRight overloads perform the bit test that SetPermission relies on.
 */
using System;
using SC = SourceCode.Authorization.Interfaces;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization
{
    public class Permissions
    {
        /// <summary>
        /// These labels are the values stored in the rights properties. Every comparison in this
        /// class uses C# string equality, which is ordinal and case-sensitive, so a value such as
        /// "allow" matches none of them.
        /// </summary>
        public const String SettingOwner = "Owner";
        public const String SettingAllow = "Allow";
        public const String SettingDeny = "Deny";
        public const String SettingInheritedAllow = "Inherited Allow";
        public const String SettingInheritedDeny = "Inherited Deny";
        public const String SettingNone = "None";

        /// <summary>
        /// Multi-bit mask tested before any GeneralRights value. HasRight requires every one of its
        /// bits to be in the action mask, so a mask carrying only some of them does not select
        /// ViewRights.
        /// </summary>
        private const long ViewRightsMask = 100671488L;

        /// <summary>
        /// Each of the eight rights properties is a plain field-backed string with no validation,
        /// so any string, including null, can be stored.
        /// </summary>
        private String _viewRights;
        public String ViewRights
        {
            get { return _viewRights; }
            set { _viewRights = value; }
        }
        private String _createRights;
        public String CreateRights
        {
            get { return _createRights; }
            set { _createRights = value; }
        }
        private String _modifyRights;
        public String ModifyRights
        {
            get { return _modifyRights; }
            set { _modifyRights = value; }
        }
        private String _executeRights;
        public String ExecuteRights
        {
            get { return _executeRights; }
            set { _executeRights = value; }
        }
        private String _deleteRights;
        public String DeleteRights
        {
            get { return _deleteRights; }
            set { _deleteRights = value; }
        }
        private String _securityRights;
        public String SecurityRights
        {
            get { return _securityRights; }
            set { _securityRights = value; }
        }
        private String _changeOwnerRights;
        public String ChangeOwnerRights
        {
            get { return _changeOwnerRights; }
            set { _changeOwnerRights = value; }
        }
        private String _impersonateRights;
        public String ImpersonateRights
        {
            get { return _impersonateRights; }
            set { _impersonateRights = value; }
        }

        /// <summary>
        /// True when at least one category equals Inherited Allow or Inherited Deny. Owner, None,
        /// null or any other string counts as neither inherited nor explicit.
        /// </summary>
        public bool ContainsInheritedRight
        {
            get
            {
                if (ViewRights == SettingInheritedAllow || ViewRights == SettingInheritedDeny ||
                    CreateRights == SettingInheritedAllow || CreateRights == SettingInheritedDeny ||
                    ModifyRights == SettingInheritedAllow || ModifyRights == SettingInheritedDeny ||
                    ExecuteRights == SettingInheritedAllow || ExecuteRights == SettingInheritedDeny ||
                    DeleteRights == SettingInheritedAllow || DeleteRights == SettingInheritedDeny ||
                    SecurityRights == SettingInheritedAllow || SecurityRights == SettingInheritedDeny ||
                    ChangeOwnerRights == SettingInheritedAllow || ChangeOwnerRights == SettingInheritedDeny ||
                    ImpersonateRights == SettingInheritedAllow || ImpersonateRights == SettingInheritedDeny)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same check for Allow or Deny. Both Contains properties can be false at once, for example
        /// on a fresh instance where every category is None.
        /// </summary>
        public bool ContainsExplicitRight
        {
            get
            {
                if (ViewRights == SettingAllow || ViewRights == SettingDeny ||
                    CreateRights == SettingAllow || CreateRights == SettingDeny ||
                    ModifyRights == SettingAllow || ModifyRights == SettingDeny ||
                    ExecuteRights == SettingAllow || ExecuteRights == SettingDeny ||
                    DeleteRights == SettingAllow || DeleteRights == SettingDeny ||
                    SecurityRights == SettingAllow || SecurityRights == SettingDeny ||
                    ChangeOwnerRights == SettingAllow || ChangeOwnerRights == SettingDeny ||
                    ImpersonateRights == SettingAllow || ImpersonateRights == SettingDeny)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Starts every category at None, so both Contains properties read false until something is
        /// set.
        /// </summary>
        public Permissions()
        {
            ViewRights = SettingNone;
            CreateRights = SettingNone;
            ModifyRights = SettingNone;
            ExecuteRights = SettingNone;
            DeleteRights = SettingNone;
            SecurityRights = SettingNone;
            ChangeOwnerRights = SettingNone;
            ImpersonateRights = SettingNone;
        }

        /// <summary>
        /// Tests the categories in a fixed order and sets only the first match. If ActionMask fails
        /// the view-mask test but passes both the Add and Edit tests, only CreateRights is set and
        /// ModifyRights keeps its value. A mask matching no test leaves the instance unchanged, and
        /// reordering these branches changes which category wins.
        /// </summary>
        public void SetPermission(long ActionMask, String Right)
        {
            if (HasRight(ActionMask, ViewRightsMask))
            {
                ViewRights = Right;
            }
            else if (HasRight(ActionMask, SC.GeneralRights.Add))
            {
                CreateRights = Right;
            }
            else if (HasRight(ActionMask, SC.GeneralRights.Edit))
            {
                ModifyRights = Right;
            }
            else if (HasRight(ActionMask,SC.GeneralRights.Execute))
            {
                ExecuteRights = Right;
            }
            else if (HasRight(ActionMask, SC.GeneralRights.Delete))
            {
                DeleteRights = Right;
            }
            else if (HasRight(ActionMask, SC.GeneralRights.Administer))
            {
                SecurityRights = Right;
            }
            else if (HasRight(ActionMask, SC.GeneralRights.ChangeOwner))
            {
                ChangeOwnerRights = Right;
            }
            else if (HasRight(ActionMask, SC.GeneralRights.Impersonate))
            {
                ImpersonateRights = Right;
            }
        }

        /// <summary>
        /// Rewrites Inherited Allow to Allow and Inherited Deny to Deny in every category, while
        /// Owner, None and explicit settings stay as they are. The two checks per category are
        /// independent ifs, yet a value cannot be converted twice, because once converted it no
        /// longer equals either inherited label.
        /// </summary>
        public void ConvertInheritedToExplicit()
        {
            if (ViewRights == SettingInheritedAllow)
            {
                ViewRights = SettingAllow;
            }
            if (ViewRights == SettingInheritedDeny)
            {
                ViewRights = SettingDeny;
            }

            if (CreateRights == SettingInheritedAllow)
            {
                CreateRights = SettingAllow;
            }
            if (CreateRights == SettingInheritedDeny)
            {
                CreateRights = SettingDeny;
            }
            if (ModifyRights == SettingInheritedAllow)
            {
                ModifyRights = SettingAllow;
            }
            if (ModifyRights == SettingInheritedDeny)
            {
                ModifyRights = SettingDeny;
            }
            if (ExecuteRights == SettingInheritedAllow)
            {
                ExecuteRights = SettingAllow;
            }
            if (ExecuteRights == SettingInheritedDeny)
            {
                ExecuteRights = SettingDeny;
            }
            if (DeleteRights == SettingInheritedAllow)
            {
                DeleteRights = SettingAllow;
            }
            if (DeleteRights == SettingInheritedDeny)
            {
                DeleteRights = SettingDeny;
            }
            if (SecurityRights == SettingInheritedAllow)
            {
                SecurityRights = SettingAllow;
            }
            if (SecurityRights == SettingInheritedDeny)
            {
                SecurityRights = SettingDeny;
            }
            if (ChangeOwnerRights == SettingInheritedAllow)
            {
                ChangeOwnerRights = SettingAllow;
            }
            if (ChangeOwnerRights == SettingInheritedDeny)
            {
                ChangeOwnerRights = SettingDeny;
            }
            if (ImpersonateRights == SettingInheritedAllow)
            {
                ImpersonateRights = SettingAllow;
            }
            if (ImpersonateRights == SettingInheritedDeny)
            {
                ImpersonateRights = SettingDeny;
            }

        }

        /// <summary>
        /// Copies from this instance onto the argument, not the other way round. A null argument
        /// throws NullReferenceException on the first assignment.
        /// </summary>
        public void Clone(Permissions permissions)
        {
            permissions.ViewRights = _viewRights;
            permissions.CreateRights = _createRights;
            permissions.ModifyRights = _modifyRights;
            permissions.ExecuteRights = _executeRights;
            permissions.DeleteRights = _deleteRights;
            permissions.SecurityRights = _securityRights;
            permissions.ChangeOwnerRights = _changeOwnerRights;
            permissions.ImpersonateRights = _impersonateRights;
        }

        /// <summary>
        /// Casts the enum to long and defers to the bitwise overload.
        /// </summary>
        public static bool HasRight(long right, SC.GeneralRights generalRight)
        {
            return HasRight(right, (long)generalRight);
        }

        /// <summary>
        /// True only when every bit of compareRights is also set in right. With right = 6 (binary
        /// 110), compareRights = 2 gives 6 &amp; 2 = 2, which is true, while compareRights = 3
        /// gives 6 &amp; 3 = 2, which is false. A compareRights of 0 returns true for any right.
        /// </summary>
        public static bool HasRight(long right, long compareRights)
        {
            return (right & compareRights) == compareRights;
        }
    }
}
