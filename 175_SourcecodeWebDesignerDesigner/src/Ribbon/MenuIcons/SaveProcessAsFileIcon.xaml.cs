/*
 * Fills this UserControl from its XAML resource, then looks up each named Grid, Canvas, Path and
 * Rectangle element and keeps it in a matching internal field. InitializeComponent, called from
 * the constructor, does both steps in that order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
	public class SaveProcessAsFileIcon : UserControl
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

		internal Path Path_4;

		internal Path Path_5;

		internal Rectangle Rectangle_6;

		internal Path Path_7;

		internal Path Path_8;

		internal Rectangle Rectangle_9;

		internal Rectangle Rectangle_10;

		internal Rectangle Rectangle_11;

		internal Path Path_12;

		internal Path Path_13;

		internal Path Path_14;

		internal Path Path_15;

		internal Path Path_16;

		internal Rectangle Rectangle_17;

		/// <summary>
		/// True once InitializeComponent has run, which turns any later call into a no-op.
		/// </summary>
		private bool _contentLoaded;

		public SaveProcessAsFileIcon()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Each lookup string must match an element name in the markup exactly. If a name does not
		/// match, that field is left null.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/Ribbon/MenuIcons/SaveProcessAsFileIcon.xaml", System.UriKind.Relative));
			LayoutRoot = (Grid)FindName("LayoutRoot");
			Layer_1 = (Canvas)FindName("Layer_1");
			Rectangle = (Rectangle)FindName("Rectangle");
			Path = (Path)FindName("Path");
			Path_0 = (Path)FindName("Path_0");
			Path_1 = (Path)FindName("Path_1");
			Group = (Grid)FindName("Group");
			Path_2 = (Path)FindName("Path_2");
			Path_3 = (Path)FindName("Path_3");
			Path_4 = (Path)FindName("Path_4");
			Path_5 = (Path)FindName("Path_5");
			Rectangle_6 = (Rectangle)FindName("Rectangle_6");
			Path_7 = (Path)FindName("Path_7");
			Path_8 = (Path)FindName("Path_8");
			Rectangle_9 = (Rectangle)FindName("Rectangle_9");
			Rectangle_10 = (Rectangle)FindName("Rectangle_10");
			Rectangle_11 = (Rectangle)FindName("Rectangle_11");
			Path_12 = (Path)FindName("Path_12");
			Path_13 = (Path)FindName("Path_13");
			Path_14 = (Path)FindName("Path_14");
			Path_15 = (Path)FindName("Path_15");
			Path_16 = (Path)FindName("Path_16");
			Rectangle_17 = (Rectangle)FindName("Rectangle_17");
		}
	}
}
