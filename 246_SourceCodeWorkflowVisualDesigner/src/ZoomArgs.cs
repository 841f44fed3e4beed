using System;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Carries the zoom percentage the editor has just applied.
    /// </summary>
    public class ZoomArgs : EventArgs
    {
        private double _zoomLevel;

        public ZoomArgs(double zoomLevel)
        {
            _zoomLevel = zoomLevel;
        }

        public double ZoomLevel
        {
            get { return _zoomLevel; }
        }
    }
}
