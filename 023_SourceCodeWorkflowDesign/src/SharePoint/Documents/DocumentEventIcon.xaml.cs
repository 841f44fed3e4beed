/*
 * Code-behind for a user control whose constructor only loads its markup through
 * InitializeComponent; it holds no other logic.
 */
using SourceCode.Framework;

using SourceCode.Workflow.Authoring;

using System.Windows;
using System.Windows.Controls;

using SourceCode.Workflow.Design.VisualObjects;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    public partial class DocumentEventIcon : UserControl
    {
        #region Constructors
        public DocumentEventIcon()
        {
            InitializeComponent();
        }
        #endregion
    }
}
