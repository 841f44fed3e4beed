/*
 * Holds the node type identifier that the snap-in publishes as extensible.
 */
namespace SourceCode.Management.SnapIns.K2Management
{
    public class Constants
    {
        public const string K2ManagementPublishesNodeTypeID = "{ED5FAE9A-5500-4227-9437-F4D1F73331F1}";
    }
}
