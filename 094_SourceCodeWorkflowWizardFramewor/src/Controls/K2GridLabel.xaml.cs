/*
 * Code-behind for the cell that K2Grid places in Label columns; it only loads its XAML, which
 * supplies the Label text block the grid binds.
 */
#pragma warning disable 1591

namespace SourceCode.Workflow.WizardFramework.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for K2GridLabel.xaml
    /// </summary>
    public partial class K2GridLabel : UserControl
    {
        #region Constructors (1) 

        public K2GridLabel()
        {
            this.InitializeComponent();
        }

        #endregion Constructors 
    }
}

#pragma warning restore 1591
