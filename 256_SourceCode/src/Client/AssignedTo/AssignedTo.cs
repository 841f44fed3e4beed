using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Workflow.Client;
using SourceCode.Client.Identities;

namespace SourceCode.Client.AssignedTo
{
    /// <summary>
    /// An entry holds either a user or a group; each constructor sets just one of them, and the
    /// other stays null.
    /// </summary>
    public class AssignedTo : IAssignedTo
    { 
        // Assigned To users and groups don't need an Extended Property Dictionary

        #region Constructors
        /// <summary>
        /// Constructs a AssingedToList for a 'single' user, setting ProcessInstanceId to 0. 
        /// </summary>
        /// <param name="user">Identity of the user to tasklist assigned to.</param>
        /// <param name="isMe">Set to true if this is the users tasklist, default for all other users tasklists is false.</param>
        public AssignedTo(IUser user, bool isMe)
        {
            UserDetail = user;
            IsMine = isMe;
        }

        /// <summary>
        /// Constructs a AssingedToList for a 'single' group, setting ProcessInstanceId to 0. 
        /// </summary>
        /// <param name="group">Identity of the group to tasklist assigned to.</param>
        /// <param name="isMyGroup">Set to true if this is the group that the caller is a member of, default for all other groups tasklists is false.</param>
        public AssignedTo(IGroup group, bool isMyGroup)
        {
            GroupDetail = group;
            IsMine = isMyGroup;
        }
        #endregion Constructors
        #region Public Properties
        /// <summary>
        /// User Identity associated with this entry, only one of UserDetail or GroupDetail is used for a given item.
        /// </summary>
        public IUser UserDetail { get; private set; }
        /// <summary>
        /// Group identity associated with this entry, only one of UserDetail or GroupDetail is used for a given item.
        /// </summary>
        public IGroup GroupDetail { get; private set; }
        /// <summary>
        /// This is only used for the caller to determine the best way to treat  a specific entry. Only one entry should have this set to true.
        /// </summary>
        public bool IsMine { get; private set; }
        /// <summary>
        /// This is populated (if not 0) when a list of AssignedtoList objects is retrieved for a specific process instance.
        /// </summary>
        public int ProcessInstanceId { get; set; }
        
        #endregion Public Properties

    }


    /// <summary>
    /// Assignment metadata sits on the collection, so every entry in it shares one reason and one
    /// process or activity context. Zero values mean the context was not filled in.
    /// </summary>
    public class AssignedToCollection : Collection<IAssignedTo>, IAssignedToCollection
    {
        #region Public Properties
        /// <summary>
        /// This stores the reason for the assignment.
        /// </summary>
        public AssignReason AssignReason { get; set; }
        /// <summary>
        /// This stores the string part of the reason.
        /// </summary>
        public string AssignReasonDetail { get; set; }
        /// <summary>
        /// This is userd to store the base process id for this list if those were retreived.
        /// </summary>
        public int ProcessInstanceId { get; set; }
        /// <summary>
        /// This is used to store the activity instance Id, if an activity has a gateway.
        /// </summary>
        public int ActivityInstanceId { get; set; }
        /// <summary>
        /// This is used to store the activity instance destination Id, if an activity has a gateway.
        /// </summary>
        public int ActivityInstanceDestinationId { get; set; }
        #endregion Public Properties
    }


    /// <summary>
    /// A null activity or destination id means that filter is not applied; ProcessInstanceId is
    /// always present.
    /// </summary>
    public class AssignedToSearchCriteria : IAssignedToSearchCriteria
    {
        #region Public Properties
        /// <summary>
        /// ProcessInstId that we want to look at.
        /// </summary>
        public int ProcessInstanceId { get; set; }
        /// <summary>
        /// ActivityInstId that we want to look at (optional)
        /// </summary>
        public int? ActivityInstanceId { get; set; }
        /// <summary>
        /// ActivityInstDest that we want to look at (optional)
        /// </summary>
        public int? ActivityInstanceDestinationId { get; set; }
        #endregion Public Properties
    }
}
