/*
 * Builds this UserControl from a XAML resource and keeps typed references to its named Grid,
 * Canvas, Rectangle, Ellipse and Path elements. The constructor calls InitializeComponent, which
 * loads the markup and then resolves each reference by name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
	public class ProcessSettingsStartOutcomesIcon : UserControl
	{
		internal Grid LayoutRoot;

		internal Canvas Layer_1;

		internal Rectangle Rectangle;

		internal Path Path;

		internal Path Path_0;

		internal Path Path_1;

		internal Grid Group;

		internal Path Path_2;

		internal Path Path_3;

		internal Grid Group_4;

		internal Ellipse Ellipse;

		internal Ellipse Ellipse_5;

		internal Path Path_6;

		internal Path Path_7;

		internal Path Path_8;

		/// <summary>
		/// Set before loading, so later calls return without rebuilding the element tree.
		/// </summary>
		private bool _contentLoaded;

		public ProcessSettingsStartOutcomesIcon()
		{
			InitializeComponent();
		}

		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/Ribbon/MenuIcons/ProcessSettingsStartOutcomesIcon.xaml", System.UriKind.Relative));
			LayoutRoot = (Grid)FindName("LayoutRoot");
			Layer_1 = (Canvas)FindName("Layer_1");
			Rectangle = (Rectangle)FindName("Rectangle");
			Path = (Path)FindName("Path");
			Path_0 = (Path)FindName("Path_0");
			Path_1 = (Path)FindName("Path_1");
			Group = (Grid)FindName("Group");
			Path_2 = (Path)FindName("Path_2");
			Path_3 = (Path)FindName("Path_3");
			Group_4 = (Grid)FindName("Group_4");
			Ellipse = (Ellipse)FindName("Ellipse");
			Ellipse_5 = (Ellipse)FindName("Ellipse_5");
			Path_6 = (Path)FindName("Path_6");
			Path_7 = (Path)FindName("Path_7");
			Path_8 = (Path)FindName("Path_8");
		}
	}
}
