// Stand-in for the console service through which a snap-in registers the callback that shows its help; the
// console calls it when help is asked for.
using System.Collections.Generic;

namespace Microsoft.ManagementConsole
{
    public static class SnapInCallbackService
    {
        public delegate void SnapInHelpTopicCallback(object parameter);

        static readonly Dictionary<SnapIn, SnapInHelpTopicCallback> _helpCallbacks = new Dictionary<SnapIn, SnapInHelpTopicCallback>();

        public static void RegisterSnapInHelpTopicCallback(SnapIn snapIn, SnapInHelpTopicCallback callback)
        {
            lock (_helpCallbacks)
                _helpCallbacks[snapIn] = callback;
        }
    }
}
