/*
 * Exposes one service object, Price, whose AddTax read method returns Gross = Net × (1 + Tax Rate)
 * and echoes Note. GetConfigSection adds the required Tax Rate setting. DescribeSchema and Execute
 * each build a new PriceSettings from the service instance's configuration and hand it to
 * PriceObject, so the rate is read again on every call. Execute works on the first service object
 * the package carries and turns a BrokerException into an error message and an unsuccessful
 * package instead of letting it escape.
 */
using System.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Common.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Tests
{
    /// <summary>
    /// A service broker built on the common broker library the way the Exchange and feature
    /// settings brokers are: settings read from the service instance, and a service object that
    /// describes and executes itself with them.
    /// </summary>
    public class PriceBroker : ServiceAssemblyBase
    {
        public override string GetConfigSection()
        {
            // Required, with "0.2" as its default value; PriceSettings reads it back as a decimal
            // under the same name and required flag.
            Service.ServiceConfiguration.Add("Tax Rate", true, "0.2");
            return base.GetConfigSection();
        }

        public override string DescribeSchema()
        {
            Service.Name = "Prices";
            new PriceObject { ServiceSettings = new PriceSettings(Service) }.DescribeSchema(Service);
            return base.DescribeSchema();
        }

        public override void Execute()
        {
            try
            {
                // Only ServiceObjects[0] is used, so the package is expected to carry the one
                // Price object being run.
                ServicePackage.ResultTable = new PriceObject { ServiceSettings = new PriceSettings(Service) }.Execute(Service.ServiceObjects[0]);
                ServicePackage.IsSuccessful = true;
            }
            catch (BrokerException ex)
            {
                // Only BrokerException is caught here; any other exception leaves Execute.
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
        }

        public override void Extend()
        {
        }
    }

    public class PriceSettings : IServiceSettings
    {
        public PriceSettings(ServiceInstance instance)
        {
            TaxRate = instance.ServiceConfiguration.GetValue<decimal>("Tax Rate", true);
        }

        public decimal TaxRate { get; }
    }

    public class PriceObject : IDescribeSchema<PriceSettings>, IExecute<PriceSettings>
    {
        public enum PriceMethod { AddTax }

        public PriceSettings ServiceSettings { get; set; }

        public void DescribeSchema(ServiceInstance serviceInstance)
        {
            var price = SoFactory.CreateServiceObject("Price", null, true)
                .AddProperty("Net", "Net amount", SoType.Decimal)
                .AddProperty("Gross", null, SoType.Decimal)
                .AddProperty("Note", "Note");
            // Net is the only required input; Note is optional and comes back unchanged as a
            // return.
            price.Methods.Create(SoFactory.CreateMethod(PriceMethod.AddTax, null, MethodType.Read))
                .AddInput("Net", true)
                .AddInput("Note")
                .AddReturn("Gross")
                .AddReturn("Note");
            serviceInstance.ServiceObjects.Create(price);
        }

        public DataTable Execute(ServiceObject serviceObject)
        {
            // Read as required, matching the required input declared for AddTax.
            var net = serviceObject.GetValue<decimal>("Net", true);
            var result = serviceObject.Properties.ToTable();
            var row = result.NewRow();
            // Example: Net 100 with the default rate 0.2 gives Gross 100 × 1.2 = 120.
            row.SetValue("Gross", net * (1 + ServiceSettings.TaxRate));
            row.SetValue("Note", serviceObject.GetValue<string>("Note"));
            result.Rows.Add(row);
            return result;
        }
    }
}
