namespace SourceCode.Forms.Design.Properties
{
    /// <summary>
    /// The texts of this assembly, read from SourceCode.Forms.Design.Properties.Resources.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Forms.Design.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string ErrorInvalidVersion
        {
            get { return ResourceManager.GetString("ErrorInvalidVersion", Culture); }
        }
    }
}
