/*
 * Wraps a user, group or role object from the host server for display in the user browser, along
 * with a simple name pair class for that object's properties. The two-argument ObservableUser
 * constructor stores the tag and label and then calls InitializeItem, which checks the tag's
 * runtime type and fills in the name, the localized type label and a fixed system type string.
 * ObservableUserProperty instances point back to their owning ObservableUser, but nothing here
 * adds them to SmartProperties; that list holds only what a caller assigns.
 */
using System.Collections.Generic;
using SMat = SourceCode.SmartObjects;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
    /// <summary>
    /// Pairs a display name with a system name and a reference back to the user it belongs to; all
    /// three are plain settable values with no validation.
    /// </summary>
    public class ObservableUserProperty
    {
        #region Private

        private string _displayName;
        private string _systemName;
        private ObservableUser _owner;

        #endregion

        #region Constructors

        #region ObservableUserProperty()
        /// <summary>
        /// Leaves all three fields null; callers must set them through the properties.
        /// </summary>
        public ObservableUserProperty()
        {

        }
        #endregion

        #region ObservableUserProperty(displayName, systemName, owner)
        public ObservableUserProperty(string displayName, string systemName, ObservableUser owner)
        {
            _displayName = displayName;
            _systemName = systemName;
            _owner = owner;
        }
        #endregion

        #endregion

        #region Public Properties
        
        #region public string DisplayName

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }
        #endregion

        #region public string SystemName

        public string SystemName
        {
            get { return _systemName; }
            set { _systemName = value; }
        }
        #endregion

        #region ObservableUser Owner

        public ObservableUser Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        #endregion
        
        #endregion
    }

    public class ObservableUser
    {
        #region Private
        private object _tag;

        private string _userName;
        private string _systemType;
        private string _userType;
        private string _labelName;
        private List<ObservableUserProperty> _properties;
        #endregion

        #region Constructors
        
        #region ObservableUser()

        /// <summary>
        /// Skips InitializeItem, so FQN, UserName, UserType and SystemType all stay null for an
        /// instance built this way.
        /// </summary>
        public ObservableUser()
        {
            
        }

        #endregion

        #region ObservableUser(tag, labelName)
        public ObservableUser(object tag, string labelName)
        {
            _tag = tag;
            _labelName = labelName;
            InitializeItem();
        }
        #endregion
        
        #endregion

        #region Properties

        /// <summary>
        /// Set only by InitializeItem, and only for user and group tags; a role tag or an
        /// unrecognised tag leaves it null.
        /// </summary>
        public string FQN
        {
            get;
            private set;
        }

        #region public List<ObservableUserProperty> SmartProperties

        /// <summary>
        /// Null until a caller assigns a list, because neither constructor creates one.
        /// </summary>
        public List<ObservableUserProperty> SmartProperties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        #endregion

        #region public string UserName

        public string UserName
        {
            get { return _userName; }
        }

        #endregion

        #region public string UserType

        public string UserType
        {
            get { return _userType; }
        }

        #endregion

        #region public string SystemType

        public string SystemType
        {
            get { return _systemType; }
        }

        #endregion

        #region public string LabelName

        public string LabelName
        {
            get { return _labelName; }
        }
        #endregion

        #endregion

        #region Private Methods

        private void InitializeItem()
        {
            // Checks run in the order user, group, role, and the first match wins; if the tag is
            // none of these, or is null, every derived field keeps its null default.
            if (_tag is SourceCode.Hosting.Server.Interfaces.IUser)
            {
                SourceCode.Hosting.Server.Interfaces.IUser _user = _tag as SourceCode.Hosting.Server.Interfaces.IUser;
                this.FQN = _user.UserID;
                _userName = _user.UserID;
                _userType = Properties.Resources.lblUser;
                // SystemType is a fixed English string while UserType comes from the localized
                // resources, so SystemType stays the same whatever the UI culture.
                _systemType = "User";
            }
            else if (_tag is SourceCode.Hosting.Server.Interfaces.IGroup)
            {
                SourceCode.Hosting.Server.Interfaces.IGroup _group = _tag as SourceCode.Hosting.Server.Interfaces.IGroup;
                this.FQN = _group.GroupID;
                _userName = _group.GroupID;
                _userType = Properties.Resources.lblGroup;
                _systemType = "Group";
            }
            else if (_tag is SourceCode.Security.UserRoleManager.Management.Role)
            {
                // A role supplies only a name, which becomes UserName; FQN is not assigned in this
                // branch.
                SourceCode.Security.UserRoleManager.Management.Role _role = _tag as SourceCode.Security.UserRoleManager.Management.Role;
                _userName = _role.Name;
                _userType = Properties.Resources.lblRole;
                _systemType = "Role";
            }
        }


        #endregion

    }
}
