using System.ComponentModel;

namespace SourceCode.Management.SnapIns.Common
{
    /// <summary>
    /// Tracks components that belong to a wizard so they can be added and removed.
    /// </summary>
    public interface IWizardManager
    {
        /// <summary>
        /// Adds the component.
        /// </summary>
        /// <param name="component">The component.</param>
        void AddComponent(IComponent component);

        /// <summary>
        /// Removes the component.
        /// </summary>
        /// <param name="component">The component.</param>
        void RemoveComponent(IComponent component);
    }
}
