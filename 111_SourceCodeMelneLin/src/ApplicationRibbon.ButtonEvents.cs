using SourceCode.MelneLin.Common;

namespace SourceCode.MelneLin
{
    public partial class ApplicationRibbon
    {
        /// <summary>
        /// Hooks the click of each of the context's buttons to the handling of its command.
        /// </summary>
        private void HookInButtonEvent(Context context)
        {
            foreach (GroupButton button in context.GroupButtons)
                button.Click += GroupButton_Click;
        }
    }
}
