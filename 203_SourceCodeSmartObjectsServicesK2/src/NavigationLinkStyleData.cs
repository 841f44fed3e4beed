namespace SourceCode.SmartObjects.Services.K2Management
{
    using System;


    /// <summary>
    /// Data layer related to the Web Designer collection: NavigationLinkStyleDataCollection
    /// </summary>
    public class NavigationLinkStyleData
    {
        public Guid? ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// This is nullable, so an unknown value stays distinct from false.
        /// </summary>
        public bool? IsSystem { get; set; }
    }
}
