namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Client;
    using SourceCode.SharePoint.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// SmartObject Property for a SharePoint Number Field generated from a <see cref="SmoSPFields"/> instances.
    /// </summary>
    public class SmoSPNumberField : SmoSPField
    {
        /// <summary>
        /// By default the range is unbounded (double.MinValue to double.MaxValue) until the field's
        /// own limits are loaded.
        /// </summary>
        private double _minValue = double.MinValue;

        private double _maxValue = double.MaxValue;

        private int _decimals;

        private bool _percentage;

        /// <summary>
        /// Gets the number decimals currently stored in the <see cref="Field" /> instance.
        /// </summary>
        /// <value> The decimal point amount. </value>
        public int Decimals
        {
            get { return this._decimals; }
        }

        /// <summary>
        /// Gets the number minimum value currently stored in the <see cref="Field" /> instance.
        /// </summary>
        /// <value> The minimum allowed value. </value>
        public double MinimumValue
        {
            get { return this._minValue; }
        }

        /// <summary>
        /// Gets the number maximum value currently stored in the <see cref="Field" /> instance.
        /// </summary>
        /// <value> The maximum allowed value. </value>
        public double MaximumValue
        {
            get { return this._maxValue; }
        }

        /// <summary>
        /// Gets a value indicating whether percentage is currently stored in the <see cref="Field" /> instance.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is percentage field; otherwise, <c>false</c>.
        /// </value>
        public bool Percentage
        {
            get { return this._percentage; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmoSPNumberField"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="context">The SharePoint context.</param>
        /// <param name="useInternalFieldNames">[true] if internal field names are to be used; otherwise use display names</param>
        public SmoSPNumberField(Field field, Context context, bool useInternalFieldNames)
            : base(field, context, useInternalFieldNames)
        {
            var clientObject = field as FieldNumber;
            // Each number field costs one round trip to the server to load its limits.
            this.Context.ClientContext.Load(clientObject);
            this.Context.ClientContext.ExecuteQuery();
            this._minValue = clientObject.MinimumValue;
            this._maxValue = clientObject.MaximumValue;

            // There is no client model property for displaying numbers with a fixed number of decimal places or as percenatge
            var document = XDocument.Parse(clientObject.SchemaXml);
            var decimalsAttributes = document.Element(XName.Get("Field")).Attributes(XName.Get("Decimals"));
            var percentageAttributes = document.Element(XName.Get("Field")).Attributes(XName.Get("Percentage"));

            // A value of -1 means no Decimals attribute was present. The value is parsed with the
            // invariant culture, so "2" gives 2 whatever the thread's culture.
            this._decimals = decimalsAttributes.Any() ? int.Parse(decimalsAttributes.First().Value, System.Globalization.CultureInfo.InvariantCulture) : -1;
            // A missing attribute gives false. bool.Parse accepts only "true" or "false", ignoring
            // case, and throws on any other value.
            this._percentage = percentageAttributes.Count() != 0 && bool.Parse(percentageAttributes.First().Value);
        }

        internal override Property CreateProperty()
        {
            var smoProperty = base.CreateProperty();
            // These metadata key names are what consumers read, so renaming a key changes the
            // exposed metadata.
            smoProperty.MetaData.ServiceProperties.Add("Decimals", this._decimals);
            smoProperty.MetaData.ServiceProperties.Add("MinimumValue", this._minValue);
            smoProperty.MetaData.ServiceProperties.Add("MaximumValue", this._maxValue);
            smoProperty.MetaData.ServiceProperties.Add("Percentage", this._percentage);

            return smoProperty;
        }
    }
}
