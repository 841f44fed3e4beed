/*
 * Event data for a window move, carrying the point where the window was before the move and the
 * point where it is now.
 */
using System.Windows;

namespace SourceCode.Workflow.VisualDesigners.WizardHost {
	public class WindowMovedEventArgs : System.EventArgs {
		public WindowMovedEventArgs( Point oldLocation , Point newLocation ) {
			_oldLocation = oldLocation;
			_newLocation = newLocation;
		}

		public Point OldLocation {
			get { return _oldLocation; }
		}

		public Point NewLocation {
			get { return _newLocation; }
		}

		private Point _oldLocation;
		private Point _newLocation;
	}
}
