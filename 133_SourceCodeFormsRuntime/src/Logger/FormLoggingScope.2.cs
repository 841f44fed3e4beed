/*
 * Sets up a logging scope for the Form item type, with no name.
 */
using System.Diagnostics.Tracing;

namespace SourceCode.Forms.Runtime.Logger
{
    internal class FormLoggingScope : LoggingScope
    {

        public FormLoggingScope()
            : base(LoggingItemType.Form)
        {
        }
    }
}
