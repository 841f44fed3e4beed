/*
 * Exposes time zones as a smart object with a List method and a Load method. DescribeSchema
 * registers the object, its four text properties and the two methods. Execute takes its result
 * table from the base Execute, then switches on ExecutingMethod. List and Load each choose the
 * Microsoft Graph client or the Exchange client from ServiceSettings.IsMSGraph. Every TimeZoneInfo
 * they get back goes through Bind, which appends one row per zone to that shared table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    /// <summary>
    /// This class is responsible for executing TimeZoneServiceObject's methods.
    /// </summary>
    internal class TimeZoneServiceObject : ExchangeServiceObject<TimeZoneServiceObject.TimeZoneMethod>
    {
        public TimeZoneServiceObject(ExchangeServiceSettings serviceSettings)
            : base(serviceSettings)
        { }

        #region DescribeSchema

        /// <summary>
        /// Returns the definitions for TimeZoneMethod methods.
        /// </summary>
        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            // The UTC offset property is declared as text, even though Bind supplies it a TimeSpan
            // taken from BaseUtcOffset.
            ServiceObject serviceObject = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectTimeZone, Resources.CommonNameOf.ServiceObjectTimeZone, true)
                                           .AddProperty(Constants.ServiceProps.PropId, Resources.CommonNameOf.PropId, SoType.Text)
                                           .AddProperty(Constants.ServiceProps.PropName, Resources.CommonNameOf.PropName, SoType.Text)
                                           .AddProperty(Constants.ServiceProps.PropDisplayName, Resources.CommonNameOf.PropDisplayName, SoType.Text)
                                           .AddProperty(Constants.ServiceProps.PropUtcOffset, Resources.CommonNameOf.PropUtcOffset, SoType.Text);

            // Add Attributes
            serviceObject.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(TimeZoneServiceObject).FullName);

            // Add the List Method
            Method methodList = SoFactory.CreateMethod(TimeZoneMethod.List, Resources.CommonNameOf.MethodList, MethodType.List)
                                 .AddReturn(Constants.ServiceProps.PropId).AddReturn(Constants.ServiceProps.PropName).AddReturn(Constants.ServiceProps.PropDisplayName).AddReturn(Constants.ServiceProps.PropUtcOffset);
            serviceObject.Methods.Create(methodList);

            // Add the Load Method
            Method methodLoad = SoFactory.CreateMethod(TimeZoneMethod.Load, Resources.CommonNameOf.MethodLoad, MethodType.Read)
                                 .AddInput(Constants.ServiceProps.PropId, true)
                                 .AddReturn(Constants.ServiceProps.PropName).AddReturn(Constants.ServiceProps.PropDisplayName).AddReturn(Constants.ServiceProps.PropUtcOffset);
            // Unlike List, Load takes Id as its input rather than returning it, so a Load row
            // carries Name, DisplayName and UtcOffset for the requested zone.
            serviceObject.Methods.Create(methodLoad);

            serviceInstance.ServiceObjects.Create(serviceObject);
        }
        #endregion

        #region Execute
        public override DataTable Execute(ServiceObject serviceObject)
        {
            // The table returned by the base Execute is the one List and Load append rows to, and
            // it is returned as is.
            DataTable resultTable = base.Execute(serviceObject);

            switch (this.ExecutingMethod)
            {
                case TimeZoneMethod.List:
                    this.List(resultTable);
                    break;
                case TimeZoneMethod.Load:
                    this.Load(resultTable);
                    break;
                default:
                    // The message is formatted with the name of the object's first method, not the
                    // name of the method that was requested.
                    throw new BrokerException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.ExceptionMessage.MethodNotFoundException, serviceObject.Name, serviceObject.Methods[0].Name));
            }

            return resultTable;
        }
        #endregion

        #region Helper Methods

        private void List(DataTable resultTable)
        {
            // A null collection from either client leaves the table empty instead of raising an
            // error.
            var timeZones = this.ServiceSettings.IsMSGraph ? MSGraphClient.GetTimeZones() : ExchangeClient.GetTimeZones();
            if (timeZones == null)
                return;

            foreach (TimeZoneInfo timeZoneInfo in timeZones)
                Bind(resultTable, timeZoneInfo);
        }

        private void Load(DataTable resultTable)
        {
            string id = this.ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);

            // Only these three time zone exceptions are turned into BrokerException with a
            // resource message, and the not-found message includes the requested id. Any other
            // exception propagates unchanged.
            try
            {
                TimeZoneInfo timeZoneInfo = this.ServiceSettings.IsMSGraph ? MSGraphClient.GetTimeZone(id) : ExchangeClient.GetTimeZone(id);
                Bind(resultTable, timeZoneInfo);
            }
            catch (TimeZoneNotFoundException)
            {
                throw new BrokerException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.ExceptionMessage.TimeZoneNotFoundException, id));
            }
            catch (System.Security.SecurityException)
            {
                throw new BrokerException(Resources.ExceptionMessage.TimeZoneSecurityException);
            }
            catch (InvalidTimeZoneException)
            {
                throw new BrokerException(Resources.ExceptionMessage.TimeZoneInvalidTimeZoneException);
            }
        }

        /// <summary>
        /// Bind writes one row per zone. Name comes from StandardName, and the offset is
        /// BaseUtcOffset, which ignores daylight saving. For example, a zone five and a half hours
        /// ahead of UTC stores 05:30:00 all year.
        /// </summary>
        private static void Bind(DataTable resultTable, TimeZoneInfo timeZoneInfo)
        {
            var row = resultTable.NewRow();
            row.SetValue(Constants.ServiceProps.PropId, timeZoneInfo.Id);
            row.SetValue(Constants.ServiceProps.PropName, timeZoneInfo.StandardName);
            row.SetValue(Constants.ServiceProps.PropDisplayName, timeZoneInfo.DisplayName);
            row.SetValue(Constants.ServiceProps.PropUtcOffset, timeZoneInfo.BaseUtcOffset);
            resultTable.Rows.Add(row);
        }
        #endregion

        #region Methods Enum

        /// <summary>
        /// Each member is used twice: by DescribeSchema to create a schema method and by the switch
        /// in Execute. A new member needs both, or a call to it reaches the default case and
        /// throws.
        /// </summary>
        internal enum TimeZoneMethod
        {
            List,
            Load
        }
        #endregion
    }
}
