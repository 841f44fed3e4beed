namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    using System.Windows.Media;

    /// <summary>
    /// This class will hold the style related values for the WizardHostMainArea
    /// </summary>
    class WizardHostMainAreaLayoutData
    {
        /// <summary>
        /// All values are set once in the constructor and exposed read-only, so every instance
        /// carries the same settings.
        /// </summary>
        private Color _borderColor1;
        private Color _borderColor2;
        private double _borderThickness;
        private double _borderLinearGradientAngle;
        private Color _fillColor1;
        private Color _fillColor2;
        private double _fillLinearGradienAngle;
        private double _iconXOffset;
        private double _iconYOffset;

 
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardHostMainAreaLayoutData"/> class.
        /// </summary>
        public WizardHostMainAreaLayoutData()
        {
            // Both border stops are the same grey (179, 179, 179), so the border looks solid
            // whatever its angle.
            _borderColor1 = Color.FromRgb(179, 179, 179);
            _borderColor2 = Color.FromRgb(179, 179, 179);
            _borderLinearGradientAngle = 0;
            // With thickness 1, this border uses the same grey as
            // WizardHostLayoutData.BorderColor.
            _borderThickness = 1;
            // Both fill stops are white, so the 90 fill angle has no visible effect with these
            // defaults.
            _fillColor1 = Color.FromRgb(255, 255, 255);
            _fillColor2 = Color.FromRgb(255, 255, 255);
            _fillLinearGradienAngle = 90;
            // The icon is offset -16 on X, which is 16 units to the left in WPF coordinates, and 4
            // on Y.
            _iconXOffset = -16;
            _iconYOffset = 4;
        }

        #region Properties
        /// <summary>
        /// Gets the border color1.
        /// </summary>
        /// <value>The color of the border color1.</value>
        public Color BorderColor1
        {
            get { return _borderColor1; }
        }

        /// <summary>
        /// Gets the border color2.
        /// </summary>
        /// <value>The color of the border color2.</value>
        public Color BorderColor2
        {
            get { return _borderColor2; }
        }

        /// <summary>
        /// Gets the border thickness.
        /// </summary>
        /// <value>The border thickness.</value>
        public double BorderThickness
        {
            get { return _borderThickness; }
        }

        /// <summary>
        /// Gets the border linear gradient angle.
        /// </summary>
        /// <value>The border linear gradient angle.</value>
        public double BorderLinearGradientAngle
        {
            get { return _borderLinearGradientAngle; }
        }

        /// <summary>
        /// Gets the fill color1.
        /// </summary>
        /// <value>The color of the fill color1.</value>
        public Color FillColor1
        {
            get { return _fillColor1; }
        }

        /// <summary>
        /// Gets the fill color2.
        /// </summary>
        /// <value>The color of the fill color2.</value>
        public Color FillColor2
        {
            get { return _fillColor2; }
        }

        /// <summary>
        /// Gets the fill linear gradient angle.
        /// </summary>
        /// <value>The fill linear gradient angle.</value>
        public double FillLinearGradientAngle
        {
            get { return _fillLinearGradienAngle; }
        }

        /// <summary>
        /// Gets the icon X offset.
        /// </summary>
        /// <value>The icon X offset.</value>
        public double IconXOffset
        {
            get { return _iconXOffset; }
        }

        /// <summary>
        /// Gets the icon Y offset.
        /// </summary>
        /// <value>The icon Y offset.</value>
        public double IconYOffset
        {
            get { return _iconYOffset; }
        }
        #endregion Properties
    }
}
