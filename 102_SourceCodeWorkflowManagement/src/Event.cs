/*
 * Serializable data holder for one workflow event definition. Its plain get/set properties cover
 * the ids of the event, its activity and its process, plus position, priority, expected duration,
 * event type, code and Excep Guids, metadata text and a credential user name. There is no
 * validation or logic; Events collects instances and looks them up by Name.
 */
using System;

namespace SourceCode.Workflow.Management
{
    [Serializable]
    public class Event
    {
        private int _actID;
        /// <summary>
        /// Code and Excep are Guids and stay Guid.Empty until set.
        /// </summary>
        private Guid _code;
        private string _description;
        private int _expectedDuration;
        private int _id;
        private string _metaData;
        private string _name;
        private int _pos;
        private int _priority;
        private int _procID;
        /// <summary>
        /// A new instance holds the EventTypes value 0 until EventType is set.
        /// </summary>
        private EventTypes _eventType;
        /// <summary>
        /// UseTrans defaults to false.
        /// </summary>
        private bool _useTrans;
        private Guid _excep;
        private string _credentialUser;
     
        public string CredentialUser
        {
            get { return _credentialUser; }
            set { _credentialUser = value; }
        }
       

        public Guid Excep
        {
            get { return _excep; }
            set { _excep = value; }
        }
	

        public bool UseTrans
        {
            get { return _useTrans; }
            set { _useTrans = value; }
        }
	

        public EventTypes EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        public int ProcID
        {
            get { return _procID; }
            set { _procID = value; }
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }
        
        public int Pos
        {
            get { return _pos; }
            set { _pos = value; }
        }
	

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
public string MetaData
        {
            get { return _metaData; }
            set { _metaData = value; }
        }
	

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
	

        public int ExpectedDuration
        {
            get { return _expectedDuration; }
            set { _expectedDuration = value; }
        }
	

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
	

        public Guid Code
        {
            get { return _code; }
            set { _code = value; }
        }
	
        public int ActID
        {
            get { return _actID; }
            set { _actID = value; }
        }

        /// <summary>
        /// Leaves all fields at defaults: null strings, zero numbers, empty Guids and false
        /// UseTrans.
        /// </summary>
        public Event()
        {
        }
	}
}
