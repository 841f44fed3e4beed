/*
 * Turns a XAML resource into this UserControl's content and gives the rest of the assembly typed
 * handles, through internal fields, to its named Grid, Canvas, Path and Rectangle elements. The
 * constructor runs InitializeComponent. That method loads the markup first, because every FindName
 * call below depends on the tree it creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
	public class SaveProcessAsTemplateIcon : UserControl
	{
		internal Grid LayoutRoot;

		internal Canvas Layer_1;

		internal Grid Group;

		internal Rectangle Rectangle;

		internal Rectangle Rectangle_0;

		internal Path Path;

		internal Path Path_1;

		internal Path Path_2;

		internal Grid Group_3;

		internal Path Path_4;

		internal Path Path_5;

		internal Path Path_6;

		internal Path Path_7;

		internal Path Path_8;

		internal Path Path_9;

		internal Path Path_10;

		internal Path Path_11;

		internal Path Path_12;

		internal Rectangle Rectangle_13;

		internal Path Path_14;

		internal Path Path_15;

		internal Rectangle Rectangle_16;

		internal Grid Group_17;

		internal Path Path_18;

		internal Path Path_19;

		internal Path Path_20;

		internal Path Path_21;

		internal Path Path_22;

		internal Grid Group_23;

		internal Path Path_24;

		internal Path Path_25;

		internal Path Path_26;

		internal Path Path_27;

		internal Path Path_28;

		/// <summary>
		/// Flips to true before the load, so a second InitializeComponent call returns immediately.
		/// </summary>
		private bool _contentLoaded;

		public SaveProcessAsTemplateIcon()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fields are assigned in markup order. Reordering these lines changes nothing, but each
		/// must still follow LoadComponent.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/Ribbon/MenuIcons/SaveProcessAsTemplateIcon.xaml", System.UriKind.Relative));
			LayoutRoot = (Grid)FindName("LayoutRoot");
			Layer_1 = (Canvas)FindName("Layer_1");
			Group = (Grid)FindName("Group");
			Rectangle = (Rectangle)FindName("Rectangle");
			Rectangle_0 = (Rectangle)FindName("Rectangle_0");
			Path = (Path)FindName("Path");
			Path_1 = (Path)FindName("Path_1");
			Path_2 = (Path)FindName("Path_2");
			Group_3 = (Grid)FindName("Group_3");
			Path_4 = (Path)FindName("Path_4");
			Path_5 = (Path)FindName("Path_5");
			Path_6 = (Path)FindName("Path_6");
			Path_7 = (Path)FindName("Path_7");
			Path_8 = (Path)FindName("Path_8");
			Path_9 = (Path)FindName("Path_9");
			Path_10 = (Path)FindName("Path_10");
			Path_11 = (Path)FindName("Path_11");
			Path_12 = (Path)FindName("Path_12");
			Rectangle_13 = (Rectangle)FindName("Rectangle_13");
			Path_14 = (Path)FindName("Path_14");
			Path_15 = (Path)FindName("Path_15");
			Rectangle_16 = (Rectangle)FindName("Rectangle_16");
			Group_17 = (Grid)FindName("Group_17");
			Path_18 = (Path)FindName("Path_18");
			Path_19 = (Path)FindName("Path_19");
			Path_20 = (Path)FindName("Path_20");
			Path_21 = (Path)FindName("Path_21");
			Path_22 = (Path)FindName("Path_22");
			Group_23 = (Grid)FindName("Group_23");
			Path_24 = (Path)FindName("Path_24");
			Path_25 = (Path)FindName("Path_25");
			Path_26 = (Path)FindName("Path_26");
			Path_27 = (Path)FindName("Path_27");
			Path_28 = (Path)FindName("Path_28");
		}
	}
}
