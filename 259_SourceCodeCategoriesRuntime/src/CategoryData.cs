using System;

namespace SourceCode.Categories.Runtime
{
    /// <summary>
    /// An item filed under a category: its data (the id of a form, view, workflow and the like),
    /// its data type name and display name, as the store reads and writes it.
    /// </summary>
    public class CategoryData
    {
        public int Id { get; set; }
        public Category Category { get; set; }
        public string CategoryPath { get; set; }
        public string Data { get; set; }
        public string DataType { get; set; }
        public string Name { get; set; }
        public Guid Guid { get; set; }
        public long ObjectRights { get; set; }
    }
}
