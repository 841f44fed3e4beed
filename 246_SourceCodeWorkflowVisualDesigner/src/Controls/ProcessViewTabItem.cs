namespace SourceCode.Workflow.VisualDesigners.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Represents a TabItem, with an Icon on the Left side of the Title
    /// </summary>
    internal class ProcessViewTabItem : TabItem
    {
        #region Member Variables
        TextBlock _block;
        Image _icon;
        #endregion

        #region Constructors
        static ProcessViewTabItem()
        {
            // Makes WPF look up a default style keyed to ProcessViewTabItem instead of TabItem, so
            // the theme must supply a style for this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProcessViewTabItem),
                new FrameworkPropertyMetadata(typeof(ProcessViewTabItem)));
        }
        #endregion

        #region Methods

        #region Internal Methods
        /// <summary>
        /// Sets up the content for the item (when an image is passed as a parameter)
        /// </summary>
        /// <param name="icon">The Icon (image) to include in the  TabItem</param>
        /// <param name="header">The Title of the TabItem</param>
        internal void SetContent(Image icon, string header)
        {
            // Column 0 holds the 18-wide icon, column 1 is a 3-wide gap, column 2 stretches for
            // the title, and column 3 is a 3-wide right margin.
            Grid innerGrid = new Grid();
            ColumnDefinition col1 = new ColumnDefinition();
            col1.Width = new GridLength(18);
            innerGrid.ColumnDefinitions.Add(col1);

            col1 = new ColumnDefinition();
            col1.Width = new GridLength(3);
            innerGrid.ColumnDefinitions.Add(col1);

            col1 = new ColumnDefinition();
            col1.Width = new GridLength(1, GridUnitType.Star);
            innerGrid.ColumnDefinitions.Add(col1);

            col1 = new ColumnDefinition();
            col1.Width = new GridLength(3);
            innerGrid.ColumnDefinitions.Add(col1);

            _icon = icon;
            // The icon gets no Grid.Column, so it stays in column 0. An Image that already sits in
            // another panel makes Add throw.
            innerGrid.Children.Add(_icon);

            _block = new TextBlock();
            _block.Text = header;
            innerGrid.Children.Add(_block);
            Grid.SetColumn(_block, 2);

            // Each call builds a new header grid and replaces the previous header, icon and text
            // block.
            this.Header = innerGrid;
        }

        /// <summary>
        /// Sets up the content for the item (when an image source is passed as a parameter)
        /// </summary>
        /// <param name="icon">The Icon (image) to display in the TabItem</param>
        /// <param name="header">The title of the TabItem</param>
        internal void SetContent(ImageSource icon, string header)
        {
            Grid innerGrid = new Grid();
            ColumnDefinition col1 = new ColumnDefinition();
            col1.Width = new GridLength(18);
            innerGrid.ColumnDefinitions.Add(col1);

            col1 = new ColumnDefinition();
            col1.Width = new GridLength(3);
            innerGrid.ColumnDefinitions.Add(col1);

            col1 = new ColumnDefinition();
            col1.Width = new GridLength(1, GridUnitType.Star);
            innerGrid.ColumnDefinitions.Add(col1);

            col1 = new ColumnDefinition();
            col1.Width = new GridLength(3);
            innerGrid.ColumnDefinitions.Add(col1);

            // A fresh Image is created here, so one ImageSource can be shared by several tabs.
            Image ic = new Image();
            ic.Source = icon;
            _icon = ic; 
            innerGrid.Children.Add(_icon);

            _block = new TextBlock();
            _block.Text = header;
            innerGrid.Children.Add(_block);
            Grid.SetColumn(_block, 2);

            this.Header = innerGrid;
        }
        #endregion

        #endregion
    }
}
