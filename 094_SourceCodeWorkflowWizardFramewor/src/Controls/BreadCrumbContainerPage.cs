/*
 * Wraps a supplied BreadCrumb control in a wizard page sized for a popup. A single-cell Grid holds
 * the breadcrumb at the top left and a hidden spinner image centred over it. The constructor must
 * run InitializeControls before setDefaultProperties, because the grid and the image exist only
 * after the first call. Callers toggle loaderAnimation to show loading and use Enabled to grey out
 * the whole grid. removeControls detaches the breadcrumb so the same control can be given to a new
 * parent later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using SourceCode.Framework;
using System.Windows.Media;
using System.Windows.Controls.Primitives;


namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class BreadCrumbContainerPage : WizardPage, IDisposable
	{
		#region Private Variables

        /// <summary>
        /// Spinner image created by CreateImage; the same instance is also kept in
        /// _loaderAnimation.
        /// </summary>
        private GifImage _IMg;
        private Grid _contentGrid;
        private BreadCrumb _breadCrumb;
        private GifImage _loaderAnimation;
        /// <summary>
        /// Backing value for Enabled; it is not read back from the grid, so it reads false until
        /// the setter runs.
        /// </summary>
        private bool _enabled;
		#endregion

		#region Constructors

			public BreadCrumbContainerPage(BreadCrumb breadcrumbControl)
			{
				// The breadcrumb must be stored before InitializeControls, which sizes it and adds
				// it to the grid.
				_breadCrumb = breadcrumbControl;
				InitializeControls();
                setDefaultProperties();
			}
		#endregion

		#region Methods

			#region Private Methods

                private void InitializeControls()
                {
                    _contentGrid = new Grid();
                    _contentGrid.VerticalAlignment = VerticalAlignment.Stretch;
                    _contentGrid.HorizontalAlignment = HorizontalAlignment.Stretch;

                    // Setup Grid with one column
                    _contentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Name = "column1", Width = GridLength.Auto });
                    _contentGrid.RowDefinitions.Add(new RowDefinition() { Name = "row1" });

                    _breadCrumb.VerticalAlignment = VerticalAlignment.Top;
                    _breadCrumb.HorizontalAlignment = HorizontalAlignment.Left;
                    // Fixed 600x400 size for the breadcrumb inside the 660x531 page that
                    // setDefaultProperties sets.
                    _breadCrumb.Height = 400;
                    _breadCrumb.Width = 600;

                    // The breadcrumb and the spinner share cell (0,0), and the spinner is added
                    // later, so it draws on top of the breadcrumb.
                    Grid.SetColumn(_breadCrumb, 0);
                    Grid.SetRow(_breadCrumb, 0);

                    // BreadCrumbControl returns _breadCrumb, so this adds the same instance that
                    // was just sized.
                    _contentGrid.Children.Add(BreadCrumbControl);


                    CreateImage(SourceCode.Workflow.WizardFramework.Resources.K2Spinner, _contentGrid);
                    AddChild(_contentGrid);
                }

                private void CreateImage(System.Drawing.Bitmap image, Grid grdMain)
                {
                    _IMg = new GifImage();
                    IMg.Bitmap = image;
					IMg.Width = 76;
					IMg.Height = 76;
					IMg.SnapsToDevicePixels = true;
                    // Starts hidden; ModalDialog.ShowLoading makes it Visible while loading.
                    IMg.Visibility = Visibility.Hidden;

                    // Removes any MediaElement already in the grid before the spinner is added;
                    // when called from InitializeControls the grid holds only the breadcrumb.
                    for (int iLoop = 0; iLoop < grdMain.Children.Count; iLoop++)
                    {
                        if (grdMain.Children[iLoop] is MediaElement)
                        {
                            grdMain.Children.Remove(grdMain.Children[iLoop]);
                        }
                    }

                    Grid.SetRow(IMg, 0);
                    Grid.SetColumn(IMg, 0);
                    IMg.HorizontalAlignment = HorizontalAlignment.Center;

                    _loaderAnimation = IMg;

                    grdMain.Children.Add(IMg); 
                }
            
                private void setDefaultProperties()
                {
                    IsTitleBarVisible = false;
                    IsInfoBarVisible = false;

                    Height = 531;
                    Width = 660;
                }

                /// <summary>
                /// Takes the breadcrumb out of the grid so it has no parent and can be hosted
                /// again; ModalDialog calls this when its popup closes.
                /// </summary>
                public void removeControls()
                {
                    ContentPanel.Children.Remove(_breadCrumb);
                }
			#endregion

		#endregion

		#region Public Properties
            public GifImage IMg
			{
				get { return _IMg; }
				set { _IMg = value; }
			}

            public Grid ContentPanel
			{
				get { return _contentGrid; }
				set { _contentGrid = value; }
			}

            public BreadCrumb BreadCrumbControl
            {
                get { return _breadCrumb; }
                set { _breadCrumb = value; }
            }

            public GifImage loaderAnimation
            {
                get { return _loaderAnimation; }
                set { _loaderAnimation = value; }
            }

            public bool Enabled
            {
                get { return _enabled; }
                set 
                {
                    // IsEnabled flows down to child elements in WPF, so disabling the grid also
                    // disables the breadcrumb and the spinner.
                    _contentGrid.IsEnabled = value;
                    _enabled = value; 
                }
            }
		#endregion
	}
}
