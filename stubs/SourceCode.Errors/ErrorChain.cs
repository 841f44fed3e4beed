// Stand-in for the errors library (SourceCode.Errors): the typed details an exception carries, outermost first.
using System.Collections.Generic;

namespace SourceCode.Errors
{
    public class ErrorChain
    {
        private readonly List<ErrorInfo> _errors = new List<ErrorInfo>();

        public IList<ErrorInfo> Errors
        {
            get { return _errors; }
        }
    }
}
