namespace SourceCode.SmartObjects.Services.K2Management
{
    using System;

    /// <summary>
    /// Data layer related to the Web Designer collection: NavigationTargetTypeDataCollection
    /// </summary>
    public class NavigationTargetTypeData
    {
        /// <summary>
        /// Members are nullable or reference types, so unset fields stay null.
        /// </summary>
        public Guid? ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
