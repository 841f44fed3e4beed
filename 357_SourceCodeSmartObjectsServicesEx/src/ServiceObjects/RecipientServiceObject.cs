/*
 * Exposes email recipients as a service object with List, Add and Remove methods, each working on
 * the message identified by PropEmailId. DescribeSchema declares the properties and each method's
 * inputs and returns. Execute prepares the result table through the base class and then dispatches
 * on ExecutingMethod. Every operation reads its inputs from ExecutingServiceObject and calls
 * either MSGraphClient or ExchangeClient, chosen by ServiceSettings.IsMSGraph. Only List fills the
 * returned table; Add and Remove return it as the base class produced it.
 */
using Res = SourceCode.SmartObjects.Services.Exchange.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.Common.Extensions;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Exchange.Extensions;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Exchange.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    internal class RecipientServiceObject : ExchangeServiceObject<RecipientServiceObject.RecipientMethod>
    {
        /// <summary>
        /// The numeric values are passed to SoFactory.CreateMethod in DescribeSchema and are the
        /// cases Execute switches on through ExecutingMethod.
        /// </summary>
        internal enum RecipientMethod : int
        {
            List = 0,

            Add = 1,

            Remove = 2,
        }

        public RecipientServiceObject(ExchangeServiceSettings serviceSettings)
            : base(serviceSettings)
        {
        }

        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            ServiceObject recipientServiceObject = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectEmailRecipient, Res.CommonNameOf.ServiceObjectEmailRecipient, true)
                .AddProperty(Constants.ServiceProps.PropName, Res.CommonNameOf.PropName, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropEmailAddress, Res.CommonNameOf.PropEmailAddress, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropRecipientType, Res.CommonNameOf.PropRecipientType, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropRecipientTypeDisplayName, Res.CommonNameOf.PropRecipientTypeDisplayName, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropEmailId, Res.CommonNameOf.PropEmailId, SoType.Text, string.Empty);

            recipientServiceObject.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(RecipientServiceObject).FullName);

            Method listMethod = SoFactory.CreateMethod(RecipientMethod.List, Res.CommonNameOf.MethodList, MethodType.List, string.Empty);
            recipientServiceObject.Methods.Create(listMethod);
            listMethod
                .AddReturn(Constants.ServiceProps.PropName)
                .AddReturn(Constants.ServiceProps.PropEmailAddress)
                .AddReturn(Constants.ServiceProps.PropRecipientType)
                .AddReturn(Constants.ServiceProps.PropRecipientTypeDisplayName)
                .AddInput(Constants.ServiceProps.PropEmailId, true);

            // Only the message id and the address list are required. A missing recipient type
            // falls back to To in Add, and names are optional.
            Method addMethod = SoFactory.CreateMethod(RecipientMethod.Add, Res.CommonNameOf.MethodAdd, MethodType.Create, string.Empty);
            recipientServiceObject.Methods.Create(addMethod);
            addMethod
                .AddInput(Constants.ServiceProps.PropEmailId, true)
                .AddInput(Constants.ServiceProps.PropEmailAddress, true)
                .AddInput(Constants.ServiceProps.PropRecipientType, false)
                .AddInput(Constants.ServiceProps.PropName, false);

            // The recipient type is optional here. Without a usable type, Remove calls the client
            // overload that takes no type.
            Method removeMethod = SoFactory.CreateMethod(RecipientMethod.Remove, Res.CommonNameOf.MethodRemove, MethodType.Create, string.Empty);
            recipientServiceObject.Methods.Create(removeMethod);
            removeMethod
                .AddInput(Constants.ServiceProps.PropEmailId, true)
                .AddInput(Constants.ServiceProps.PropEmailAddress, true)
                .AddInput(Constants.ServiceProps.PropRecipientType, false);

            serviceInstance.ServiceObjects.Create(recipientServiceObject);
        }

        public override DataTable Execute(ServiceObject serviceObject)
        {
            DataTable dataTable = base.Execute(serviceObject);

            // An ExecutingMethod value with no matching case does nothing and returns the table
            // unchanged.
            switch (ExecutingMethod)
            {
                case RecipientMethod.List:
                    List(dataTable);
                    break;

                case RecipientMethod.Add:
                    Add();
                    break;

                case RecipientMethod.Remove:
                    Remove();
                    break;
            }

            return dataTable;
        }

        /// <summary>
        /// Fetches the message's recipients from the active backend and writes one row per
        /// recipient.
        /// </summary>
        private void List(DataTable resultTable)
        {
            string emailId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropEmailId, true);
            List<SourceCode.SmartObjects.Services.Exchange.Client.Recipient> recipient = null;

            if (ServiceSettings.IsMSGraph)
            {
                recipient = MSGraphClient.GetRecipient(emailId);
            }
            else
            {
                recipient = ExchangeClient.GetRecipient(emailId);
            }
            
            foreach (var recipients in recipient)
            {
                DataRow row = resultTable.NewRow();
                row.SetValue(Constants.ServiceProps.PropName, recipients.Name);
                row.SetValue(Constants.ServiceProps.PropEmailAddress, recipients.Address);
                row.SetValue(Constants.ServiceProps.PropRecipientType, recipients.Type);
                // The type display name comes from _enumDescriptionHelper, while the raw type is
                // stored alongside it in PropRecipientType.
                row.SetValue(Constants.ServiceProps.PropRecipientTypeDisplayName, _enumDescriptionHelper.GetDescription(recipients.Type));

                resultTable.Rows.Add(row);
            }
        }

        private void Add()
        {
            string emailId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropEmailId, true);
            string emailAddress = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropEmailAddress, true);
            string name = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropName);
            string recipientType = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropRecipientType);

            // PropEmailAddress may hold several addresses. SplitToValidEmails turns it into an
            // array of valid addresses.
            var addresses = emailAddress?.SplitToValidEmails();
            // A non-null address string that yields no valid address is rejected with a message
            // naming the PropEmailAddress property.
            if (addresses != null && addresses.Length == 0)
            {
                throw new BrokerException(string.Format(Res.ExceptionMessage.RequiredEmailFormat, Constants.ServiceProps.PropEmailAddress));
            }

            // Names are separated by semicolons, and empty entries are dropped. This removal
            // shifts later names toward earlier addresses.
            string[] names = name?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            // A blank or unparsable type defaults to To. For example, "Cc" parses to Cc, while
            // "xyz" or an empty value gives To.
            if (string.IsNullOrWhiteSpace(recipientType) || !EnumHelper<RecipientType>.TryParse(recipientType, true, out RecipientType RecipientType))
            {
                RecipientType = RecipientType.To;
            }

            Client.Recipient[] recipients = new Client.Recipient[addresses.Length];
            int index = 0;
            while (index < addresses.Length)
            {
                Client.Recipient recipient = new Client.Recipient(addresses[index], RecipientType);

                // Names pair with addresses by position. When names is null, the lifted comparison
                // is false and no name is set. For example, addresses "a@x;b@x" with name "Ann"
                // give a recipient a@x named Ann and a recipient b@x with no name.
                if (index < names?.Length)
                {
                    recipient.Name = names[index];
                }

                recipients[index] = recipient;

                index += 1;
            }
            // The whole array is sent in one call to whichever backend is configured.
            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.AddRecipients(emailId, recipients);
            }
            else
            {
                ExchangeClient.AddRecipients(emailId, recipients);
            }
        }

        private void Remove()
        {
            string emailId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropEmailId, true);
            string emailAddress = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropEmailAddress, true);
            string recipientType = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropRecipientType);

            // The type narrows the removal only when it parses. Otherwise the address is removed
            // through the overload without a type.
            if (string.IsNullOrWhiteSpace(recipientType) || !EnumHelper<RecipientType>.TryParse(recipientType, true, out RecipientType rType))
            {
                if (ServiceSettings.IsMSGraph)
                {
                    MSGraphClient.RemoveRecipient(emailId, emailAddress);
                }
                else
                {
                    ExchangeClient.RemoveRecipient(emailId, emailAddress);
                }
            }
            else
            {
                if (ServiceSettings.IsMSGraph)
                {
                    MSGraphClient.RemoveRecipient(emailId, emailAddress, rType);
                }
                else
                {
                    ExchangeClient.RemoveRecipient(emailId, emailAddress, rType);
                }
            }
        }

    }
}
