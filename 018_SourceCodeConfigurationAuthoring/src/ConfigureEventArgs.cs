/*
 * Carries one progress message with current and total step counts, plus the object that raised it,
 * for configuration progress events.
 */
using System;

namespace SourceCode.Configuration.Authoring
{
    public class ConfigureEventArgs : EventArgs
    {
        private int _currentProgress;
        private string _message;

        private object _sender;
        private int _totalProgress;

        /// <summary>
        /// Stores the values as given; nothing checks that currentProgress is within totalProgress.
        /// </summary>
        public ConfigureEventArgs(object sender, string message, int currentProgress, int totalProgress)
        {
            _sender = sender;
            _message = message;
            _totalProgress = totalProgress;
            _currentProgress = currentProgress;
        }

        public string CurrentMessage
        {
            get { return _message; }
        }

        public int CurrentProgress
        {
            get { return _currentProgress; }
        }

        public object Sender
        {
            get { return _sender; }
        }

        public int TotalProgress
        {
            get { return _totalProgress; }
        }
    }
}
