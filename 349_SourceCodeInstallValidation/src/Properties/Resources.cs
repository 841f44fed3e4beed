using System.Drawing;

namespace SourceCode.Install.Validation.Properties
{
    /// <summary>
    /// The images of the validation controls, embedded in this assembly.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap _loader;

        /// <summary>
        /// The spinner the validation overlay shows while a validator runs.
        /// </summary>
        internal static Bitmap loader
        {
            get
            {
                if (_loader == null)
                {
                    using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("SourceCode.Install.Validation.Properties.loader.png"))
                    {
                        _loader = new Bitmap(stream);
                    }
                }
                return _loader;
            }
        }
    }
}
