using System.Windows.Forms;

namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// A bordered panel that shows a status message over a view, centred in the space it is given.
    /// </summary>
    public class StatusPanel : UserControl
    {
        private readonly Label _message;

        /// <summary>
        /// Initializes a new StatusPanel instance.
        /// </summary>
        public StatusPanel()
        {
            _message = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
            Controls.Add(_message);
        }

        /// <summary>
        /// Sets the message shown.
        /// </summary>
        public void SetMessage(string message)
        {
            _message.Text = message;
        }

        /// <summary>
        /// Places the panel in the middle of an area of the given width and height.
        /// </summary>
        public void Center(int width, int height)
        {
            Left = (width - Width) / 2;
            Top = (height - Height) / 2;
        }
    }
}
