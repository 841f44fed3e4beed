/*
 * Creates this UserControl's visual tree from a XAML resource and caches its named Grid, Canvas,
 * Path and Rectangle elements in internal fields. The constructor triggers InitializeComponent,
 * which loads the markup once and then fills the fields by name lookup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
	public class SaveProcessAsIcon : UserControl
	{
		internal Grid LayoutRoot;

		internal Canvas Layer_1;

		internal Grid Group;

		internal Path Path;

		internal Path Path_0;

		internal Path Path_1;

		internal Rectangle Rectangle;

		internal Path Path_2;

		internal Path Path_3;

		internal Rectangle Rectangle_4;

		internal Rectangle Rectangle_5;

		internal Path Path_6;

		internal Path Path_7;

		internal Rectangle Rectangle_8;

		internal Rectangle Rectangle_9;

		internal Rectangle Rectangle_10;

		internal Rectangle Rectangle_11;

		internal Grid Group_12;

		internal Path Path_13;

		internal Path Path_14;

		internal Path Path_15;

		internal Path Path_16;

		internal Path Path_17;

		internal Rectangle Rectangle_18;

		/// <summary>
		/// Keeps the markup from being loaded into this instance more than once.
		/// </summary>
		private bool _contentLoaded;

		public SaveProcessAsIcon()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The casts assume each named element has the field's type. A Path found under a
		/// Rectangle's name, for example, would throw here.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/Ribbon/MenuIcons/SaveProcessAsIcon.xaml", System.UriKind.Relative));
			LayoutRoot = (Grid)FindName("LayoutRoot");
			Layer_1 = (Canvas)FindName("Layer_1");
			Group = (Grid)FindName("Group");
			Path = (Path)FindName("Path");
			Path_0 = (Path)FindName("Path_0");
			Path_1 = (Path)FindName("Path_1");
			Rectangle = (Rectangle)FindName("Rectangle");
			Path_2 = (Path)FindName("Path_2");
			Path_3 = (Path)FindName("Path_3");
			Rectangle_4 = (Rectangle)FindName("Rectangle_4");
			Rectangle_5 = (Rectangle)FindName("Rectangle_5");
			Path_6 = (Path)FindName("Path_6");
			Path_7 = (Path)FindName("Path_7");
			Rectangle_8 = (Rectangle)FindName("Rectangle_8");
			Rectangle_9 = (Rectangle)FindName("Rectangle_9");
			Rectangle_10 = (Rectangle)FindName("Rectangle_10");
			Rectangle_11 = (Rectangle)FindName("Rectangle_11");
			Group_12 = (Grid)FindName("Group_12");
			Path_13 = (Path)FindName("Path_13");
			Path_14 = (Path)FindName("Path_14");
			Path_15 = (Path)FindName("Path_15");
			Path_16 = (Path)FindName("Path_16");
			Path_17 = (Path)FindName("Path_17");
			Rectangle_18 = (Rectangle)FindName("Rectangle_18");
		}
	}
}
