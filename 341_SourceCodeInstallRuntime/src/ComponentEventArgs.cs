/*
 * Event data that pairs a package component with an Executor.ComponentState and a message; the
 * constructor sets all three, and they stay writable afterwards.
 */
using System;
using SourceCode.Install.Package.Components;

namespace SourceCode.Install.Runtime
{
    public class ComponentEventArgs : EventArgs
    {
        public ComponentEventArgs(Component component, Executor.ComponentState state, string message)
        {
            Component = component;
            ComponentState = state;
            Message = message;
        }

        public Component Component { get; set; }
        public Executor.ComponentState ComponentState { get; set; }
        public string Message { get; set; }
    }
}
