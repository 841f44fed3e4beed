using System.Windows.Controls;

namespace SourceCode.Workflow.DesignerFramework
{
    public partial class QuestionImage : Grid
    {
        /// <summary>
        /// Builds the 48x48 question icon that is declared in QuestionImage.xaml.
        /// </summary>
        public QuestionImage()
        {
            InitializeComponent();
        }
    }
}
