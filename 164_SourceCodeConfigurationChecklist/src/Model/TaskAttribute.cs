using System;

namespace SourceCode.Configuration.Checklist.Model
{
    /// <summary>
    /// Names a task class and says how the checklist runs it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TaskAttribute : Attribute
    {
        public string Name { get; set; }

        public TaskType Type { get; set; }

        public string Group { get; set; }
    }
}
