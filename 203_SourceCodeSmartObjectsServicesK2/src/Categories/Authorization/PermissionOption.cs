/*
 * Pairs a name with a display ordinal. The constructor sets both, and both remain publicly
 * settable afterward.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization
{
    public class PermissionOption
    {
        public string Name { get; set; }
        public int DisplayOrdinal { get; set; }
        public PermissionOption(string Name, int DisplayOrdinal)
        {
            this.Name = Name;
            this.DisplayOrdinal = DisplayOrdinal;
        }
    }
}
