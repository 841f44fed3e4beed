/*
 * A small service broker that the broker tests load by file and class name. GetConfigSection adds
 * the Greeting key, DescribeSchema publishes GreetingService with its Greeter object, and Execute
 * looks at the called method to decide whether to write a greeting row or fail with an error
 * message. Extend does nothing.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.ServiceBroker.Tests
{
    using MethodType = SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType;

    /// <summary>
    /// The service broker the tests load by file and class: a configuration key, one object with a
    /// read method that greets the Name it is given, and a method that fails on request.
    /// </summary>
    public class GreetingBroker : ServiceAssemblyBase
    {
        public override string GetConfigSection()
        {
            // The key is added before the base class builds the section, so the section includes
            // it with "Hello" as its value.
            Service.ServiceConfiguration.Add("Greeting", true, "Hello");
            return base.GetConfigSection();
        }

        public override string DescribeSchema()
        {
            // The service name must match the one the test execution blocks name.
            Service.Name = "GreetingService";
            var greeter = new ServiceObject("Greeter") { Active = true };
            greeter.Properties.Create(new Property("Name", "System.String", SoType.Text, new MetaData("Name", "Who to greet")));
            greeter.Properties.Create(new Property("Message", "System.String", SoType.Memo, new MetaData("Message", "The greeting")));
            // Greet is a read method that requires Name and returns Message.
            greeter.Methods.Create(new Method("Greet", MethodType.Read, new MetaData("Greet", "Greets someone"),
                new Validation(new RequiredProperties(new List<string> { "Name" })), new MethodParameters(),
                new InputProperties(new List<string> { "Name" }), new ReturnProperties(new List<string> { "Message" })));
            // Fail requires nothing, so validation never stops it before Execute.
            greeter.Methods.Create(new Method("Fail", MethodType.Execute, new MetaData("Fail", "Always fails"),
                new Validation(new RequiredProperties(new List<string>())), new MethodParameters(),
                new InputProperties(new List<string> { "Name" }), new ReturnProperties(new List<string> { "Message" })));
            Service.ServiceObjects.Create(greeter);
            return base.DescribeSchema();
        }

        public override void Execute()
        {
            // Execute reads only the first object, and reads the method being run from index 0.
            var greeter = Service.ServiceObjects[0];
            if (greeter.Methods[0].Name == "Fail")
            {
                // Execute returns before a result table is made, so a failed call gives the error
                // message and no rows.
                ServicePackage.ServiceMessages.Add("No greeting for " + greeter.Properties["Name"].Value, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
                return;
            }
            // The result table must exist before Message is set and bound, because binding copies
            // the property values into it as a row.
            greeter.Properties.InitResultTable();
            greeter.Properties["Message"].Value = Service.ServiceConfiguration["Greeting"] + ", " + greeter.Properties["Name"].Value;
            greeter.Properties.BindPropertiesToResultTable();
            ServicePackage.IsSuccessful = true;
        }

        public override void Extend()
        {
        }
    }
}
