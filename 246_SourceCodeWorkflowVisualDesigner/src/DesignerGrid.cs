/*
 * Draws a dotted snap grid by replacing the Background of a canvas passed in, not by drawing on
 * itself, and rounds points to that grid's cells. The container's own brush is kept so each tile
 * can be filled with it and so it can be put back when the grid is hidden. Setting GridSize or
 * ShowGrid repaints at once, and snapping reads the same size and visibility.
 */
namespace SourceCode.Workflow.VisualDesigners
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class DesignerGrid : Canvas
    {
        private Size _gridSize;
        private bool _showGrid;
        private Canvas _gridContainer;
        private Brush _gridContainerColor;

        /// <summary>
        /// Defaults to 16 by 16 cells with the grid shown, but paints nothing until RefreshGrid or
        /// a property setter runs.
        /// </summary>
        public DesignerGrid(Canvas canvasToPaint)
        {
            this._showGrid = true;
            this._gridSize = new Size(16, 16);
            this._gridContainer = canvasToPaint;

            this._gridContainerColor = canvasToPaint.Background;
        }

        /// <summary>
        /// Captures whatever brush the container has at this moment, which RefreshGrid then uses to
        /// fill tiles and to restore when the grid is off; call it after the container's background
        /// changes and before repainting.
        /// </summary>
        internal void UpdateContainerColor()
        {
            this._gridContainerColor = this._gridContainer.Background;
        }

        protected internal void RefreshGrid()
        {
            if (this._showGrid == false)
            {
                this._gridContainer.Background = this._gridContainerColor;
                return;
            }

            int x = 0;
            int y = 0;
            Point smallCenterPoint = new Point(x, y);

            // to draw square.
            GeometryGroup translateGG = new GeometryGroup();
            Geometry geomSquare = new RectangleGeometry(new Rect(0, 0, _gridSize.Width, _gridSize.Height));
            translateGG.Children.Add(geomSquare);
            GeometryDrawing topRightSquareGD = new GeometryDrawing();
            topRightSquareGD.Brush = this._gridContainerColor;
            topRightSquareGD.Geometry = translateGG;

            DrawingGroup backgroundSquare = new DrawingGroup { Children = { topRightSquareGD } };

            // to draw axis sign.
            GeometryGroup XYAxis = new GeometryGroup();
            Geometry ellipse = new EllipseGeometry(new Rect(x, y, 1, 1));

            XYAxis.Children.Add(ellipse);
            GeometryDrawing XYAxisGD = new GeometryDrawing();
            XYAxisGD.Brush = Brushes.Black;
            XYAxisGD.Geometry = XYAxis;

            backgroundSquare.Children.Add(XYAxisGD);

            // An absolute Viewbox and Viewport of one cell make each tile exactly one grid cell,
            // so Tile mode repeats the 1x1 black dot at the tile's origin once per cell.
            DrawingBrush gridDB = new DrawingBrush(backgroundSquare) { Viewbox = new Rect(0, 0, this._gridSize.Width, this._gridSize.Height), ViewboxUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, this._gridSize.Width, this._gridSize.Height), ViewportUnits = BrushMappingMode.Absolute, TileMode = TileMode.Tile, Stretch = Stretch.UniformToFill, Opacity = 1 };

            this._gridContainer.Background = gridDB;
        }

        internal Size GridSize
        {
            get
            {
                return _gridSize;
            }
            set
            {
                _gridSize = value;
                RefreshGrid();

            }
        }

        public bool ShowGrid
        {
            get
            {
                return _showGrid;
            }
            set
            {
                _showGrid = value;
                RefreshGrid();
            }
        }

        internal static Point GetSnapPosition(Point point, Size gridSize, bool showGrid, bool isAltPressed, double offsetX, double offsetY)
        {
            if (showGrid && !isAltPressed)
            {
                // With the grid hidden or Alt held the point comes back unchanged; otherwise
                // Convert.ToInt32 rounds to the nearest cell, halves going to even: for width 16,
                // X 25 gives 1.5625, so 2, then 32 plus offsetX; X 8 gives 0.5, so 0.
                int cc = Convert.ToInt32(point.X / gridSize.Width) * (int)gridSize.Width + (int)offsetX;
                int rr = Convert.ToInt32(point.Y / gridSize.Height) * (int)gridSize.Height + (int)offsetY;
                return new Point(cc, rr);
            }

            return point;
        }

        internal Point GetSnapPosition(Point point, bool isAltPressed, double offsetX, double offsetY)
        {
            return GetSnapPosition(point, this._gridSize, this._showGrid, isAltPressed, offsetX, offsetY);
        }

        internal Point GetSnapPosition(Point point, bool isAltPressed)
        {
            return GetSnapPosition(point, this._gridSize, this._showGrid, isAltPressed, 0.0, 0.0);
        }
    }
}
