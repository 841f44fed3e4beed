/*
 * Base for feature-settings service objects, with method dispatch done through an enum. Execute
 * takes the first method on the incoming object and parses its name case-insensitively into
 * TMethod. It stores that value and the object for derived classes, then returns the object's
 * properties as a result table. Derived classes override Execute, call this version first, then
 * branch on ExecutingMethod.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using ExceptionMessage = SourceCode.SmartObjects.Services.FeatureSettings.Resources.ExceptionMessage;

namespace SourceCode.SmartObjects.Services.FeatureSettings.ServiceObjects
{
    [SuppressMessage("ReSharper", "UnusedMemberInSuper.Global", Justification = "May be used in the future")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "That's how class is initiated")]
    internal abstract class FeatureSettingsServiceObject<TMethod> : IExecute<FeatureSettingsSettings>,
        IDescribeSchema<FeatureSettingsSettings> where TMethod : struct
    {
        internal TMethod ExecutingMethod { get; private set; }

        protected ServiceObject ExecutingServiceObject { get; private set; }

        public abstract void DescribeSchema(ServiceInstance serviceInstance);

        public FeatureSettingsSettings ServiceSettings { get; set; }

        public virtual DataTable Execute(ServiceObject serviceObject)
        {
            Requires.NotNull(serviceObject, nameof(serviceObject));
            // The object is stored before the name is parsed, so it stays set even when parsing
            // throws.
            ExecutingServiceObject = serviceObject;
            // Only the first method on the object is considered.
            string methodName = serviceObject.Methods[0].Name;
            // A name that fails to parse raises a BrokerException naming both the object and the
            // method, formatted with the invariant culture.
            if (!Enum.TryParse<TMethod>(methodName, true, out var methodEnum))
            {
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture,
                    ExceptionMessage.MethodNotFoundException, serviceObject.Name, methodName));
            }
            ExecutingMethod = methodEnum;
            serviceObject.Properties.InitResultTable();
            return serviceObject.Properties.ToTable();
        }
    }
}
