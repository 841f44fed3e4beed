using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents decoration appearance for depicting text in different ways.
    /// </summary>
    public class C1TextDecoration
    {
        /// <summary>
        /// Initializes new instance of <see cref="C1TextDecoration"/>'s class with default parameters set.
        /// </summary>
        public C1TextDecoration()
        {
            // By default the thickness is 0.05 in font units, so it scales with font size.
            Thickness = 0.05;
            ThicknessUnit = C1TextDecorationUnit.Font;
        }

        /// <summary>
        /// Gets or sets the style element for decorating text.
        /// </summary>
        public Style Style
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the vertical location to position/draw decoration.
        /// </summary>
        public C1TextDecorationLocation Location
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the thickness value of the decoration.
        /// </summary>
        public double Thickness
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the unit value for Thickness.
        /// </summary>
        public C1TextDecorationUnit ThicknessUnit
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the offset value of the decoration relative to new location.
        /// </summary>
        public double LocationOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the unit value for LocationOffset.
        /// </summary>
        public C1TextDecorationUnit LocationOffsetUnit
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Represents a specialized array of C1TextDecoration objects with additional functionality 
    /// that implements the <see cref="C1TextDecorations"/> command class.
    /// </summary>
    public class C1TextDecorationCollection : Collection<C1TextDecoration>
    {
        /// <summary>
        /// Initializes new instance of C1TextDecorationCollection class.
        /// </summary>
        public C1TextDecorationCollection()
        {            
        }
    }

    /// <summary>
    /// Readonly text decoration collections.
    /// </summary>
    public static class C1TextDecorations
    {
        private static C1TextDecorationCollection _underline;
        private static C1TextDecorationCollection _overLine;
        private static C1TextDecorationCollection _strikethrough;
        private static C1TextDecorationCollection _baseline;
        private static C1TextDecorationCollection _errorUnderline;

        static C1TextDecorations()
        {
            // Shared static collections; the same instances are handed to every caller, so changes
            // to them affect all users.
            _underline = new C1TextDecorationCollection()
            {
                new C1TextDecoration() { Location = C1TextDecorationLocation.Underline }
            };

            _overLine = new C1TextDecorationCollection()
            {
                new C1TextDecoration() { Location = C1TextDecorationLocation.OverLine }
            };

            _strikethrough = new C1TextDecorationCollection()
            {
                new C1TextDecoration() { Location = C1TextDecorationLocation.Strikethrough }
            };

            _baseline = new C1TextDecorationCollection()
            {
                new C1TextDecoration() { Location = C1TextDecorationLocation.Baseline }
            };

            // The error squiggle is three red one pixel underlines stacked at offsets 0, 1 and 2,
            // with dash patterns and dash offsets that differ between rows.
            _errorUnderline = new C1TextDecorationCollection()
            {
                ErrorDecoration(0, 0, new DoubleCollection() { 1, 3 }),
                ErrorDecoration(1, 1, new DoubleCollection() { 1 }),
                ErrorDecoration(2, 2, new DoubleCollection() { 1, 3 })
            };
        }

        /// <summary>
        /// Offset moves the line below the underline position in pixels; dashOffset shifts where
        /// the dash pattern starts along it.
        /// </summary>
        static C1TextDecoration ErrorDecoration(double offset, double dashOffset, DoubleCollection dashes)
        {
            return new C1TextDecoration()
            {
                Location = C1TextDecorationLocation.Underline,
                Thickness = 1, 
                ThicknessUnit = C1TextDecorationUnit.Pixel,
                LocationOffset = offset,
                Style = new Style()
                {
                    TargetType = typeof(Line),
                    Setters = 
                    {
                        new Setter() { Property = Shape.StrokeProperty,  Value = new SolidColorBrush(Colors.Red) },
                        new Setter() { Property = Shape.StrokeDashArrayProperty,  Value = dashes },
                        new Setter() { Property = Shape.StrokeDashOffsetProperty,  Value = dashOffset },
                    }
                }
            };
        }

        /// <summary>
        /// Gets the Baseline 'decoration'
        /// </summary>
        public static C1TextDecorationCollection Baseline
        {
            get { return _baseline; }
        }

        /// <summary>
        /// Gets the OverLine decoration.
        /// </summary>
        public static C1TextDecorationCollection OverLine
        {
            get { return _overLine; }
        }

        /// <summary>
        /// Gets the Strikethrough decoration.
        /// </summary>
        public static C1TextDecorationCollection Strikethrough
        {
            get { return _strikethrough; }
        }

        /// <summary>
        /// Gets the Underline decoration.
        /// </summary>
        public static C1TextDecorationCollection Underline
        {
            get { return _underline; }
        }

        /// <summary>
        /// Gets the Error underline decoration.
        /// </summary>
        public static C1TextDecorationCollection ErrorUnderline
        {
            get { return _errorUnderline; }
        }
    }
}
