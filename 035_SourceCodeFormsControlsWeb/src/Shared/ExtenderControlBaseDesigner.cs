namespace SourceCode.Forms.Controls.Web.Shared
{
    using System.Web.UI.Design;

    /// <summary>
    /// Designer of an extender of type <typeparamref name="T"/> in the Visual Studio page designer.
    /// </summary>
    public class ExtenderControlBaseDesigner<T> : ExtenderControlDesigner where T : ExtenderControlBase
    {
        /// <summary>
        /// The extender being designed.
        /// </summary>
        protected T ExtenderControl
        {
            get { return Component as T; }
        }
    }
}
