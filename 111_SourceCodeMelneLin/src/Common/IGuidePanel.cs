/*
 * Contract for a panel wrapping a Krypton header group, with settable Visable and Width.
 */
using ComponentFactory.Krypton.Toolkit;

namespace SourceCode.MelneLin.Common
{
    public interface IGuidePanel
    {
        #region Properties

        KryptonHeaderGroup KryptonHeaderGroup { get; set; }

        bool Visable { get; set; }

        int Width { get; set; }

        #endregion
    }
}
