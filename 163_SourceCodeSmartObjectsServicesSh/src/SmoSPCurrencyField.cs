/*
 * Wraps a SharePoint currency field and loads it through the client context to read its locale id
 * and its schema's Decimals attribute. CreateProperty then adds both values to the property's
 * service metadata.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
	public class SmoSPCurrencyField : SmoSPField
	{
		public int Decimals { get { return _decimals; } }
		public int CurrencyLocaleId { get { return _currencyLocaleId; } }

		private int _decimals = 2;
		private int _currencyLocaleId = 1033;

		public SmoSPCurrencyField(Field field, Context context, bool useInternalFieldNames)
			: base(field, context, useInternalFieldNames)
		{
            FieldCurrency fieldCurrency = field as FieldCurrency;
            Context.ClientContext.Load(fieldCurrency);
            // CSOM values stay unavailable until this round trip runs, so the locale id and schema
            // are read only afterwards.
            Context.ClientContext.ExecuteQuery();

            _currencyLocaleId = fieldCurrency.CurrencyLocaleId;

            // Looks only at the root Field element, which has zero or one Decimals attribute. When
            // it has none, the default of 2 stays.
            var matches = XDocument.Parse(fieldCurrency.SchemaXml).Element("Field").Attributes("Decimals");
            if(matches.Count() > 0)
            {
                // Decimals="0" gives 0. A non-numeric value throws.
                _decimals = int.Parse(matches.First().Value);
            }
		}

        internal override Property CreateProperty()
        {
			Property p = base.CreateProperty();
			p.MetaData.ServiceProperties.Add("Decimals", _decimals);
			p.MetaData.ServiceProperties.Add("CurrencyLocaleId", _currencyLocaleId);
            return p;
        }
	}
}
