/*
 * Carries a Cancelled flag, false at construction, which button-click handlers can set and the
 * code raising the event can read back afterwards.
 */
namespace SourceCode.Framework
{
	using System;

    public class ModalWindowButtonClickEventArgs : EventArgs
    {
        private bool _cancelled;

        public ModalWindowButtonClickEventArgs()
        {
            _cancelled = false;
        }

        public bool Cancelled
        {
            set { _cancelled = value; }
            get { return _cancelled; }
        }
    }
}
