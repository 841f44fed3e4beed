/*
 * A zoom slider with step buttons and a reset button that turns slider positions from -100 to 100
 * into zoom percentages from 50 to 400. Positions below 0 map at half a percent per step, and
 * positions above 0 at three percent per step; Value converts both ways through
 * GetProcessZoomLevel and GetZoomDisplayLevel. Every position change runs
 * trkTrackBar_ValueChanged, which snaps drags near the middle to 0, updates the percentage text on
 * the reset button, and raises Zoom only when the slider or a button holds focus. Values pushed in
 * from outside are ignored while any of those controls has focus.
 */
#region Using...

using System;
using System.Windows.Forms;
using SourceCode.MelneLin;

#endregion Using...

namespace SourceCode.MelneLin
{
    public class ctlTrackBar : UserControl, IDisposable
    {
        /// <summary>
        /// Carries no data; the new percentage is read from Value.
        /// </summary>
        public event EventHandler Zoom;
        #region Variables

        private K2ApplicationManager _applicationmanager;
        /// <summary>
        /// Measured in slider units, not pixels: a focused slider that stops anywhere from -14 to
        /// 14 is snapped to 0.
        /// </summary>
        private const int _mouseTolerance = 15;
        private bool _disposed;

        #endregion Variables

        #region Methods

        public ctlTrackBar()
        {
            this.InitializeComponent();
        }

        public ctlTrackBar(K2ApplicationManager ApplicationManager)
        {
            this._applicationmanager = ApplicationManager;
            this.InitializeComponent();
        }

        public K2ApplicationManager ApplicationManager
        {
            get { return this._applicationmanager; }
            set { this._applicationmanager = value; }
        }

