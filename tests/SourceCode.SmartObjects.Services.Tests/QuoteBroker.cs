/*
 * Turns each public method declared on Quotes into a service object, in name order, and adds
 * serialization objects for complex types such as Quote, all through a formatter built over the
 * assembly that holds Quotes. Execute takes the first service object and its first method. A
 * serialization method runs through SerializationServiceObject, and any other method runs against
 * a new instance of the object's resolved type. Any exception goes to ErrorHandling rather than
 * escaping Execute.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.Services.Tests
{
    /// <summary>
    /// An endpoint service broker built on the endpoints library as the assembly broker is: each
    /// public method of the endpoint class becomes a service object, its complex types
    /// serialization objects, and a method runs by calling the .NET method.
    /// </summary>
    public class QuoteBroker : ServiceAssemblyBase
    {
        /// <summary>
        /// The formatter is rebuilt each time this property is read.
        /// </summary>
        JsonSerializerEndpointFormatter Formatter => Service.GetJavaScriptSerializerEndpointFormatter(typeof(Quotes).Assembly, null, nameof(QuoteBroker));

        public override string GetConfigSection()
        {
            Service.AddDefaultConfigurationSettings();
            return base.GetConfigSection();
        }

        public override string DescribeSchema()
        {
            Service.Name = "Quotes";
            Service.MetaData.ServiceProperties.Add("DecimalMaxValue", "23,9");
            // The DeclaringType check leaves out methods inherited from object, and ordering by
            // name keeps the object order stable.
            foreach (var method in typeof(Quotes).GetMethods().Where(m => m.DeclaringType == typeof(Quotes)).OrderBy(m => m.Name))
                EndpointServiceObject.AddServiceObject(Service, Formatter, method, true);
            Service.AddSerializationServiceObjects(Formatter);
            return base.DescribeSchema();
        }

        public override void Execute()
        {
            try
            {
                var serviceObject = Service.ServiceObjects[0];
                var method = serviceObject.Methods[0];
                if (method.GetEndpointMethodType() == EndpointMethodType.Serialization)
                    new SerializationServiceObject(Formatter).Execute(method);
                else
                    EndpointServiceObject.Execute(Formatter, method, Activator.CreateInstance(serviceObject.GetResolvedType(Formatter)));
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                this.ErrorHandling(ex);
            }
        }

        public override void Extend()
        {
        }
    }

    /// <summary>
    /// The endpoint the quote broker exposes.
    /// </summary>
    public class Quotes
    {
        public Quote GetQuote(string symbol, int quantity)
        {
            if (string.IsNullOrEmpty(symbol))
                throw new ArgumentException("A symbol is required.", nameof(symbol));
            // Example: GetQuote("msft", 4) gives Symbol "MSFT" and Total 4 × 2.5 × 4 = 40.
            return new Quote { Symbol = symbol.ToUpperInvariant(), Quantity = quantity, Total = quantity * 2.5m * symbol.Length };
        }

        public Quote[] ListQuotes(string symbols)
        {
            // Each comma-separated symbol is quoted with quantity 1, and an empty piece, as in
            // "a,,b", makes GetQuote throw.
            return symbols.Split(',').Select(s => GetQuote(s, 1)).ToArray();
        }
    }

    public class Quote
    {
        public string Symbol { get; set; }
        public int Quantity { get; set; }
        public decimal Total { get; set; }
    }
}
