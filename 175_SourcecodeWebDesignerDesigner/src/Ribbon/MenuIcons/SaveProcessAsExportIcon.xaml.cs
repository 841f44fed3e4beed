/*
 * Loads its layout from a XAML resource and binds the named Grid, Canvas, Path and Rectangle
 * elements to internal fields, so other code in the assembly can reach individual shapes.
 * Construction triggers the load through InitializeComponent, which does the work at most once per
 * instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
	public class SaveProcessAsExportIcon : UserControl
	{
		internal Grid LayoutRoot;

		internal Canvas Layer_1;

		internal Path Path;

		internal Path Path_0;

		internal Path Path_1;

		internal Grid Group;

		internal Path Path_2;

		internal Grid Group_3;

		internal Grid Group_4;

		internal Path Path_5;

		internal Path Path_6;

		internal Grid Group_7;

		internal Path Path_8;

		internal Path Path_9;

		internal Path Path_10;

		internal Grid Group_11;

		internal Path Path_12;

		internal Path Path_13;

		internal Path Path_14;

		internal Grid Group_15;

		internal Path Path_16;

		internal Path Path_17;

		internal Path Path_18;

		internal Path Path_19;

		internal Path Path_20;

		internal Path Path_21;

		internal Grid Group_22;

		internal Path Path_23;

		internal Path Path_24;

		internal Path Path_25;

		internal Path Path_26;

		internal Rectangle Rectangle;

		internal Path Path_27;

		internal Path Path_28;

		internal Rectangle Rectangle_29;

		internal Grid Group_30;

		internal Path Path_31;

		internal Path Path_32;

		internal Path Path_33;

		internal Path Path_34;

		internal Path Path_35;

		internal Rectangle Rectangle_36;

		/// <summary>
		/// Guards against a second load. It is set before LoadComponent runs, so if that call
		/// throws, later calls still return early and do not retry.
		/// </summary>
		private bool _contentLoaded;

		public SaveProcessAsExportIcon()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The relative URI names this control's markup inside the assembly, so moving or renaming
		/// the XAML file means changing this string.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/Ribbon/MenuIcons/SaveProcessAsExportIcon.xaml", System.UriKind.Relative));
			LayoutRoot = (Grid)FindName("LayoutRoot");
			Layer_1 = (Canvas)FindName("Layer_1");
			Path = (Path)FindName("Path");
			Path_0 = (Path)FindName("Path_0");
			Path_1 = (Path)FindName("Path_1");
			Group = (Grid)FindName("Group");
			Path_2 = (Path)FindName("Path_2");
			Group_3 = (Grid)FindName("Group_3");
			Group_4 = (Grid)FindName("Group_4");
			Path_5 = (Path)FindName("Path_5");
			Path_6 = (Path)FindName("Path_6");
			Group_7 = (Grid)FindName("Group_7");
			Path_8 = (Path)FindName("Path_8");
			Path_9 = (Path)FindName("Path_9");
			Path_10 = (Path)FindName("Path_10");
			Group_11 = (Grid)FindName("Group_11");
			Path_12 = (Path)FindName("Path_12");
			Path_13 = (Path)FindName("Path_13");
			Path_14 = (Path)FindName("Path_14");
			Group_15 = (Grid)FindName("Group_15");
			Path_16 = (Path)FindName("Path_16");
			Path_17 = (Path)FindName("Path_17");
			Path_18 = (Path)FindName("Path_18");
			Path_19 = (Path)FindName("Path_19");
			Path_20 = (Path)FindName("Path_20");
			Path_21 = (Path)FindName("Path_21");
			Group_22 = (Grid)FindName("Group_22");
			Path_23 = (Path)FindName("Path_23");
			Path_24 = (Path)FindName("Path_24");
			Path_25 = (Path)FindName("Path_25");
			Path_26 = (Path)FindName("Path_26");
			Rectangle = (Rectangle)FindName("Rectangle");
			Path_27 = (Path)FindName("Path_27");
			Path_28 = (Path)FindName("Path_28");
			Rectangle_29 = (Rectangle)FindName("Rectangle_29");
			Group_30 = (Grid)FindName("Group_30");
			Path_31 = (Path)FindName("Path_31");
			Path_32 = (Path)FindName("Path_32");
			Path_33 = (Path)FindName("Path_33");
			Path_34 = (Path)FindName("Path_34");
			Path_35 = (Path)FindName("Path_35");
			Rectangle_36 = (Rectangle)FindName("Rectangle_36");
		}
	}
}
