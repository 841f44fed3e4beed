using System;
using System.Drawing.Design;

namespace SourceCode.Framework
{
	/// <summary>
	/// The view of a designer a designer host shows: it offers its objects for selection, takes
	/// the selection and the chosen toolbox item, and is parented to the host's window.
	/// </summary>
	public interface IDesignerHostView : ICommandHandler
	{
		object[] GetObjectsAvailableForSelection();
		bool SelectObjects(object[] selectedObjects);
		void SelectedToolboxItemChanged(ToolboxItem item);
		void SetParentHandle(IntPtr parentHandle);
	}
}
