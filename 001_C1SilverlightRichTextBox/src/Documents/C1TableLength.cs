/*
 * Pairs a width number with its unit: the three Is properties test the unit only, Auto is built
 * with a zero value, and two lengths compare equal only when unit and value both match, a test
 * that Equals and both operators share.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The width of a table column: a value in a unit.
    /// </summary>
    public struct C1TableLength
    {
        /// <summary>
        /// Chaining to this() zeroes the struct first, which a struct constructor needs before the
        /// auto-property setters may run.
        /// </summary>
        public C1TableLength(double value, C1TableUnitType unitType)
            : this()
        {
            Value = value;
            UnitType = unitType;
        }

        public static C1TableLength Auto
        {
            get { return new C1TableLength(0, C1TableUnitType.Auto); }
        }

        public double Value { get; private set; }

        public C1TableUnitType UnitType { get; private set; }

        public bool IsAuto { get { return UnitType == C1TableUnitType.Auto; } }

        public bool IsAbsolute { get { return UnitType == C1TableUnitType.Pixel; } }

        public bool IsPercent { get { return UnitType == C1TableUnitType.Percent; } }

        public static bool operator ==(C1TableLength left, C1TableLength right)
        {
            return left.UnitType == right.UnitType && left.Value == right.Value;
        }

        public static bool operator !=(C1TableLength left, C1TableLength right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is C1TableLength && this == (C1TableLength)obj;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode() ^ (int)UnitType;
        }
    }
}
