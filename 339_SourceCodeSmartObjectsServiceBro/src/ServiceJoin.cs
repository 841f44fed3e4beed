/*
 * Bundles the pieces of one join for a caller: an SQL string, a string-to-string name dictionary
 * and a JoinTableCollection of tables, each starting empty and replaceable through its property.
 */
using SourceCode.Logging;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.ServiceBroker
{
    public class ServiceJoin
    {
        private string _sql = string.Empty;
        private Dictionary<string, string> _names = new Dictionary<string, string>();
        private JoinTableCollection _jointables = new JoinTableCollection();

        public ServiceJoin() { }

        public Dictionary<string, string> Names
        {
            get { return _names; }
            set { _names = value; }
        }

        public string SQL
        {
            get { return _sql; }
            set { _sql = value; }
        }

        public JoinTableCollection JoinTables
        {
            get { return _jointables; }
            set { _jointables = value; }
        }

    }
}
