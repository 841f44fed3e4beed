/*
 * Logging scope for views: a LoggingScope of type View with null second argument.
 */
namespace SourceCode.Forms.Runtime.Logger
{
    class ViewLoggingScope : LoggingScope
    {
        public ViewLoggingScope() : base(LoggingItemType.View, null) { }
    }
}
