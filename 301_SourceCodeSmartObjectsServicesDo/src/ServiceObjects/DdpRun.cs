/*
 * Declares the schema of the DdpRun service object, meaning its properties and its Create, Read
 * and Resume methods, with no execution logic. DocGenService.DescribeSchema finds this class
 * because it implements IServiceObject. It builds the class through Activator.CreateInstance,
 * which needs the public parameterless constructor, then passes the result of
 * DescribeServiceObject to Service.ServiceObjects.Create. DescribeServiceObject adds every
 * property first and the methods second, because each method helper looks properties up by name in
 * serviceObject.Properties. The method names in Methods are matched as literal strings in four
 * switch statements, so each name must be spelled the same everywhere.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.DocGen.Extensions;
using SourceCode.SmartObjects.Services.DocGen.Helpers;
using SourceCode.SmartObjects.Services.DocGen.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.DocGen.ServiceObjects
{
    internal class DdpRun : IServiceObject
    {
        #region Properties
        /// <summary>
        /// Maps each method name to its display name; the constructor fills it once, and AddMethods
        /// registers one method per entry.
        /// </summary>
        private Dictionary<string, string> Methods { get; set; }
        #endregion

        #region Constants
        /// <summary>
        /// These property names are both the keys used to look up serviceObject.Properties and the
        /// names of the method parameters, so renaming one changes the published schema.
        /// </summary>
        const string PropId = "Id";
        const string PropLink = "Link";
        const string PropStatus = "Status";
        const string PropProgress = "Progress";
        const string PropMessage = "Message";

        const string PropFiles = "Files";
        const string PropOutputOptions = "OutputOptions";
        const string PropData = "Data";
        const string PropStatusNotification = "StatusNotification";
        const string PropLocale = "Locale";
        const string PropCurrency = "Currency";
        const string PropTimezone = "Timezone";
        const string PropSfInstanceUrl = "SFInstanceUrl";
        #endregion

        // Constructor
        public DdpRun()
        {
            // The keys must match the case labels in GetRequiredProperties, GetMethodParameters,
            // GetInputProperties and GetReturnProperties; a key with no matching case would get
            // empty validation, parameter and property lists.
            this.Methods = new Dictionary<string, string>
            {
                { "Create", "Create DocGen Run"},
                { "Read",  "Retrieve DocGen Run"},
                { "Resume", "Resume DocGen Run"},
            };
        }

        public ServiceObject DescribeServiceObject()
        {
            // The service object is named after the class, DdpRun, through nameof.
            ServiceObject serviceObject = new ServiceObject($"{nameof(DdpRun)}")            
            {
                Active = true,
                MetaData =
                {
                    DisplayName = "Doc Gen Run",
                    Description = "",
                }
            };
            // Records the full type name of this class as the typeName service property.
            serviceObject.MetaData.ServiceProperties.Add("typeName", typeof(DdpRun).FullName);
            //Add Properties
            this.AddProperties(serviceObject);

            //Add Methods
            this.AddMethods(serviceObject);

            return serviceObject;
        }


        /// <summary>
        /// Add Properties to Service Object
        /// </summary>
        /// <param name="serviceObject">Service Object of service</param>
        private void AddProperties(ServiceObject serviceObject)
        {
            #region Input / Output Properties
            // These five properties serve as inputs or outputs; Progress is the only Number, and
            // the other four are Text.
            serviceObject.Properties.Add(new Property(PropId, SoType.Text.GetNetType(), SoType.Text, new MetaData(PropId, "Run Id")));
            serviceObject.Properties.Add(new Property(PropLink, SoType.Text.GetNetType(), SoType.Text, new MetaData(PropLink, "Run Link")));
            serviceObject.Properties.Add(new Property(PropStatus, SoType.Text.GetNetType(), SoType.Text, new MetaData(PropStatus, "Run Status")));
            serviceObject.Properties.Add(new Property(PropMessage, SoType.Text.GetNetType(), SoType.Text, new MetaData(PropMessage, "Run Message")));
            serviceObject.Properties.Add(new Property(PropProgress, SoType.Number.GetNetType(), SoType.Number, new MetaData(PropProgress, "Run Progress")));
            #endregion

            #region Input Properties
            // Files, OutputOptions, Data and StatusNotification are Memo, and the last four are
            // Text; GetMethodParameters exposes all eight as Create parameters.
            serviceObject.Properties.Add(new Property(PropFiles, SoType.Memo.GetNetType(), SoType.Memo, new MetaData(PropFiles, "DDP Template Files.")));
            serviceObject.Properties.Add(new Property(PropOutputOptions, SoType.Memo.GetNetType(), SoType.Memo, new MetaData(PropOutputOptions, "Output options.")));
            serviceObject.Properties.Add(new Property(PropData, SoType.Memo.GetNetType(), SoType.Memo, new MetaData(PropData, "The data for merging with this DDP. (array of items)")));
            serviceObject.Properties.Add(new Property(PropStatusNotification, SoType.Memo.GetNetType(), SoType.Memo, new MetaData(PropStatusNotification, "Push notifications for status changes.")));
            serviceObject.Properties.Add(new Property(PropLocale, SoType.Text.GetNetType(), SoType.Text, new MetaData(PropLocale, "Locale to use for this run.")));
            serviceObject.Properties.Add(new Property(PropCurrency, SoType.Text.GetNetType(), SoType.Text, new MetaData(PropCurrency, "Currency ISO code to use for this run.")));
            serviceObject.Properties.Add(new Property(PropTimezone, SoType.Text.GetNetType(), SoType.Text, new MetaData(PropTimezone, "Time zone to use for this run.")));
            serviceObject.Properties.Add(new Property(PropSfInstanceUrl, SoType.Text.GetNetType(), SoType.Text, new MetaData(PropSfInstanceUrl, "The Salesforce.com instance url of the Salesforce session authentication.")));
            #endregion

        }

        /// <summary>
        /// Add Methods to Service Object
        /// </summary>
        /// <param name="serviceObject">Service Object of service</param>
        private void AddMethods(ServiceObject serviceObject)
        {
            // Builds one Method for each Methods entry, keyed by the entry's name.
            foreach (var m in Methods)
            {
                // Each helper switches on the method name to build the validation, parameters,
                // input properties and return properties. The three helpers that take
                // serviceObject read properties that AddProperties must already have added.
                Method method = new Method(m.Key)
                {
                    MetaData = { DisplayName = m.Value },
                    Type = MethodType.Create,
                    Validation = this.GetRequiredProperties(serviceObject, m.Key),
                    MethodParameters = this.GetMethodParameters(m.Key),
                    InputProperties = this.GetInputProperties(serviceObject, m.Key),
                    ReturnProperties = GetReturnProperties(serviceObject, m.Key),
                };

                serviceObject.Methods.Create(method);
            }
        }
        /// <summary>
        /// Get RequiredProperties for Validation
        /// </summary>
        /// <param name="serviceObject"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        private Validation GetRequiredProperties(ServiceObject serviceObject, string methodName)
        {
            // The Validation holds only this required-property list, so a method name with no case
            // requires nothing.
            RequiredProperties requiredProperties = new RequiredProperties();
            Validation validation = new Validation();

            // An unknown name falls through the switch and leaves the collection empty, and the
            // same holds in every helper below.
            switch (methodName)
            {
                case "Create":
                    // Create requires only Files.
                    requiredProperties.Add(serviceObject.Properties[PropFiles]);                
                    break;
                case "Read":
                case "Resume":
                    // Read and Resume share one case, and both require the run Id.
                    requiredProperties.Add(serviceObject.Properties[PropId]);
                    break;

            }

            validation.RequiredProperties = requiredProperties;
            return validation;
        }

        /// <summary>
        /// Get MethodParameters for Method
        /// </summary>
        /// <param name="methodName"></param>
        /// <returns></returns>
        private MethodParameters GetMethodParameters(string methodName)
        {
            MethodParameters parameters = new MethodParameters();

            switch (methodName)
            {
                // Create gets eight parameters, one for each input-only property, each with the
                // same name and type as its property.
                case "Create":
                    //Data
                    parameters.AddParameter(PropFiles, SoType.Memo, true, PropFiles);
                    parameters.AddParameter(PropOutputOptions, SoType.Memo, true, PropOutputOptions);
                    parameters.AddParameter(PropData, SoType.Memo, true, PropData);
                    parameters.AddParameter(PropStatusNotification, SoType.Memo, true, PropStatusNotification);
                    parameters.AddParameter(PropLocale, SoType.Text, true, PropLocale);
                    parameters.AddParameter(PropCurrency, SoType.Text, true, PropCurrency);
                    parameters.AddParameter(PropTimezone, SoType.Text, true, PropTimezone);
                    parameters.AddParameter(PropSfInstanceUrl, SoType.Text, true, PropSfInstanceUrl);
                    break;
                case "Read":
                case "Resume":
                    // Read and Resume take only the run Id.
                    parameters.AddParameter(PropId, SoType.Text, true, PropId);
                    break;
            }

            return parameters;
        }

        /// <summary>
        /// Get input properties for method execution
        /// </summary>
        /// <param name="svcObject"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        private InputProperties GetInputProperties(ServiceObject svcObject, string methodName)
        {
            InputProperties inputProperties = new InputProperties();

            switch (methodName)
            {
                // Create lists no input properties here, so its values are declared only as method
                // parameters; Read and Resume take Id both ways.
                case "Create":  
                    break;
                case "Read":
                case "Resume":
                    inputProperties.Add(svcObject.Properties[PropId]);
                    break;
            }

            return inputProperties;
        }

        private static ReturnProperties GetReturnProperties(ServiceObject svcObject, string methodName)
        {
            ReturnProperties returnProperties = new ReturnProperties();
            // Create returns Id, while Read and Resume return only Status; Link, Message and
            // Progress appear in no method's return list.
            switch (methodName)
            {
                case "Create":                    
                    // Create returns the run Id so the run can be read or resumed later.
                    returnProperties.Add(svcObject.Properties[PropId]);
                    break;
                case "Read":
                case "Resume":
                    returnProperties.Add(svcObject.Properties[PropStatus]);
                    break;
            }
            return returnProperties;
        }
    }
}
