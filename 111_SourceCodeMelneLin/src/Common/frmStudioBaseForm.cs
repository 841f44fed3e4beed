using ComponentFactory.Krypton.Toolkit;

namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// The studio's main window: a Krypton form that keeps the chosen colour theme and whether it paints double-buffered.
    /// </summary>
    public class frmStudioBaseForm : KryptonForm
    {
        public int Theme { get; set; }

        public bool DoubleBuffer
        {
            get { return DoubleBuffered; }
            set { DoubleBuffered = value; }
        }
    }
}
