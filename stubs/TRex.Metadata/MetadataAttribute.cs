using System;

// Stand-in (see the project file): the friendly name, description and visibility of an action,
// parameter or property.
namespace TRex.Metadata
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class MetadataAttribute : Attribute
    {
        public MetadataAttribute()
        {
        }

        public MetadataAttribute(string friendlyName, string description = null)
        {
            FriendlyName = friendlyName;
            Description = description;
        }

        public string FriendlyName { get; set; }

        public string Description { get; set; }

        public VisibilityType Visibility { get; set; }
    }
}
