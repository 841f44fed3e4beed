using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.GeneralProperties
{
	/// <summary>
	/// Interaction logic for CustomConfigSettingsPage.xaml
	/// </summary>
	public partial class CustomConfigSettingsPage : WizardPage
	{
		#region Fields

		/// <summary>
		/// One table with one string column "col1"; the Setting column's text boxes bind to it.
		/// </summary>
		private DataSet _data;

		private readonly List<K2TextBox> _k2TextBoxes;

		#endregion Fields

		#region Constructors

		public CustomConfigSettingsPage(PersistableContainerObject dataobject)
			: base(dataobject)
		{
			InitializeComponent();

			// Start with an empty dataset
			InitializeDataSet();

			SetupListViewColumns();
			lstvSettings.DataContext = _data;

			// Seeds one row so the grid shows an entry on first display.
			DataRow dr = _data.Tables[0].NewRow();
			dr[0] = "bah";
			_data.Tables[0].Rows.Add(dr);

			// Filled on activation, once the list view's row containers exist.
			_k2TextBoxes = new List<K2TextBox>();
		}

		#endregion Constructors

		#region Helper Method Members

		private void InitializeDataSet()
		{
			// Create an empty DataSet.
			_data = new DataSet();

			// Setup first table with 1 column
			_data.Tables.Add("table1");

			_data.Tables[0].Columns.Add("col1");
		}

		private void SetupListViewColumns()
		{
			// Start with a GridView
			var gridView1 = new GridView();
			gridView1.AllowsColumnReorder = false;
			lstvSettings.View = gridView1;

			// Prepare first column
			GridViewColumn gridViewColumn1 = new GridViewColumn();
			gridViewColumn1.Header = "Setting";
			gridViewColumn1.Width = 255;

			// setup template for the first column
			DataTemplate dataTemplate1 = new DataTemplate();
			dataTemplate1.DataType = typeof(Grid);

			//setup the factory for an FrameworkElement of type Grid [bound to _data from the DataSet Object eg col1]
			FrameworkElementFactory rootFrameworkElementFactory1 = new FrameworkElementFactory(typeof(Grid));
			FrameworkElementFactory yellowRectFactory = new FrameworkElementFactory(typeof(TextBox));
			// The minimum of 240 leaves room inside the 255-wide column; NaN width lets the box
			// size to its cell.
			yellowRectFactory.SetValue(MinWidthProperty, 240.0);
			yellowRectFactory.SetValue(WidthProperty, Double.NaN);
			yellowRectFactory.SetValue(HeightProperty, 24.0);
			yellowRectFactory.SetValue(TextBox.TextProperty, new System.Windows.Data.Binding("col1"));
			rootFrameworkElementFactory1.AppendChild(yellowRectFactory);

			dataTemplate1.VisualTree = rootFrameworkElementFactory1;

			// Set CellTemplate for the first column
			gridViewColumn1.CellTemplate = dataTemplate1;
			gridView1.Columns.Add(gridViewColumn1);

			// Prepare second column
			gridViewColumn1 = new GridViewColumn();
			gridViewColumn1.Header = "Value";
			gridViewColumn1.Width = 255;

			// Setup Factory for root FrameworkElement, it is a Grid
			dataTemplate1 = new DataTemplate();
			// The Value column holds a bare K2TextBox with no binding, so its text is not stored
			// in the data set.
			dataTemplate1.DataType = typeof(K2TextBox);

			rootFrameworkElementFactory1 = new FrameworkElementFactory(typeof(Grid));
			rootFrameworkElementFactory1.Name = "valueRoot";
			FrameworkElementFactory orangeRectFactory = new FrameworkElementFactory(typeof(K2TextBox));
			rootFrameworkElementFactory1.AppendChild(orangeRectFactory);

			dataTemplate1.VisualTree = rootFrameworkElementFactory1;
			gridViewColumn1.CellTemplate = dataTemplate1;
			gridView1.Columns.Add(gridViewColumn1);
		}

		#endregion Helper Method Members

		#region Virtual Method Members

		protected override bool OnActivate()
		{
			// Runs on every activation, so returning to the page adds the same text boxes to the
			// list again.
			GetControlReferencesFromListView();
			return true;
		}

		#endregion Virtual Method Members

		/// <summary>
		/// Gets a reference to the K2TextBox Controls inside the ListView.
		/// </summary>
		/// <remarks>
		/// This method needs to be called when the Page is first visible because the Visual Tree references for the ListViewItems does not exist until it is rendered.
		/// </remarks>
		private void GetControlReferencesFromListView()
		{
			foreach (DataRowView drv in lstvSettings.Items)
			{
				// Rows that have not been rendered yet have no container and are skipped.
				ListViewItem lvi = (lstvSettings.ItemContainerGenerator.ContainerFromItem(drv) as ListViewItem);
				if(lvi != null)
				{
					var border = ((Border)VisualTreeHelper.GetChild(lvi, 0));

					var p = ((GridViewRowPresenter)VisualTreeHelper.GetChild(border, 0));

					// Child 1 of the row presenter is the second cell, the Value column.
					var cp = ((ContentPresenter)VisualTreeHelper.GetChild(p, 1));

					var dt = cp.ContentTemplate;
					// The visual tree root is named, so this finds the root Grid within
					// the template.
					var o = dt.FindName(dt.VisualTree.Name, cp);
					if(o is Grid)
					{
						_k2TextBoxes.Add((o as Grid).Children[0] as K2TextBox);
					}
				}
			}
		}

		private void addSetting_Click(object sender, RoutedEventArgs e)
		{
			var dr = _data.Tables[0].NewRow();
			// New settings start with empty text.
			dr[0] = "";
			_data.Tables[0].Rows.Add(dr);
		}

		private void removeSetting_Click(object sender, RoutedEventArgs e)
		{
		}
	}
}
