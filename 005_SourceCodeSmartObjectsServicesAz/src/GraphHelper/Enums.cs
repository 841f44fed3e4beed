/*
 * Names the kinds of directory link GetLinkedObjects can follow.
 */
namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.GraphHelper
{
    public static class Enums
    {
        public enum LinkType { Manager, MemberOf, DirectReports }
    }
}
