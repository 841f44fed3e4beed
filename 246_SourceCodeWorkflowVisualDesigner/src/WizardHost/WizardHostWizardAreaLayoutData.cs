namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    using System.Windows.Media;

    /// <summary>
    /// This class will hold the style related values for the WizardHostWizardArea
    /// </summary>
    class WizardHostWizardAreaLayoutData
    {
        /// <summary>
        /// Values are set once in the constructor and exposed read-only. They equal the defaults in
        /// WizardHostPageAreaLayoutData, but the two classes share nothing, so changing one leaves
        /// the other unchanged.
        /// </summary>
        private Color _borderColor1;
        private Color _borderColor2;
        private double _borderThickness;
        private double _borderLinearGradientAngle;
        private Color _fillColor1;
        private Color _fillColor2;
        private double _fillLinearGradienAngle;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardHostWizardAreaLayoutData"/> class.
        /// </summary>
        public WizardHostWizardAreaLayoutData()
        {
            // Both border stops are (166, 168, 174), so the border shows a single grey.
            _borderColor1 = Color.FromRgb(166, 168, 174);
            _borderColor2 = Color.FromRgb(166, 168, 174);
            _borderLinearGradientAngle = 0;
            _borderThickness = 1;
            // The fill runs from grey (206, 209, 212) at the first stop to near white (246, 246,
            // 246) at the second, along the 90 angle.
            _fillColor1 = Color.FromRgb(206, 209, 212);
            _fillColor2 = Color.FromRgb(246, 246, 246);
            _fillLinearGradienAngle = 90;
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
        #endregion Properties

    }
}
