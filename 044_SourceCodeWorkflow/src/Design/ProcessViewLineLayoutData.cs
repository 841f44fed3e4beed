/*
 * Stores the drawing layout of one line in a process view. This covers start and end offsets and
 * directions, each kept separately for maximized and minimized views, plus the label's text,
 * position and flags, the line and selection colours, a rotation angle, and two point lists for
 * pinned and rendered paths. OnSave writes these as flat named properties and leaves out values
 * that equal the constructor defaults. OnLoad reads them back only where present, so omitted
 * values keep their defaults. Clone copies every persisted setting and, when the matching Line was
 * cloned in the same operation, points Name at the new line's GUID. Most setters go through
 * OnNotifyPropertyChanged, whereas DisableLineUpdate raises its own DisableLineUpdateChanged event
 * and is never persisted.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using System.Collections;

namespace SourceCode.Workflow.Design
{
    public class ProcessViewLineLayoutData : PersistableContainerObject
    {
        #region Fields

        /// <summary>
        /// Runtime-only switch: it is not saved, loaded or copied by Clone.
        /// </summary>
        private Boolean _disableLineUpdate = false;

        /// <summary>
        /// Both point lists are created lazily by their properties; OnSave, Clone and Dispose check
        /// the fields directly so that no empty list is created.
        /// </summary>
        private List<Point> _linePinnedPoints;
        private List<Point> _lineRenderPoints;
        /// <summary>
        /// GUID string of the Line this layout belongs to, in braced "B" form when set by the
        /// internal constructor; Clone parses it back into a Guid.
        /// </summary>
        private String _name;
        private Point _startOffsetMaximized;
        private Point _endOffsetMaximized;
        private Point _startOffsetMinimized;
        private Point _endOffsetMinimized;
        private ProcessViewLineDirections _startDirectionMaximized;
        private ProcessViewLineDirections _endDirectionMaximized;
        private ProcessViewLineDirections _startDirectionMinimized;
        private ProcessViewLineDirections _endDirectionMinimized;
        private String _label;
        private Point _labelLocation;
        private Boolean _labelLocked;
        private Boolean _labelVisible;
        private Boolean _labelDragged;
        private Color _lineColor;
        private Color _lineSelectionColor;
        private Int32 _lineRotateAngle;
        private Boolean _linePinned;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised only by the DisableLineUpdate setter, and only when the value actually changes.
        /// </summary>
        public event EventHandler DisableLineUpdateChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessViewLineLayoutData"/> class.
        /// </summary>
        public ProcessViewLineLayoutData()
        {
            // The default start offset is the bottom-centre of an activity of
            // ProcessViewActivityLayoutData.DefaultSize and the end offset is its top-centre,
            // matching the Down and Up default directions below; for a default width W and height
            // H these are (W/2, H) and (W/2, 0).
            _startOffsetMaximized = new Point(ProcessViewActivityLayoutData.DefaultSize.Width / 2, ProcessViewActivityLayoutData.DefaultSize.Height);
            _endOffsetMaximized = new Point(ProcessViewActivityLayoutData.DefaultSize.Width / 2, 0);

            _startOffsetMinimized = new Point(ProcessViewActivityLayoutData.DefaultSize.Width / 2, ProcessViewActivityLayoutData.DefaultSize.Height);
            _endOffsetMinimized = new Point(ProcessViewActivityLayoutData.DefaultSize.Width / 2, 0);

            // Point.Empty and Color.Empty stand for no value here, and OnSave skips them.
            _labelLocation = Point.Empty;
            _labelLocked = false;
            _labelVisible = true;

            _lineColor = Color.Empty;
            _lineSelectionColor = Color.Empty;

            _startDirectionMaximized = ProcessViewLineDirections.Down;
            _startDirectionMinimized = ProcessViewLineDirections.Down;

            _endDirectionMaximized = ProcessViewLineDirections.Up;
            _endDirectionMinimized = ProcessViewLineDirections.Up;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessViewLineLayoutData"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        internal ProcessViewLineLayoutData(Line line) : this()
        {
            // The "B" format writes the GUID inside braces, the form that is stored in Name and
            // parsed again in Clone.
            _name = line.Guid.ToString("B");
        }

        #endregion

        #region PersistableObject Members
        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Each value below is applied only if present, and most go through the public setters
            // so change notifications fire; missing values keep the constructor defaults.
            if (content.HasProperty("Name"))
            {
                Name = content.GetPropertyAsString("Name");
            }

            if (content.HasProperty("StartDirectionMaximized"))
            {
                StartDirectionMaximized = (ProcessViewLineDirections) content.GetPropertyAsEnum("StartDirectionMaximized", typeof(ProcessViewLineDirections));
            }

            if (content.HasProperty("StartDirectionMinimized"))
            {
                StartDirectionMinimized = (ProcessViewLineDirections)content.GetPropertyAsEnum("StartDirectionMinimized", typeof(ProcessViewLineDirections));
            }

            // An offset needs both coordinates; if either is missing, the default offset stays.
            if (content.HasProperty("StartMaximizedX") && content.HasProperty("StartMaximizedY"))
            {
                StartOffsetMaximized = new Point(
                    content.GetPropertyAsInteger("StartMaximizedX"), 
                    content.GetPropertyAsInteger("StartMaximizedY"));
            }

            if (content.HasProperty("StartMinimizedX") && content.HasProperty("StartMinimizedY"))
            {
                StartOffsetMinimized = new Point(
                    content.GetPropertyAsInteger("StartMinimizedX"),
                    content.GetPropertyAsInteger("StartMinimizedY"));
            }

            if (content.HasProperty("EndDirectionMaximized"))
            {
                EndDirectionMaximized = (ProcessViewLineDirections)content.GetPropertyAsEnum("EndDirectionMaximized", typeof(ProcessViewLineDirections));
            }

            if (content.HasProperty("EndDirectionMinimized"))
            {
                EndDirectionMinimized = (ProcessViewLineDirections)content.GetPropertyAsEnum("EndDirectionMinimized", typeof(ProcessViewLineDirections));
            }

            if (content.HasProperty("EndMaximizedX") && content.HasProperty("EndMaximizedY"))
            {
                EndOffsetMaximized = new Point(
                    content.GetPropertyAsInteger("EndMaximizedX"), 
                    content.GetPropertyAsInteger("EndMaximizedY"));
            }

            if (content.HasProperty("EndMinimizedX") && content.HasProperty("EndMinimizedY"))
            {
                EndOffsetMinimized = new Point(
                    content.GetPropertyAsInteger("EndMinimizedX"),
                    content.GetPropertyAsInteger("EndMinimizedY"));
            }

            // All three components are needed, and FromArgb with three arguments gives a fully
            // opaque colour because alpha is never saved.
            if (content.HasProperty("LineColorR") && content.HasProperty("LineColorG") && content.HasProperty("LineColorB"))
            {
                Color = Color.FromArgb(
                    content.GetPropertyAsInteger("LineColorR"), 
                    content.GetPropertyAsInteger("LineColorG"), 
                    content.GetPropertyAsInteger("LineColorB"));
            }

            if (content.HasProperty("LineSelectionColorR") && content.HasProperty("LineSelectionColorG") && content.HasProperty("LineSelectionColorB"))
            {
                SelectionColor = Color.FromArgb(
                    content.GetPropertyAsInteger("LineSelectionColorR"),
                    content.GetPropertyAsInteger("LineSelectionColorG"),
                    content.GetPropertyAsInteger("LineSelectionColorB"));
            }

            // Label, LabelLocked and LabelDragged use their setters, whereas LabelLocation below
            // is assigned to the field.
            if (content.HasProperty("Label"))
            {
                Label = content.GetPropertyAsString("Label");
            }

            if (content.HasProperty("LabelLocked"))
            {
                LabelLocked = content.GetPropertyAsBoolean("LabelLocked");
            }

            if (content.HasProperty("LabelDragged"))
            {
                LabelDragged = content.GetPropertyAsBoolean("LabelDragged");
            }

            // A missing coordinate loads as -1 and the field is set without notification, so
            // content with neither coordinate yields (-1, -1) rather than Point.Empty.
            Int32 x = -1;
            Int32 y = -1;

            if (content.HasProperty("LabelLocationX"))
            {
                x = content.GetPropertyAsInteger("LabelLocationX");
            }

            if (content.HasProperty("LabelLocationY"))
            {
                y = content.GetPropertyAsInteger("LabelLocationY");
            }

            _labelLocation = new Point(x, y);

            if (content.HasProperty("LabelVisible"))
            {
                LabelVisible = content.GetPropertyAsBoolean("LabelVisible");
            }

            if (content.HasProperty("LinePinned"))
            {
                IsLinePinned = content.GetPropertyAsBoolean("LinePinned");
            }

            if (content.HasProperty("LineRotateAngle"))
            {
                LineRotateAngle = content.GetPropertyAsInteger("LineRotateAngle");
            }

            // Points are added to whatever the list already holds, and an index missing either
            // coordinate is skipped, so the list can end up shorter than the saved count.
            if (content.HasProperty("LinePinnedPointCount"))
            {
                Int32 pointCount = content.GetPropertyAsInteger("LinePinnedPointCount");

                for (Int32 i = 0; i < pointCount; i++)
                {
                    if (content.HasProperty("LinePinnedPointX_" + i) && content.HasProperty("LinePinnedPointY_" + i))
                    {
                        LinePinnedPoints.Add(new Point(
                            content.GetPropertyAsInteger("LinePinnedPointX_" + i),
                            content.GetPropertyAsInteger("LinePinnedPointY_" + i)));
                    }
                }
            }

            // Render points use the same count-and-index scheme as pinned points, under
            // LineRenderPoint keys.
            if (content.HasProperty("LineRenderPointCount"))
            {
                Int32 pointCount = content.GetPropertyAsInteger("LineRenderPointCount");

                for (Int32 i = 0; i < pointCount; i++)
                {
                    if (content.HasProperty("LineRenderPointX_" + i) && content.HasProperty("LineRenderPointY_" + i))
                    {
                        LineRenderPoints.Add(new Point(
                            content.GetPropertyAsInteger("LineRenderPointX_" + i),
                            content.GetPropertyAsInteger("LineRenderPointY_" + i)));
                    }
                }
            }
            else if (_lineRenderPoints != null && _lineRenderPoints.Count > 0)
            {
                content.SetProperty("LineRenderPointCount", this.LineRenderPoints.Count);

                for (Int32 i = 0; i < this.LineRenderPoints.Count; i++)
                {
                    content.SetProperty("LineRenderPointX_" + i, this.LineRenderPoints[i].X);
                    content.SetProperty("LineRenderPointY_" + i, this.LineRenderPoints[i].Y);
                }
            }
        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Directions equal to the constructor defaults (Down at the start, Up at the end) are
            // not written, and on load the default stays.
            if (_startDirectionMaximized != ProcessViewLineDirections.Down)
            {
                content.SetProperty("StartDirectionMaximized", this.StartDirectionMaximized);
            }

            if (_startDirectionMinimized != ProcessViewLineDirections.Down)
            {
                content.SetProperty("StartDirectionMinimized", this.StartDirectionMinimized);
            }

            // An offset of (0, 0) counts as empty and is not written, so it loads back as the
            // constructor default rather than (0, 0).
            if (!_startOffsetMaximized.IsEmpty)
            {
                content.SetProperty("StartMaximizedX", this.StartOffsetMaximized.X);
                content.SetProperty("StartMaximizedY", this.StartOffsetMaximized.Y);
            }

            if (!_startOffsetMinimized.IsEmpty)
            {
                content.SetProperty("StartMinimizedX", this.StartOffsetMinimized.X);
                content.SetProperty("StartMinimizedY", this.StartOffsetMinimized.Y);
            }

            if (_endDirectionMaximized != ProcessViewLineDirections.Up)
            {
                content.SetProperty("EndDirectionMaximized", this.EndDirectionMaximized);
            }

            if (_endDirectionMinimized != ProcessViewLineDirections.Up)
            {
                content.SetProperty("EndDirectionMinimized", this.EndDirectionMinimized);
            }

            if (!_endOffsetMaximized.IsEmpty)
            {
                content.SetProperty("EndMaximizedX", this.EndOffsetMaximized.X);
                content.SetProperty("EndMaximizedY", this.EndOffsetMaximized.Y);
            }

            if (!_endOffsetMinimized.IsEmpty)
            {
                content.SetProperty("EndMinimizedX", this.EndOffsetMinimized.X);
                content.SetProperty("EndMinimizedY", this.EndOffsetMinimized.Y);
            }

            // A null or empty label is left out.
            if (!String.IsNullOrEmpty(_label))
            {
                content.SetProperty("Label", this.Label);
               
            }

            // These three label flags are written every time, whatever their value.
            content.SetProperty("LabelLocked", this.LabelLocked);
            content.SetProperty("LabelVisible", this.LabelVisible);
            content.SetProperty("LabelDragged", this.LabelDragged);

            // A location of (0, 0) is skipped, and on load the missing coordinates become -1.
            if (!_labelLocation.IsEmpty)
            {
                content.SetProperty("LabelLocationX", this.LabelLocation.X);
                content.SetProperty("LabelLocationY", this.LabelLocation.Y);
            }

            // Only red, green and blue are written, each as an Int16; for example,
            // Color.FromArgb(128, 255, 0, 0) saves 255, 0, 0 and reloads fully opaque.
            if (!_lineColor.IsEmpty)
            {
                content.SetProperty("LineColorR", (Int16)Color.R);
                content.SetProperty("LineColorG", (Int16)Color.G);
                content.SetProperty("LineColorB", (Int16)Color.B);
            }

            if (!_lineSelectionColor.IsEmpty)
            {
                content.SetProperty("LineSelectionColorR", (Int16)SelectionColor.R);
                content.SetProperty("LineSelectionColorG", (Int16)SelectionColor.G);
                content.SetProperty("LineSelectionColorB", (Int16)SelectionColor.B);
            }

            // Always written, whereas the rotation angle below is skipped when it is zero.
            content.SetProperty("LinePinned", this.IsLinePinned);

            if (_lineRotateAngle != 0)
            {
                content.SetProperty("LineRotateAngle", this.LineRotateAngle);
            }

            // Checks the field rather than the property, so saving does not create an empty list;
            // two points produce LinePinnedPointCount 2 and the keys LinePinnedPointX_0,
            // LinePinnedPointY_0, LinePinnedPointX_1 and LinePinnedPointY_1.
            if (_linePinnedPoints != null && _linePinnedPoints.Count > 0)
            {
                content.SetProperty("LinePinnedPointCount", LinePinnedPoints.Count);

                for (Int32 i = 0; i < this.LinePinnedPoints.Count; i++)
                {
                    content.SetProperty("LinePinnedPointX_" + i, this.LinePinnedPoints[i].X);
                    content.SetProperty("LinePinnedPointY_" + i, this.LinePinnedPoints[i].Y);
                }
            }
            if (_lineRenderPoints != null && _lineRenderPoints.Count > 0)
            {
                content.SetProperty("LineRenderPointCount", this.LineRenderPoints.Count);

                for (Int32 i = 0; i < this.LineRenderPoints.Count; i++)
                {
                    content.SetProperty("LineRenderPointX_" + i, this.LineRenderPoints[i].X);
                    content.SetProperty("LineRenderPointY_" + i, this.LineRenderPoints[i].Y);
                }
            }

            // Name is written last and only when it is set.
            if (!String.IsNullOrEmpty(_name))
            {
                content.SetProperty("Name", this.Name);
            }
        }
        #endregion

        #region PersistableContainerObject Members

        public override T Clone<T>()
        {
            // The base clone is filled in by hand below.
            ProcessViewLineLayoutData lineLayoutData = base.Clone<ProcessViewLineLayoutData>();

            // Values are copied through the setters, so the clone raises its own change
            // notifications.
            lineLayoutData.StartDirectionMaximized = this.StartDirectionMaximized;
            lineLayoutData.StartDirectionMinimized = this.StartDirectionMinimized;
            lineLayoutData.StartOffsetMaximized = this.StartOffsetMaximized;
            lineLayoutData.StartOffsetMinimized = this.StartOffsetMinimized;

            lineLayoutData.EndDirectionMaximized = this.EndDirectionMaximized;
            lineLayoutData.EndDirectionMinimized = this.EndDirectionMinimized;
            lineLayoutData.EndOffsetMaximized = this.EndOffsetMaximized;
            lineLayoutData.EndOffsetMinimized = this.EndOffsetMinimized;

            lineLayoutData.Label = this.Label;
            lineLayoutData.LabelLocked = this.LabelLocked;
            lineLayoutData.LabelVisible = this.LabelVisible;
            lineLayoutData.LabelLocation = this.LabelLocation;
            lineLayoutData.LabelDragged = this.LabelDragged;

            lineLayoutData.Color = this.Color;
            lineLayoutData.SelectionColor = this.SelectionColor;

            lineLayoutData.IsLinePinned = this.IsLinePinned;
           
            lineLayoutData.LineRotateAngle = this.LineRotateAngle;

            // The clone's lists are emptied and refilled with this object's points; because Point
            // is a value type, the clone holds separate lists of copied points.
            lineLayoutData.LinePinnedPoints.Clear();

            if (_linePinnedPoints != null && _linePinnedPoints.Count > 0)
            {
                lineLayoutData.LinePinnedPoints.AddRange(_linePinnedPoints);
            }

            lineLayoutData.LineRenderPoints.Clear();

            if (_lineRenderPoints != null && _lineRenderPoints.Count > 0)
            {
                lineLayoutData.LineRenderPoints.AddRange(_lineRenderPoints);
            }

            // Throws if Name is null or is not a GUID string.
            Guid guid = new Guid(this.Name);

            // If the owning Line was cloned in the same operation, the clone takes that new line's
            // GUID so it belongs to the copy; otherwise it keeps the original line's name.
            if (base.HasObjectBeenCloned(guid))
            {
                Line newLine = base.GetClonedInstance<Line>(guid);
                lineLayoutData.Name = newLine.Guid.ToString("B");
            }
            else
            {
                lineLayoutData.Name = this.Name;
            }

            return lineLayoutData as T;
        }
        #endregion

        #region Disposable Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(Boolean disposing)
        {
            if (this.IsDisposed)
            {
                return;
            }

            // The lists are emptied only when disposing is true; the references, the name and the
            // label are dropped in both cases.
            if (disposing)
            {
                if (_linePinnedPoints != null)
                {
                    _linePinnedPoints.Clear();
                }

                if (_lineRenderPoints != null)
                {
                    _lineRenderPoints.Clear();
                }
            }

            _label = null;
            _linePinnedPoints = null;
            _lineRenderPoints = null;
            _name = null;

            // Removes every subscriber, so no handler stays attached to a disposed object.
            DisableLineUpdateChanged = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Properties
  
        public List<Point> LinePinnedPoints
        {
            get
            {
                // Never returns null; the first read creates an empty list.
                if (_linePinnedPoints == null)
                {
                    _linePinnedPoints = new List<Point>();
                }

                return _linePinnedPoints;
            }
        }

        public List<Point> LineRenderPoints
        {
            get
            {
                // Same lazy creation as LinePinnedPoints; the getter never returns null.
                if (_lineRenderPoints == null)
                {
                    _lineRenderPoints = new List<Point>();
                }

                return _lineRenderPoints;
            }
        }

        public Int32 LineRotateAngle
        {
            get { return _lineRotateAngle; }
            set
            {
                OnNotifyPropertyChanged("LineRotateAngle", ref _lineRotateAngle, value);
            }
        }

        public Boolean IsLinePinned
        {
            get { return _linePinned; }
            set
            {
                OnNotifyPropertyChanged("IsLinePinned", ref _linePinned, value);
            }
        }

        public Color Color
        {
            get { return _lineColor; }
            set
            {
                OnNotifyPropertyChanged("Color", ref _lineColor, value);
            }
        }

        public Color SelectionColor
        {
            get { return _lineSelectionColor; }
            set
            {
                OnNotifyPropertyChanged("SelectionColor", ref _lineSelectionColor, value);
            }
        }

        public Point LabelLocation
        {
            get
            {
                return _labelLocation;
            }
            set
            {
                OnNotifyPropertyChanged("LabelLocation", ref _labelLocation, value);
            }
        }

        public String Label
        {
            get
            {
                return _label;
            }
            set
            {
                OnNotifyPropertyChanged("Label", ref _label, value);
            }
        }

        public Boolean LabelLocked
        {
            get
            {
                return _labelLocked;
            }
            set
            {
                OnNotifyPropertyChanged("LabelLocked", ref _labelLocked, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the label is visible.
        /// </summary>
        /// <value><c>true</c> if the label is visible; otherwise, <c>false</c>.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Boolean LabelVisible
        {
            // The Hidden attribute only affects designer serialization; OnSave still writes
            // LabelVisible on every save.
            get
            {
                return _labelVisible;
            }
            set
            {
                OnNotifyPropertyChanged("LabelVisible", ref _labelVisible, value);
            }
        }

        public Boolean LabelDragged
        {
            get { return _labelDragged; }
            set
            {
                OnNotifyPropertyChanged("LabelDragged", ref _labelDragged, value);
            }
        }

        public Point StartOffsetMaximized
        {
            get { return _startOffsetMaximized; }
            set
            {
                OnNotifyPropertyChanged("StartOffsetMaximized", ref _startOffsetMaximized, value);
            }
        }

        public Point StartOffsetMinimized
        {
            get { return _startOffsetMinimized; }
            set
            {
                OnNotifyPropertyChanged("StartOffsetMinimized", ref _startOffsetMinimized, value);
            }
        }

        public Point EndOffsetMaximized
        {
            get { return _endOffsetMaximized; }
            set
            {
                OnNotifyPropertyChanged("EndOffsetMaximized", ref _endOffsetMaximized, value);
            }
        }

        public Point EndOffsetMinimized
        {
            get { return _endOffsetMinimized; }
            set
            {
                OnNotifyPropertyChanged("EndOffsetMinimized", ref _endOffsetMinimized, value);
            }
        }

        public ProcessViewLineDirections StartDirectionMaximized
        {
            get { return _startDirectionMaximized; }
            set
            {
                OnNotifyPropertyChanged("StartDirectionMaximized", ref _startDirectionMaximized, value);
            }
        }

        public ProcessViewLineDirections StartDirectionMinimized
        {
            get { return _startDirectionMinimized; }
            set
            {
                OnNotifyPropertyChanged("StartDirectionMinimized", ref _startDirectionMinimized, value);
            }
        }

        public ProcessViewLineDirections EndDirectionMaximized
        {
            get { return _endDirectionMaximized; }
            set
            {
                OnNotifyPropertyChanged("EndDirectionMaximized", ref _endDirectionMaximized, value);
            }
        }

        public ProcessViewLineDirections EndDirectionMinimized
        {
            get { return _endDirectionMinimized; }
            set
            {
                OnNotifyPropertyChanged("EndDirectionMinimized", ref _endDirectionMinimized, value);
            }
        }

        internal ProcessView ParentView
        {
            // Soft cast, so the result is null when the container is not a ProcessView.
            get { return Container as ProcessView; }
        }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public String Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged("Name", ref _name, value); }
        }

        /// <summary>
        /// The collection this object is kept in: the parent view's LinesLayoutData, or null when
        /// there is no ProcessView parent.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get { return ParentView != null ? ParentView.LinesLayoutData : null; }
        }
        /// <summary>
        /// Gets or sets the disable line update.
        /// </summary>
        /// <value>The disable line update.</value>
        public Boolean DisableLineUpdate
        {
            get
            {
                return _disableLineUpdate;
            }
            set
            {
                // Assigning the same value does nothing; a change stores the new value and then
                // raises DisableLineUpdateChanged if there are subscribers.
                if (value != _disableLineUpdate)
                {
                    _disableLineUpdate = value;

                    if (DisableLineUpdateChanged != null)
                    {
                        DisableLineUpdateChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        #endregion
    }
}
