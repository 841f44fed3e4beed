/*
 * Extends the default framework error display so that each error shown to the user is also written
 * to the snap-in's event logger, when the snap-in provides one.
 */
namespace SourceCode.Management.SnapIns.CalraRia
{
    using SourceCode.Management.Controls.Framework;
    using SourceCode.Management.SnapIns.Common;
    using System.Windows.Forms;

    internal class MMCUIFrameworkService: DefaultFrameworkService
	{
        private K2ManagementSnapIn _managementSnapIn;

        public MMCUIFrameworkService(K2ManagementSnapIn managementSnapIn)
        {
            _managementSnapIn = managementSnapIn;
        }
        /// <summary>
        /// Shows the specified exception.
        /// </summary>
        /// <param name="title">The display title.</param>
        /// <param name="message">Display message.</param>
        /// <param name="details">Error specific details.</param>
        /// <param name="parent">Parent window.</param>
        public override void ShowError(string title, string message, string details, IWin32Window parent)
        {
            // The base class shows the error first, and logging happens only after that call
            // returns.
            base.ShowError(title, message, details, parent);

            // The logger is looked up on every call, so a missing logger just means the error is
            // shown but not logged.
            var logger = this._managementSnapIn.GetService<IEventLogger>();

            if (logger != null)
            {
                // Only the message is logged; the title and details are not.
                logger.LogEvent(message);
            }
        }
	}
}
