/*
 * Sets a property on a WinForms control by name from any thread, moving the call to the control's
 * owning thread before writing the value through reflection.
 */
using System.Windows.Forms;

namespace SourceCode.Install.Validation.UI
{
    public static class UIHelper
    {
        public delegate void SetControlPropertyThreadSafeDelegate(Control control, string propertyName, object propertyValue);
        public delegate void SetImageIndexDelegate(TreeNode node, int index);
        public static void SetControlPropertyThreadSafe(Control control, string propertyName, object propertyValue)
        {
            if (control.InvokeRequired)
            {
                // Re-enters this same method on the UI thread; Invoke blocks until that call has
                // set the property.
                control.Invoke(new SetControlPropertyThreadSafeDelegate(SetControlPropertyThreadSafe), new object[] { control, propertyName, propertyValue });
            }
            else
            {
                control.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.SetProperty, null, control, new object[] { propertyValue });
            }
        }

    }
}