        /// <summary>
        /// The getter returns a percentage, so slider position 30 gives 190; the setter also takes
        /// a percentage.
        /// </summary>
        public int Value
        {
            get { return this.GetProcessZoomLevel(this.trkTrackBar.Value); }
            set
            {
                //Don't update the rangebar if not input has come from it
                if (!this.btnDecrease.Focused && !this.btnIncrease.Focused && !this.trkTrackBar.Focused)
                {
                    var level = this.GetZoomDisplayLevel(value);

                    // Percentages outside 50 to 400 fall off the slider and are clamped; for
                    // example, 25 gives (100 - 25) * -2 = -150, which is set to -100.
                    if (level > this.trkTrackBar.Maximum)
                    {
                        this.trkTrackBar.Value = this.trkTrackBar.Maximum;
                    }
                    else if (level < this.trkTrackBar.Minimum)
                    {
                        this.trkTrackBar.Value = this.trkTrackBar.Minimum;
                    }
                    else
                    {
                        this.trkTrackBar.Value = level;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a zoom percentage to a slider position: 100 gives 0, 60 gives -80 and 190 gives 30.
        /// Integer division drops remainders above 100, so 104 gives 1.
        /// </summary>
        private int GetZoomDisplayLevel(int level)
        {
            var result = 0;

            if (level == 100)
            {
                result = 0;
            }
            else
            {
                if (level < 100)
                {
                    result = (100 - level) * -2;
                }
                else
                {
                    result = (level - 100) / 3;
                }
            }

            return result;
        }

        /// <summary>
        /// Not an exact inverse of GetZoomDisplayLevel, because integer division drops half steps:
        /// -15 gives 100 - 7 = 93, and 93 maps back to -14.
        /// </summary>
        private int GetProcessZoomLevel(int percent)
        {
            var result = 0;

            if (percent == 0)
            {
                result = 100;
            }
            else if (percent < 0)
            {
                result = (int)Math.Truncate((decimal)(100 - (Math.Abs(percent) / 2)));
            }
            else
            {
                result = (int)Math.Truncate((decimal)(100 + (percent * 3)));
            }

            return result;
        }

        public void LoadControl(K2ApplicationManager ApplicationManager)
        {
            this._applicationmanager = ApplicationManager;
        }

        private void btnIncrease_Click(object sender, EventArgs e)
        {
            // Steps up by SmallChange (10) and stops at Maximum: from 95 the sum 105 is not below
            // 100, so the slider lands on 100.
            if (this.trkTrackBar.Value + this.trkTrackBar.SmallChange < this.trkTrackBar.Maximum)
            {
                this.trkTrackBar.Value = this.trkTrackBar.Value + this.trkTrackBar.SmallChange;
            }
            else
            {
                this.trkTrackBar.Value = this.trkTrackBar.Maximum;
            }
        }

        private void btnDecrease_Click(object sender, EventArgs e)
        {
            // Mirrors the increase step and stops at Minimum: from -95 the slider lands on -100.
            if (this.trkTrackBar.Value - this.trkTrackBar.SmallChange > this.trkTrackBar.Minimum)
            {
                this.trkTrackBar.Value = this.trkTrackBar.Value - this.trkTrackBar.SmallChange;
            }
            else
            {
                this.trkTrackBar.Value = this.trkTrackBar.Minimum;
            }
        }

        private void btnZoom_Click(object sender, EventArgs e)
        {
            // Resets to the middle position, 100 percent; Zoom is raised only if this button holds
            // focus when ValueChanged runs.
            this.trkTrackBar.Value = 0;
        }

        private void FireZoom()
        {
            if (Zoom != null)
                Zoom(this, EventArgs.Empty);
        }
        private void trkTrackBar_ValueChanged(object sender, EventArgs e)
        {
            // Read before any snapping; button steps never snap, because the slider is not focused
            // then.
            var isBtnClick = this.btnDecrease.Focused || this.btnIncrease.Focused;

            // For example, a drag that ends at 12 becomes 0 and shows as 100%.
            if (Math.Abs(this.trkTrackBar.Value) < _mouseTolerance && this.trkTrackBar.Focused)
            {
                this.trkTrackBar.Value = 0;
            }

            // Changes made through the Value setter happen only while none of these controls has
            // focus, so they update the text but raise no Zoom.
            if (isBtnClick ||
                this.trkTrackBar.Focused ||
                this.btnZoom.Focused)
            {
                this.FireZoom();
            }

            // Writes, for example, "130%" for slider position 10; the designer's initial "100 %"
            // text is replaced on the first change.
            this.btnZoom.Text = this.GetProcessZoomLevel(this.trkTrackBar.Value) + "%";
        }

        #endregion Methods

        #region Dispose

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the designer container when disposing is true, then calls the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing && this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion Dispose

        #region Controls

        private System.ComponentModel.IContainer components;
        private ComponentFactory.Krypton.Toolkit.KryptonTrackBar trkTrackBar;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnDecrease;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnIncrease;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnZoom;

        /// <summary>
        /// Sets the slider range to -100..100 with SmallChange 10, which the step buttons use, and
        /// wires the ValueChanged and button Click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ctlTrackBar));
            this.trkTrackBar = new ComponentFactory.Krypton.Toolkit.KryptonTrackBar();
            this.btnDecrease = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnIncrease = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnZoom = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.SuspendLayout();
            // 
            // trkTrackBar
            // 
            this.trkTrackBar.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.FormClient;
            this.trkTrackBar.DrawBackground = true;
            this.trkTrackBar.LargeChange = 25;
            this.trkTrackBar.Location = new System.Drawing.Point(53, 3);
            this.trkTrackBar.Maximum = 100;
            this.trkTrackBar.Minimum = -100;
            this.trkTrackBar.Name = "trkTrackBar";
            this.trkTrackBar.Size = new System.Drawing.Size(100, 20);
            this.trkTrackBar.SmallChange = 10;
            this.trkTrackBar.TabIndex = 0;
            this.trkTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trkTrackBar.TrackBarSize = ComponentFactory.Krypton.Toolkit.PaletteTrackBarSize.Small;
            this.trkTrackBar.ValueChanged += new System.EventHandler(this.trkTrackBar_ValueChanged);
            // 
            // btnDecrease
            // 
            this.btnDecrease.Location = new System.Drawing.Point(37, 0);
            this.btnDecrease.Name = "btnDecrease";
            this.btnDecrease.Size = new System.Drawing.Size(18, 18);
            this.btnDecrease.StateCommon.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)((((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom)
                        | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left)
                        | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right)));
            this.btnDecrease.StateCommon.Border.Rounding = 10;
            this.btnDecrease.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Arial Narrow", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDecrease.StateNormal.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)((((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom)
                        | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left)
                        | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right)));
            this.btnDecrease.TabIndex = 2;
            this.btnDecrease.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnDecrease.Values.Image")));
            this.btnDecrease.Values.Text = "";
            this.btnDecrease.Click += new System.EventHandler(this.btnDecrease_Click);
            // 
            // btnIncrease
            // 
            this.btnIncrease.Location = new System.Drawing.Point(151, 0);
            this.btnIncrease.Name = "btnIncrease";
            this.btnIncrease.Size = new System.Drawing.Size(18, 18);
            this.btnIncrease.StateCommon.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)((((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom)
                        | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left)
                        | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right)));
            this.btnIncrease.StateCommon.Border.Rounding = 10;
            this.btnIncrease.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Arial Narrow", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnIncrease.StateNormal.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)((((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom)
                        | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left)
                        | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right)));
            this.btnIncrease.TabIndex = 3;
            this.btnIncrease.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnIncrease.Values.Image")));
            this.btnIncrease.Values.Text = "";
            this.btnIncrease.Click += new System.EventHandler(this.btnIncrease_Click);
            // 
            // btnZoom
            // 
            this.btnZoom.Location = new System.Drawing.Point(0, 0);
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(36, 19);
            this.btnZoom.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnZoom.TabIndex = 4;
            this.btnZoom.Values.Text = "100 %";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            this.btnZoom.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.LowProfile;
            // 
            // ctlTrackBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.btnZoom);
            this.Controls.Add(this.btnIncrease);
            this.Controls.Add(this.btnDecrease);
            this.Controls.Add(this.trkTrackBar);
            this.Name = "ctlTrackBar";
            this.Size = new System.Drawing.Size(170, 19);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Controls
    }
}
