using System;
using System.Windows.Forms;

namespace SourceCode.Install.Validation.UI
{
    public partial class ValidationControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationControl"/> class.
        /// </summary>
        public ValidationControl()
        {
            InitializeComponent();
        }

        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            // Redraws every 400 ms so the loader image keeps moving while the UI thread is pumped
            // by DoEvents.
            ValidatorImage.Refresh();
        }
    }
}
