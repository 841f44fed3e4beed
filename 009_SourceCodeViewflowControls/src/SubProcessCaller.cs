/*
 * Holds one process-wide ISubProcessCaller; the first non-null value assigned stays for good.
 */
using SourceCode.Viewflow.Controls;

namespace SourceCode.Viewflow.Controls
{
    public static class SubProcessCaller
    {
        private static ISubProcessCaller _callerInstance;
        public static ISubProcessCaller Instance
        {
            get
            {
                return _callerInstance;
            }
            // Assignments are ignored once a value is set; assigning null while unset leaves it
            // unset.
            set
            {
                if (_callerInstance == null)
                {
                    _callerInstance = value;
                }
            }
        }
    }
}
