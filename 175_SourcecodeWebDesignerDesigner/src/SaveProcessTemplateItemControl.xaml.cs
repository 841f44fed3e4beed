/*
 * Displays one process template's name as a selectable item and hands clicks to the owning
 * SaveProcessTemplateControl. Hover animations run only while the item is unselected, and changing
 * IsSelected shows or hides a selection rectangle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;

namespace Sourcecode.WebDesigner.Designer
{
	public partial class SaveProcessTemplateItemControl : UserControl,IDisposable
	{
		SaveProcessTemplateControl _parentControl;
		ProcessTemplate _template;
		public SaveProcessTemplateItemControl(SaveProcessTemplateControl parent,ProcessTemplate template)
		{
			_template = template;
			_parentControl = parent;
			// InitializeComponent must run before ItemName is used, and template must not be null
			// because its Name is read.
			InitializeComponent();
			ItemName.Text = template.Name;
		}
		public ProcessTemplate ProcessTemplate
		{
			get
			{
				return _template;
			}
		}
		private void UserControl_MouseEnter(object sender, MouseEventArgs e)
		{
			if (!_isSelected)
			{
				MouseEnterAnimation.Begin();
			}
		}

		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!_isSelected)
			{
				MouseLeaveAnimation.Begin();
			}
		}
		private bool _isSelected = false;
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (value != _isSelected)
				{
					_isSelected = value;
					SelectionRectangle.Visibility = _isSelected ? Visibility.Visible : Visibility.Collapsed;
					// While the item was selected, hover animations were skipped, so deselecting
					// replays the leave animation to reset the item's look.
					if (!_isSelected)
					{
						MouseLeaveAnimation.Begin();
					}
				}
			}
		}

		private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// This handler never sets IsSelected itself; selection is left to the parent.
			_parentControl.SelectProcess(this);
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
