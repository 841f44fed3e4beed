/*
 * Process summary plus history id and comment. This public class implements the internal
 * IProcessHistoryInfo.
 */
using SourceCode.WebDesigner.Process.ProcessObjects.Interfaces;

namespace SourceCode.WebDesigner.Process.ProcessObjects
{
    public class ProcessHistoryInfo : ProcessInfo, IProcessHistoryInfo
    {
        public int HistoryId { get; set; }
        public string Comment { get; set; }
    }
}
