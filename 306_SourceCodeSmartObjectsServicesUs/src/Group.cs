/*
 * Exposes directory groups as a Group service object with one single-lookup method and two list
 * methods. Each method reads identities through URMService.IdentityService and copies the FQN,
 * full name and the Name, Description and Email properties into new Group instances. GetGroup
 * resolves one group from the FQN property. GetGroups and FindUserGroups read the filter of the
 * first method on URMService.CurrentServiceObject, run one lookup per filter entry and merge the
 * results by FQN. Both call SetProperties first to save the caller's Name and Description, then
 * call ResetProperties before each filter entry so values from one entry do not leak into the
 * next.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.SmartObjects.Services.UserRoleManagerService
{
    /// <summary>
    /// Represents a <see cref="IGroup"/> object as a SmartObject in K2 belbera
    /// </summary>
    [ServiceObject("Group",
        DisplayName = "Group",
        Description = "Group Object"
        )]
    public class Group
    {
        #region Declarations

        ServiceConfiguration _config;
        /// <summary>
        /// These backing fields start as empty strings, so a Group returned without a match reports
        /// an empty FQN, GroupName, Name and Description rather than null; Email has no such
        /// default.
        /// </summary>
        private string _fqn = String.Empty;
        private string _name = String.Empty;
        private string _description = String.Empty;
        private string _groupName = String.Empty;
        /// <summary>
        /// SetProperties fills these copies of the caller's Name and Description. ResetProperties
        /// restores them before each filter entry, while _name and _description are overwritten by
        /// filter values.
        /// </summary>
        private string _savedName = String.Empty;
        private string _savedDescription = String.Empty;

        #endregion

        #region Constructors
        /// <summary>
        /// GetGroup and both list methods call this constructor to build their result objects, and
        /// it leaves the field defaults in place.
        /// </summary>
        public Group() { }
        #endregion

        #region Properties

        [Property("FQN",
            Type = SoType.Text,
            DisplayName = "FQN",
            Description = "Fully Qualified name of the Group object"
            )]
        public string FQN
        {
            get { return _fqn; }
            set { _fqn = value; }
        }

        /// <summary>
        /// Holds the identity's FullyQualifiedName.FullName, which is separate from FQN and from
        /// the Name read out of the identity's property bag.
        /// </summary>
        [Property("GroupName", //Internal SmartObject Name
            Type = SoType.Text, //SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType
            DisplayName = "GroupName", //Display Name
            Description = "Formatted name of Group Name for a label" //Description
            )]
        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }

        [Property("Name",
            Type = SoType.Text,
            DisplayName = "Name",
            Description = "Name of Group"
            )]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Email
        /// </summary>
        [Property("Email",
           Type = SoType.Text,
           DisplayName = "Email",
           Description = "Email of group"
           )]
        public string Email
        {
            // This auto-property has no backing field, so it is null until set; GetGroups passes
            // its value unchanged into every search.
            get;
            set;
        }

        [Property("Description",
            Type = SoType.Text,
            DisplayName = "Description",
            Description = "Description of group"
            )]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// ServiceConfiguration
        /// </summary>
        public ServiceConfiguration ServiceConfiguration
        {
            get { return _config; }
            set { _config = value; }
        }

        #endregion

        #region Methods

        [Method("GetGroup", // Method unique name [String]
            MethodType = MethodType.Read, // Method Type [must be supported by the service]
            DisplayName = "Get Group Details", // Display name
            Description = "Get Details for a specific group",// Decriptions
            InputParameters = new string[] { "FQN" }, // the parameters names to be used as input parameters
            RequiredProperties = new string[] { "FQN" }, // Metadata properties required for a method 
            ReturnProperties = new string[] { "FQN", "GroupName", "Name", "Description", "Email" } // Metadata Properties returned by a method
        )]
        public Group GetGroup()
        {
            // A fresh Group is returned rather than this instance, so when no identity matches,
            // the caller gets an object with empty strings and a null Email.
            Group group = new Group();
            // The FQN string is turned into an FQName through the security manager before the
            // identity lookup.
            FQName fqn = URMService.SecurityManager.GetFullyQualifiedName(this.FQN);
            ICachedIdentity siGroup = URMService.IdentityService.GetIdentityFromName(fqn, IdentityType.Group, null);
            if (siGroup != null)
            {
                group.FQN = siGroup.FullyQualifiedName.FQN;
                group.GroupName = siGroup.FullyQualifiedName.FullName;
                // Each property is copied only when its key exists and its value is not null, so
                // missing values keep the empty-string defaults.
                if (siGroup.Properties.ContainsKey("Name") && siGroup.Properties["Name"] != null)
                    group.Name = siGroup.Properties["Name"].ToString();
                if (siGroup.Properties.ContainsKey("Description") && siGroup.Properties["Description"] != null)
                    group.Description = siGroup.Properties["Description"].ToString();
                // Email also requires a non-empty string, so an empty stored value leaves Email
                // null instead of making it an empty string.
                if (siGroup.Properties.ContainsKey("Email") && siGroup.Properties["Email"] != null && !String.IsNullOrEmpty(siGroup.Properties["Email"].ToString()))
                    group.Email = siGroup.Properties["Email"].ToString();
            }
            return group;
        }

        /// <param name="labelName"></param>
        [Method("GetGroups", // Method unique name [String]
            MethodType = MethodType.List, // Method Type [must be supported by the service]
            DisplayName = "Get Groups", // Display name
            Description = "Gets a List of groups",// Decriptions
            InputParameters = new string[] { }, // the parameters names to be used as input parameters
            RequiredProperties = new string[] { "Name", "Description" }, // Metadata properties required for a method 
            ReturnProperties = new string[] { "FQN", "GroupName", "Name", "Description", "Email" } // Metadata Properties returned by a method
        )]
        public Group[] GetGroups(
             [Parameter("labelName",
                                Type = SoType.Text,
                                DisplayName = "Label Name",
                                Description = "Name of the Label"
                                )]string labelName)
        {
            // A null labelName is set to empty so that the later IsNullOrEmpty check alone decides
            // whether the Label criterion is added.
            if (labelName == null)
                labelName = String.Empty;

            // Each value in the filter collection is one set of property-name/value pairs. Running
            // one search per set and merging the results gives their union: two entries, Name=A
            // and Name=B, yield groups matching either one.
            URMFilter gFilter = new URMFilter(URMService.CurrentServiceObject.Methods[0].Filter);
            // Keying by FQN means a group found by more than one filter entry appears once, and
            // the final array comes out sorted by FQN under the default string comparer.
            SortedDictionary<string, Group> dictionary = new SortedDictionary<string, Group>();

            // This call must come before the loop, because it stores the caller's Name and
            // Description in the saved fields that ResetProperties restores.
            SetProperties();

            foreach (Dictionary<string, string> filter in gFilter.GetFilterCollection().Values)
            {
                // A key absent from this filter keeps the value passed in by the caller.
                ResetProperties();
                // Only the Name and Description keys are applied; any other key in a filter entry
                // is ignored.
                foreach (KeyValuePair<string, string> pair in filter)
                {
                    switch (pair.Key)
                    {
                        case "Name":
                            // Single quotes are stripped from filter values, so 'Admins' becomes
                            // Admins before it is used as a search criterion; FindUserGroups does
                            // not strip them.
                            _name = pair.Value.Replace("'", "");
                            break;
                        case "Description":
                            _description = pair.Value.Replace("'", "");
                            break;
                        default:
                            break;
                    }
                }

                // The search criteria always carry Name, Description and Email, even when they are
                // empty or null; Label is added only for a non-empty labelName.
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("Name", _name);
                dictionary1.Add("Description", _description);
                dictionary1.Add("Email", Email);
                if (!String.IsNullOrEmpty(labelName))
                    dictionary1.Add("Label", labelName);

                // Searches with IdentitySearchOptions.Descending; a null result is skipped and
                // adds nothing for this filter entry.
                ICollection<ICachedIdentity> list = URMService.IdentityService.FindIdentities(dictionary1, IdentitySearchOptions.Descending);

                if (list != null)
                {
                    foreach (ICachedIdentity siGroup in list)
                    {
                        // The search can return identities of other types, and only groups are
                        // converted.
                        if (siGroup.Type == IdentityType.Group)
                        {
                            Group group = new Group();
                            group.FQN = siGroup.FullyQualifiedName.FQN;
                            group.GroupName = siGroup.FullyQualifiedName.FullName;
                            if (siGroup.Properties.ContainsKey("Name") && siGroup.Properties["Name"] != null)
                                group.Name = siGroup.Properties["Name"].ToString();
                            if (siGroup.Properties.ContainsKey("Description") && siGroup.Properties["Description"] != null)
                                group.Description = siGroup.Properties["Description"].ToString();
                            if (siGroup.Properties.ContainsKey("Email") && siGroup.Properties["Email"] != null && !String.IsNullOrEmpty(siGroup.Properties["Email"].ToString()))
                                group.Email = siGroup.Properties["Email"].ToString();
                            // The first group seen for an FQN is kept, and later duplicates from
                            // other filter entries are ignored.
                            if (!dictionary.ContainsKey(group.FQN))
                                dictionary.Add(group.FQN, group);
                        }
                    }
                }
            }

            return new List<Group>(dictionary.Values).ToArray();
        }

        /// <param name="userName"></param>
        /// <param name="labelName"></param>
        [Method("FindUserGroups", // Method unique name [String]
            MethodType = MethodType.List, // Method Type [must be supported by the service]
            DisplayName = "Find User Groups", // Display name
            Description = "Find Goups for a user",// Decriptions
            InputParameters = new string[] { }, // the parameters names to be used as input parameters
            RequiredProperties = new string[] { "Name", "Description" }, // Metadata properties required for a method 
            ReturnProperties = new string[] { "Name", "Description", "GroupName" } // Metadata Properties returned by a method
        )]
        public Group[] FindUserGroups(
                [Parameter("userName",
                            Type = SoType.Text,
                            DisplayName = "User Name",
                            Description = "User Name"
                            )]string userName,
                [Parameter("labelName",
                                Type = SoType.Text,
                                DisplayName = "Label Name",
                                Description = "Name of the Label"
                                )]string labelName)
        {
            // Both inputs are set to empty when null. An empty userName skips the user lookup on
            // every pass, so the method then returns an empty array.
            if (labelName == null)
                labelName = String.Empty;

            if (userName == null)
                userName = String.Empty;

            // Filter handling matches GetGroups, except that filter values are taken as given,
            // with no quote stripping.
            URMFilter uFilter = new URMFilter(URMService.CurrentServiceObject.Methods[0].Filter);
            // A plain Dictionary keyed by FQN removes duplicates but, unlike GetGroups, does not
            // sort the result.
            Dictionary<string, Group> dictionary = new Dictionary<string, Group>();

            SetProperties();

            foreach (Dictionary<string, string> filter in uFilter.GetFilterCollection().Values)
            {
                // Restores the caller's Name and Description before this entry's values are
                // applied, as in GetGroups.
                ResetProperties();
                foreach (KeyValuePair<string, string> pair in filter)
                {
                    switch (pair.Key)
                    {
                        case "Name":
                            _name = pair.Value;
                            break;
                        case "Description":
                            _description = pair.Value;
                            break;
                        default:
                            break;
                    }
                }

                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("Name", Name);
                dictionary1.Add("Description", Description);
                dictionary1.Add("Email", Email);

                ICollection<ICachedIdentity> list = null;
                if (!String.IsNullOrEmpty(userName))
                {
                    // The user's FQName is built from labelName and userName together. If no user
                    // matches, list stays null and this filter entry adds nothing.
                    ICachedIdentity user = URMService.IdentityService.GetIdentityFromName(URMService.SecurityManager.GetFullyQualifiedName(labelName, userName), IdentityType.User, null);

                    // Requests the user's containers with the Ascending and Descending options
                    // combined; only containers of type Group are kept below.
                    if (user != null)
                        list = URMService.IdentityService.GetIdentityContainers(user, IdentitySearchOptions.Ascending | IdentitySearchOptions.Descending);
                }
                if (list != null)
                {
                    foreach (ICachedIdentity siGroup in list)
                    {
                        if (siGroup.Type == IdentityType.Group)
                        {
                            Group group = new Group();
                            group.FQN = siGroup.FullyQualifiedName.FQN;
                            group.GroupName = siGroup.FullyQualifiedName.FullName;
                            if (siGroup.Properties.ContainsKey("Name") && siGroup.Properties["Name"] != null)
                                group.Name = siGroup.Properties["Name"].ToString();
                            if (siGroup.Properties.ContainsKey("Description") && siGroup.Properties["Description"] != null)
                                group.Description = siGroup.Properties["Description"].ToString();
                            if (siGroup.Properties.ContainsKey("Email") && siGroup.Properties["Email"] != null && !String.IsNullOrEmpty(siGroup.Properties["Email"].ToString()))
                                group.Email = siGroup.Properties["Email"].ToString();
                            // The user lookup does not depend on the filter values, so each filter
                            // entry finds the same containers; the FQN check keeps each group
                            // once.
                            if (!dictionary.ContainsKey(group.FQN))
                                dictionary.Add(group.FQN, group);
                        }
                    }
                }
            }

            // Copies the dictionary values into an array in the dictionary's enumeration order.
            List<Group> returnGroups = new List<Group>();
            foreach (var item in dictionary)
            {
                returnGroups.Add(item.Value);
            }
            return returnGroups.ToArray();
        }


        /// <summary>
        /// Reset the properties to store the internal values
        /// </summary>
        private void ResetProperties()
        {
            // Restores Name and Description from the saved copies. FQN and GroupName are assigned
            // from their own backing fields, so they keep their current values.
            FQN = _fqn;
            GroupName = _groupName;
            Name = _savedName;
            Description = _savedDescription;
            Email = Email;
        }

        /// <summary>
        /// Store the property values in order to maintain the values passed in for a SO 
        /// that is passed into a method
        /// </summary>
        private void SetProperties()
        {
            // Fills _savedName and _savedDescription from the current Name and Description; the
            // other assignments write each value back to where it came from.
            _fqn = FQN;
            _groupName = GroupName;
            _name = Name;
            _description = Description;
            _savedName = Name;
            _savedDescription = Description;
            Email = Email;
        }
        #endregion
    }
}
