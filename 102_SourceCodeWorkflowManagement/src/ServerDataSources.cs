namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The data sources a server hosts, in the order they were added.
    /// </summary>
    [Serializable]
    public class ServerDataSources : IEnumerable
    {
        private List<ServerDataSource> _list = new List<ServerDataSource>();

        public void Add(ServerDataSource dataSource)
        {
            _list.Add(dataSource);
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
