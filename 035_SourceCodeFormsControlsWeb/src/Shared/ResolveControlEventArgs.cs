namespace SourceCode.Forms.Controls.Web.Shared
{
    using System;
    using System.Web.UI;

    /// <summary>
    /// Carries the ID of a control to resolve; the handler sets <see cref="Control"/>.
    /// </summary>
    public class ResolveControlEventArgs : EventArgs
    {
        public ResolveControlEventArgs(string controlId)
        {
            ControlID = controlId;
        }

        public string ControlID { get; private set; }

        public Control Control { get; set; }
    }
}
