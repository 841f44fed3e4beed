namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    /// <summary>
    /// Base for rule objects stored in the property bag. Every rule starts with Id 0 and
    /// PreceedingOperator 0, both held as longs.
    /// </summary>
    public abstract class Rule : MVCBaseObject
    {
        internal abstract string GetXml();

        /// <summary>
        /// Makes a copy of the object.
        /// </summary>
        public abstract Rule Copy(bool deepClone);

        /// <summary>
        /// Makes a copy of the object without a deep clone.
        /// </summary>
        public virtual Rule Copy() { return Copy(false); }

        /// <summary>
        /// allows objects that inherit rule to validate another object that inherits rule to be the same without conflicting with internal scope.
        /// </summary>
        /// <param name="rule">The rule to be compared to this instance's properties when 
        /// testing for equality.</param>
        internal abstract bool IsTheSameAs(Rule rule);

        public Rule()
        {
            // The values are stored as longs (0L) because GetPropertyAsLong reads them back with
            // that type.
            SetProperty("PreceedingOperator", 0L);
            SetProperty("Id", 0L);
        }

        public long Id
        {
            get { return GetPropertyAsLong("Id"); }
            set { SetProperty("Id", value); }
        }

        public long PreceedingOperator
        {
            get { return GetPropertyAsLong("PreceedingOperator"); }
            set { SetProperty("PreceedingOperator", value); }
        }

        /// <summary>
        /// The setter goes through SetProperty, so the increment is recorded like any other
        /// property change.
        /// </summary>
        public void IncreaseId()
        {
            Id++;
        }

    }
}
