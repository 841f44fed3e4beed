/*
 * Names the categories whose text accompanies each logged message.
 */
namespace SourceCode.WebDesigner.Logging
{
    public enum LogMessageCategory
    {
        General,
        Performance,
        SignalR,
        UIDesigner
    }
}
