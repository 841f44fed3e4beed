/*
 * WPF panel whose SelectedTarget and Source are thin views over its DataContext, which must be a
 * ListCompareMoreInfoControlViewModel. A null DataContext makes any access throw
 * NullReferenceException, and a DataContext of another type throws InvalidCastException.
 */
using System.Windows.Controls;

namespace SourceCode.Management.Controls
{    
    public partial class ListCompareMoreInfoControl : UserControl
    {
        public ListCompareMoreInfoControl()
        {
            InitializeComponent();
        }

        public SelectSharePointListTreeItem SelectedTarget
        {
            get
            {
                return ((ListCompareMoreInfoControlViewModel)DataContext).SelectedTarget;                
            }
            set
            {
                ((ListCompareMoreInfoControlViewModel)DataContext).SelectedTarget = value;                
            }
        }
        public SharePointListInfo Source
        {
            get
            {
                return ((ListCompareMoreInfoControlViewModel)DataContext).Source;
            }
        }
    }
}
