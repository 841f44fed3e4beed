namespace SourceCode.Workflow.Management
{
    using System;

    /// <summary>
    /// A role (dynamic destination queue): its name, the root it belongs to, its member data and
    /// how often, in seconds, the server refreshes it.
    /// </summary>
    [Serializable]
    public class Role
    {
        private int _id;
        private string _name;
        private string _root;
        private string _data;
        private int _interval;
        private bool _dynamic;

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Root
        {
            get { return _root; }
            set { _root = value; }
        }

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        public bool Dynamic
        {
            get { return _dynamic; }
            set { _dynamic = value; }
        }
    }
}
