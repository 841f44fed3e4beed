/*
 * Wraps a process instance ID supplied at construction and exposes it read-only through
 * ProcessInstanceID, with no public way to change it afterwards.
 */
namespace SourceCode.Workflow.LogExtensions
{
    public class ProcessInformation
    {
        #region Private Variables
        int ProcInstID = 0;
        #endregion

        #region Constructors
        public ProcessInformation(int procInstID)
        {
            ProcInstID = procInstID;
        }
        #endregion

        #region Public Properties
        public int ProcessInstanceID => ProcInstID;
        #endregion                
    }
}
