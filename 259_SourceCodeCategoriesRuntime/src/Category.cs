using System;

namespace SourceCode.Categories.Runtime
{
    /// <summary>
    /// A category as the store reads and writes it: a row of the category table with its system,
    /// parent and the rights of the session user on it. The store and the legacy translator fill
    /// it; only the ids need be set to name a category in a call.
    /// </summary>
    public class Category
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int CategoryFlags { get; set; }
        public Guid Guid { get; set; }
        public long ObjectRights { get; set; }
        public string Path { get; set; }
        public CategorySystem CategorySystem { get; set; }
        public Category ParentCategory { get; set; }
    }
}
