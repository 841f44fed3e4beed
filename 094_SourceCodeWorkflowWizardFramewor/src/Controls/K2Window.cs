using System.Windows;
using System.Windows.Media;

namespace SourceCode.Workflow.WizardFramework.Controls
{
	/// <summary>
	/// K2Window represents CALRELIO themed windows
	/// </summary>
    public class K2Window : Window
    {
		/// <summary>
		/// Initializes the <see cref="K2Window"/> class.
		/// </summary>
        static K2Window()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(K2Window), new FrameworkPropertyMetadata(typeof(K2Window)));
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="K2Window"/> class.
		/// </summary>
        public K2Window()
        {
            // A current value set here gives way to any Background from the default style.
            this.SetCurrentValue(BackgroundProperty, Brushes.Pink);
        }
    }
}
