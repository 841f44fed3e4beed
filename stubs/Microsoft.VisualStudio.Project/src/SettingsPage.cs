// Stand-in for the managed package framework's property page base: its caption, the project it edits and its dirty
// state; the host's property page frame binds the project and applies the changes.
namespace Microsoft.VisualStudio.Project
{
    public abstract class SettingsPage
    {
        /// <summary>Caption of the page.</summary>
        public string Name { get; set; }

        /// <summary>The project whose properties the page shows.</summary>
        public ProjectNode ProjectMgr { get; set; }

        /// <summary>Set when a property changed and Apply has work to do.</summary>
        public bool IsDirty { get; set; }

        public virtual string GetClassName()
        {
            return GetType().FullName;
        }

        protected abstract void BindProperties();

        protected abstract int ApplyChanges();
    }
}
