using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// Writes a K2 fully qualified name (label:provider\name) through the host server's FQName.
    /// </summary>
    public class FQNameHelper
    {
        private readonly FQName _fqName;

        public FQNameHelper(string fqn)
        {
            _fqName = new FQName(fqn);
        }

        public FQNameHelper(string label, string name)
        {
            _fqName = new FQName(label, name);
        }

        public string FQN
        {
            get { return _fqName.FQN; }
        }
    }
}
