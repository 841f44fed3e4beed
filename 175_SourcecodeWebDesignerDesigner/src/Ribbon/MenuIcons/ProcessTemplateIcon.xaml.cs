/*
 * Loads a XAML resource into this UserControl and stores its named Grid, Canvas, Rectangle and
 * Path elements in internal fields. The constructor runs InitializeComponent, and every field
 * stays null until that load and lookup finish.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
	public class ProcessTemplateIcon : UserControl
	{
		internal Grid LayoutRoot;

		internal Canvas Layer_1;

		internal Grid Group;

		internal Rectangle Rectangle;

		internal Rectangle Rectangle_0;

		internal Path Path;

		internal Rectangle Rectangle_1;

		internal Path Path_2;

		internal Path Path_3;

		internal Grid Group_4;

		internal Rectangle Rectangle_5;

		internal Path Path_6;

		internal Path Path_7;

		internal Path Path_8;

		internal Path Path_9;

		internal Grid Group_10;

		internal Rectangle Rectangle_11;

		internal Path Path_12;

		internal Path Path_13;

		internal Path Path_14;

		internal Path Path_15;

		internal Grid Group_16;

		internal Rectangle Rectangle_17;

		internal Path Path_18;

		internal Path Path_19;

		internal Path Path_20;

		internal Path Path_21;

		internal Rectangle Rectangle_22;

		private bool _contentLoaded;

		public ProcessTemplateIcon()
		{
			InitializeComponent();
		}

		/// <summary>
		/// FindName searches the tree that LoadComponent has just built, so the load must come
		/// first. A name missing from the markup leaves its field null, and an element of a
		/// different type makes the cast throw.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/Ribbon/MenuIcons/ProcessTemplateIcon.xaml", System.UriKind.Relative));
			LayoutRoot = (Grid)FindName("LayoutRoot");
			Layer_1 = (Canvas)FindName("Layer_1");
			Group = (Grid)FindName("Group");
			Rectangle = (Rectangle)FindName("Rectangle");
			Rectangle_0 = (Rectangle)FindName("Rectangle_0");
			Path = (Path)FindName("Path");
			Rectangle_1 = (Rectangle)FindName("Rectangle_1");
			Path_2 = (Path)FindName("Path_2");
			Path_3 = (Path)FindName("Path_3");
			Group_4 = (Grid)FindName("Group_4");
			Rectangle_5 = (Rectangle)FindName("Rectangle_5");
			Path_6 = (Path)FindName("Path_6");
			Path_7 = (Path)FindName("Path_7");
			Path_8 = (Path)FindName("Path_8");
			Path_9 = (Path)FindName("Path_9");
			Group_10 = (Grid)FindName("Group_10");
			Rectangle_11 = (Rectangle)FindName("Rectangle_11");
			Path_12 = (Path)FindName("Path_12");
			Path_13 = (Path)FindName("Path_13");
			Path_14 = (Path)FindName("Path_14");
			Path_15 = (Path)FindName("Path_15");
			Group_16 = (Grid)FindName("Group_16");
			Rectangle_17 = (Rectangle)FindName("Rectangle_17");
			Path_18 = (Path)FindName("Path_18");
			Path_19 = (Path)FindName("Path_19");
			Path_20 = (Path)FindName("Path_20");
			Path_21 = (Path)FindName("Path_21");
			Rectangle_22 = (Rectangle)FindName("Rectangle_22");
		}
	}
}
