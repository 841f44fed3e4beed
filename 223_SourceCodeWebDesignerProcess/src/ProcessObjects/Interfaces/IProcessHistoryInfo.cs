/*
 * Extends process info with a history id and a comment.
 */
namespace SourceCode.WebDesigner.Process.ProcessObjects.Interfaces
{
    internal interface IProcessHistoryInfo : IProcessInfo
    {
        int HistoryId { get; set; }
        string Comment { get; set; }
    }
}
