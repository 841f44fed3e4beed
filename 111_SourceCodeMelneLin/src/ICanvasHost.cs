/*
 * Contract for a host that exposes a settable WPF framework element.
 */
using System.Windows;

namespace SourceCode.MelneLin
{
    public interface ICanvasHost
    {
        FrameworkElement Element { get; set; }
    }
}
