namespace SourceCode.Workflow.Management
{
    using System;

    /// <summary>
    /// A destination queue, found in <see cref="DestQueues"/> by its name.
    /// </summary>
    [Serializable]
    public class DestQueue
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
