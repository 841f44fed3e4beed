using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Component = SourceCode.Install.Package.Components.Component;

namespace Update
{
    /// <summary>
    /// A group of components in the update window: its name over a row (ComponentControl) per
    /// component, folded until opened or until a component can't be updated.
    /// </summary>
    public class PackageControl : UserControl
    {
        public PackageControl(List<Component> components, string name)
        {
            var header = new Label { Content = name, FontWeight = FontWeights.Bold };
            header.MouseDown += (sender, e) => Toggle(ComponentsPanel.Visibility != Visibility.Visible);
            foreach (var component in components)
            {
                ComponentsPanel.Children.Add(new ComponentControl(component));
            }
            var panel = new StackPanel();
            panel.Children.Add(header);
            panel.Children.Add(ComponentsPanel);
            Content = panel;
            Toggle(false);
        }

        public StackPanel ComponentsPanel { get; } = new StackPanel();

        /// <summary>
        /// The worst status of its components: unable to install, then error, then warning.
        /// </summary>
        public Status.Flag PackageStatus
        {
            get
            {
                var statuses = ComponentsPanel.Children.OfType<ComponentControl>().Select(c => c.ComponentStatus).ToList();
                foreach (var flag in new[] { Status.Flag.UnableToInstall, Status.Flag.Error, Status.Flag.Warning })
                {
                    if (statuses.Contains(flag))
                    {
                        return flag;
                    }
                }
                return Status.Flag.Success;
            }
        }

        public void Toggle(bool open)
        {
            ComponentsPanel.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs each component in turn.
        /// </summary>
        public void Execute()
        {
            foreach (var control in ComponentsPanel.Children.OfType<ComponentControl>())
            {
                control.Execute();
            }
        }
    }
}
