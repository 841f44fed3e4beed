/*
 * Contract for a disposable browser control with a size, a selected item and a selectable path of
 * TreeItemState entries.
 */
namespace SourceCode.Workflow.WizardFramework.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    public interface IContextBrowser : IDisposable
    {
        /// <summary>
        /// Exposes a native window handle alongside the WPF Parent, so hosts of both kinds can
        /// reach it.
        /// </summary>
        IntPtr WindowHandle { get; }
        DependencyObject Parent { get; }
        event EventHandler<ContextBrowserEventArgs> ItemDoubleClick;
        /// <summary>
        /// Raised before a drag starts, ahead of any use of an item's DragData.
        /// </summary>
        event EventHandler BeforeDoDragDrop;
        double Width { get; set; }
        double Height { get; set; }
        bool UseVisualStudioMenu { get; set; }

        IContextBrowserItem GetSelectedItem();
        void SetSelectedPath(List<TreeItemState> path);
        void SetParentWindowHandle(IntPtr windowHandle);
    }
}
