/*
 * WPF link control with bindable Description, HeadingSize and HeadingWeight properties that opens
 * help for the page it belongs to. The owning page must call SetParent first. When the link is
 * clicked, the handler asks that page for an IHelpService and passes it the page's HelpID.
 */
using System.Windows;
using System.Windows.Controls;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    public partial class LearnMoreControl : UserControl
    {
        /// <summary>
        /// Null until a page assigns text, as ListCompareMoreInfo does when it is activated.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof (string), typeof (LearnMoreControl), new PropertyMetadata(null));
        
        public static readonly DependencyProperty HeadingSizeProperty =
            DependencyProperty.Register("HeadingSize", typeof(double), typeof(LearnMoreControl), new PropertyMetadata(11.0));

        public static readonly DependencyProperty HeadingWeightProperty =
            DependencyProperty.Register("HeadingWeight", typeof(FontWeight), typeof(LearnMoreControl), new PropertyMetadata(FontWeights.Normal));

        private IPage _parentPage;

        public LearnMoreControl()
        {
            InitializeComponent();
            HeadingSize = 11;
            HeadingWeight = FontWeights.Normal;
        }

        /// <summary>
        /// With no parent set, or when the page finds no help service, both null-conditional steps
        /// short-circuit and the click does nothing. The second use of _parentPage runs only when
        /// help is non-null, which means a parent was set.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var help = _parentPage?.GetService<IHelpService>();
            help?.ShowHelp(this._parentPage.HelpID);
        }

        public void SetParent(IPage parent)
        {
            _parentPage = parent;
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public double HeadingSize
        {
            get { return (double)GetValue(HeadingSizeProperty); }
            set { SetValue(HeadingSizeProperty, value); }
        }

        public FontWeight HeadingWeight
        {
            get { return (FontWeight)GetValue(HeadingWeightProperty); }
            set { SetValue(HeadingWeightProperty, value); }
        }
    }
}
