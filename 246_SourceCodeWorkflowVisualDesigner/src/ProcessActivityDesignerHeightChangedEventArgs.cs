#region Using Directives

using System;

#endregion

namespace SourceCode.Workflow.VisualDesigners
{
	/// <summary>
	/// Used by the ProcessActivityDesigner's PropertyChanged to determine if the height was changed.
	/// </summary>
	public class ProcessActivityDesignerHeightChangedEventArgs : EventArgs
	{
		double _newSize;
		double _oldSize;

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="oldSize">The old height</param>
		/// <param name="newSize">The new height</param>
		public ProcessActivityDesignerHeightChangedEventArgs( double oldSize, double newSize )
		{
			// The constructor takes the old size first and the new size second. Swapping them
			// reverses the sign of any height difference.
			_oldSize = oldSize;
			_newSize = newSize;
		}

		/// <summary>
		/// Gets the new value of what was changed
		/// </summary>
		public double NewSize
		{
			get
			{
				return _newSize;
			}
		}

		/// <summary>
		/// Gets the old value of what was changed.
		/// </summary>
		public double OldSize
		{
			get
			{
				return _oldSize;
			}
		}
	}
}
