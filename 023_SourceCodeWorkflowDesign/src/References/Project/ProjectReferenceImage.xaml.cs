/*
 * Code-behind for the WPF user control shown as the project-reference wizard's image; the
 * constructor loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.References.Project
{
    /// <summary>
    /// Interaction logic 
    /// </summary>

    public partial class ProjectReferenceImage : UserControl
    {
        public ProjectReferenceImage()
        {
            this.InitializeComponent();
        }
    }
}
