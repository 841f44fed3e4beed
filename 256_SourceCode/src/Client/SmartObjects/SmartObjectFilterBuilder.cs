/*
 * Builds an OR filter matching a property against any of a set of values and attaches it to a
 * SmartObject's GetList list method. Calls are chained: ForSmartObject picks the target and
 * WithPropertyValueIn builds the filter. Build, which assigns the filter, needs both to have run
 * first.
 */
namespace SourceCode.Client.SmartObjects
{
    using SourceCode.SmartObjects.Client.Filters;
    using System;
    using System.Collections;

    /// <summary>
    /// Implementation of <see cref="ISmartObjectFilterBuilder"/> based on Source Code SmartObject Client filter builder.
    /// </summary>
    public class SmartObjectFilterBuilder : ISmartObjectFilterBuilder, IDisposable
    {
        #region Instance Member Variables

        private ISmartObject _smartObject;
        private LogicalFilter _filter;

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public ISmartObjectFilterBuilder ForSmartObject(ISmartObject smartObject)
        {
            _smartObject = smartObject;
            return this;
        }

        /// <inheritdoc />
        public ISmartObjectFilterBuilder WithPropertyValueIn(string propertyName, IEnumerable possibleValues)
        {
            // Each call starts over, so only the last set of values counts. An empty set leaves
            // the filter null, and Build then assigns null.
            _filter = null;
            foreach (var possibleValue in possibleValues)
            {
                // The property and every value are compared as text, so a number 5 matches as the
                // string "5".
                var value = possibleValue.ToString();

                var not = new Not();
                var equalExpression = new Equals()
                {
                    Left = new PropertyExpression(propertyName, global::SourceCode.SmartObjects.Client.PropertyType.Text),
                    Right = new ValueExpression(value, global::SourceCode.SmartObjects.Client.PropertyType.Text)
                };

                if (_filter == null)
                {
                    _filter = equalExpression;
                }
                else
                {
                    // Each new term is placed on the left and the existing filter on the right, so
                    // values a, b, c become Or(c, Or(b, a)).
                    _filter = new Or(equalExpression, _filter);
                }
            }

            return this;
        }

        /// <inheritdoc />
        public void Build()
        {
            // If ForSmartObject was never called, _smartObject is null and this line throws.
            // Otherwise the filter is assigned through SmartListMethodProxy to the wrapped list
            // method.
            _smartObject.ListMethods["GetList"].Filter = _filter;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
