using System;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
	/// <summary>
	/// Raised by an EventedList around a Clear.
	/// </summary>
	public class EventedListEventArgs : EventArgs
	{
	}
}
