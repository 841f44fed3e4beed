/*
 * Holds one navigation scheme entry as plain settable properties. The nullable Guid and bool
 * members let a value be absent rather than default to an empty Guid or false. The icon and the
 * target type are each carried as both an ID and a name.
 */
namespace SourceCode.SmartObjects.Services.K2Management
{
    using System;

    /// <summary>
    /// Data layer related to the Web Designer collection: NavigationSchemeDataCollection
    /// </summary>
    public class NavigationSchemeData
    {
        public Guid? ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Tooltip { get; set; }
        public bool? IsDefault { get; set; }
        public bool? IsSystem { get; set; }
        public bool? IsVisible { get; set; }
        public bool? ForceRefresh { get; set; }
        public string Icon { get; set; }
        public Guid? IconID { get; set; }
        public string IconName { get; set; }
        public Guid? TargetTypeID { get; set; }
        public string TargetTypeName { get; set; }
        public string TargetPath { get; set; }
    }
}
