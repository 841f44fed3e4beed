/*
 * Event data for a view change, carrying the view active before it and the view active after it;
 * both stay writable after construction.
 */
using System;

namespace SourceCode.Framework.Interfaces
{
	/// <summary>
	/// Event data for a change from one view to another.
	/// </summary>
	public class ViewChangedArgs : EventArgs
	{
		private View _oldView;
		private View _newView;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="oldView"></param>
		/// <param name="newView"></param>
		public ViewChangedArgs(View oldView, View newView)
		{
			// The constructor assigns through the properties and does no null check, so either
			// view may be null.
			OldView = oldView;
			NewView = newView;
		}

		/// <summary>
		/// Gets or sets the view that is now active.
		/// </summary>
		public View NewView
		{
			get
			{
				return _newView;
			}
			set
			{
				_newView = value;
			}
		}

		/// <summary>
		/// Gets or sets the view that was active before the change.
		/// </summary>
		public View OldView
		{
			get
			{
				return _oldView;
			}
			set
			{
				_oldView = value;
			}
		}
	}
}
