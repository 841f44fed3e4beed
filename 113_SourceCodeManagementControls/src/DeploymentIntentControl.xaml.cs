/*
 * WPF user control exposing two boolean dependency properties, CreateNewChecked and UpdateChecked,
 * whose CLR setters are private, so only this class can write them through the properties. The
 * constructor leaves CreateNewChecked at its default of false and sets UpdateChecked to true.
 * SetParent stores the owning page.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Management.Controls
{
    public partial class DeploymentIntentControl : UserControl
    {
        /// <summary>
        /// Both properties are registered with a default of false, and neither has a change
        /// callback or validation.
        /// </summary>
        public static readonly DependencyProperty CreateNewCheckedProperty =
            DependencyProperty.Register("CreateNewChecked", typeof(bool), typeof(DeploymentIntentControl), new PropertyMetadata(false));

        public static readonly DependencyProperty UpdateCheckedProperty =
            DependencyProperty.Register("UpdateChecked", typeof(bool), typeof(DeploymentIntentControl), new PropertyMetadata(false));

        private IPage _parentPage;

        public DeploymentIntentControl()
        {
            InitializeComponent();
            UpdateChecked = true;
        }

        public void SetParent(IPage parent)
        {
            _parentPage = parent;
        }

        public bool CreateNewChecked
        {
            get { return (bool)GetValue(CreateNewCheckedProperty); }
            private set { SetValue(CreateNewCheckedProperty, value); }
        }

        public bool UpdateChecked
        {
            get { return (bool)GetValue(UpdateCheckedProperty); }
            private set { SetValue(UpdateCheckedProperty, value); }
        }
    }
}
