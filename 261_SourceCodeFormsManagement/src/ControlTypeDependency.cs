namespace SourceCode.Forms.Management
{
    /// <summary>
    /// A view or form that uses a control type: its ID, its kind ("View" or "Form") as Usage,
    /// its name and display name.
    /// </summary>
    public sealed class ControlTypeDependency
    {
        public string ID { get; set; }

        public string Usage { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }
    }
}
