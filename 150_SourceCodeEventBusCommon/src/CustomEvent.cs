/*
 * Carries one custom event definition: its ID, name and description, status and shared status
 * pairs, provider and event object strings, a log ID and two EventPolicyMapping collections, one
 * conditional and one action. The constructors differ only in which fields they set; three create
 * empty collections and two adopt the caller's.
 */
using System;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Summary description for CustomEvent.
    /// </summary>
    [Serializable]
    public class CustomEvent
    {
        public int ID = 0;
        public string Name;
        public string Description;
        public int StatusID = 0;
        public string Status;
        public int SharedStatusID = 0;
        public string SharedStatus;
        private DateTime? _dateCreated = null;
        private string _user = "";
        public string ProviderID = "";
        public string EventObjectIdentifier = "";
        public string EventObjectData = "";
        public ConditionalPolicyMappings ConditionalPolicyMappings;
        public ActionPolicyMappings ActionPolicyMappings;
        /// <summary>
        /// Left at 0 unless assigned; the Enumerators.EventType members start at 1.
        /// </summary>
        public int EventTypeID;
        public int LogID = 0;

        /// <summary>
        /// Reports DateTime.MinValue until a value is assigned, because the backing field starts as
        /// null; once set, this property cannot put it back to null.
        /// </summary>
        public DateTime DateCreated
        {
            get
            {
                return _dateCreated ?? DateTime.MinValue;
            }
            set
            {
                _dateCreated = value;
            }
        }
        public string User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
            }
        }
        /// <summary>
        /// Sets only the ID; Name and Description stay null while both collections start empty.
        /// </summary>
        public CustomEvent(int id)
        {
            this.ID = id;
            ConditionalPolicyMappings = new ConditionalPolicyMappings();
            ActionPolicyMappings = new ActionPolicyMappings();
        }
        public CustomEvent(string name, string description)
        {
            this.ID = 0;
            this.Name = name;
            this.Description = description;
            ConditionalPolicyMappings = new ConditionalPolicyMappings();
            ActionPolicyMappings = new ActionPolicyMappings();
        }
        public CustomEvent(int id, string name, string description)
        {
            this.ID = id;
            this.Name = name;
            this.Description = description;
            ConditionalPolicyMappings = new ConditionalPolicyMappings();
            ActionPolicyMappings = new ActionPolicyMappings();
        }
        /// <summary>
        /// Stores the caller's collection references as given without creating empty ones, so a
        /// null argument leaves that field null; Name and Description stay null.
        /// </summary>
        public CustomEvent(int id, ConditionalPolicyMappings conditionalPolicyMappings, ActionPolicyMappings actionPolicyMappings)
        {
            this.ID = id;
            this.ConditionalPolicyMappings = conditionalPolicyMappings;
            this.ActionPolicyMappings = actionPolicyMappings;
        }
        public CustomEvent(int id, string name, string description, ConditionalPolicyMappings conditionalPolicyMappings, ActionPolicyMappings actionPolicyMappings)
        {
            this.ID = id;
            this.Name = name;
            this.Description = description;
            this.ConditionalPolicyMappings = conditionalPolicyMappings;
            this.ActionPolicyMappings = actionPolicyMappings;
        }
    }
}
