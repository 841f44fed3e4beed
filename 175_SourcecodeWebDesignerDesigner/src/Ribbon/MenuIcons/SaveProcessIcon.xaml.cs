/*
 * Loads this UserControl's Grid, Canvas, Path and Rectangle elements from a XAML resource and
 * exposes each named element through an internal field. The constructor calls InitializeComponent,
 * which performs the load once and resolves the fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
	public class SaveProcessIcon : UserControl
	{
		internal Grid LayoutRoot;

		internal Canvas Layer_1;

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

		internal Rectangle Rectangle_12;

		/// <summary>
		/// Records that the XAML has been loaded, so repeated initialization is skipped.
		/// </summary>
		private bool _contentLoaded;

		public SaveProcessIcon()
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
			Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/Ribbon/MenuIcons/SaveProcessIcon.xaml", System.UriKind.Relative));
			LayoutRoot = (Grid)FindName("LayoutRoot");
			Layer_1 = (Canvas)FindName("Layer_1");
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
			Rectangle_12 = (Rectangle)FindName("Rectangle_12");
		}
	}
}
