namespace SourceCode.Workflow.Management
{
    using System;

    /// <summary>
    /// A server of the farm, found in <see cref="ServerCollection"/> by its name.
    /// </summary>
    [Serializable]
    public class ServerCollectionItem
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
