/*
 * Records one traversal of a Line, linking a start and a finish activity instance ID with a
 * status.
 */
namespace SourceCode.Viewflow.Controls
{
    public class LineInstance
    {
        public int ID
        {
            get;
            set;
        }

        public int StartActInstID
        {
            get;
            set;
        }

        public int FinishActInstID
        {
            get;
            set;
        }

        public int Status
        {
            get;
            set;
        }
    }
}
