using System;
using System.Windows;
using System.Windows.Media;

namespace SourceCode.Workflow.WizardFramework.Controls
{
	/// <summary>
	/// Finds elements of a type in the visual tree of the library's controls.
	/// </summary>
	internal static class Helpers
	{
		/// <summary>
		/// The first element of the type below the given one, breadth first; null when there is none.
		/// </summary>
		public static DependencyObject FindElementOfType(DependencyObject root, Type type)
		{
			System.Collections.Generic.Queue<DependencyObject> queue = new System.Collections.Generic.Queue<DependencyObject>();
			queue.Enqueue(root);
			while (queue.Count > 0)
			{
				DependencyObject element = queue.Dequeue();
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(element, i);
					if (type.IsInstanceOfType(child))
						return child;
					queue.Enqueue(child);
				}
			}
			return null;
		}

		/// <summary>
		/// The given element or its nearest visual parent of the type; null when there is none.
		/// </summary>
		public static DependencyObject FindElementOfTypeUp(DependencyObject element, Type type)
		{
			while (element != null && !type.IsInstanceOfType(element))
				element = VisualTreeHelper.GetParent(element);
			return element;
		}
	}
}
