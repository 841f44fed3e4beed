namespace SourceCode.Workflow.Management
{
    using System;

    /// <summary>
    /// One name and value of a string table.
    /// </summary>
    [Serializable]
    public class StringTableEntry
    {
        private string _name;
        private string _value;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
