/*
 * Exposes e-mail operations as a SmartObject service object that runs against either Exchange Web
 * Services or Microsoft Graph, chosen on each call by ServiceSettings.IsMSGraph. DescribeSchema
 * publishes the properties and methods to the broker. At run time Execute lets the base class
 * build the result table, fills the property maps once, then dispatches on ExecutingMethod to one
 * handler per method. Handlers read inputs from ExecutingServiceObject and call ExchangeClient or
 * MSGraphClient. They then either bind the returned items to rows through _mapper or _mgmapper, or
 * add one row holding the resulting Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using ItemSchema = Microsoft.Exchange.WebServices.Data.ItemSchema;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
	/// <summary>
	/// The generic argument ties the base class's ExecutingMethod to EmailMethod, which Execute
	/// switches on to pick a handler.
	/// </summary>
	internal class EmailServiceObject : ExchangeServiceObject<EmailServiceObject.EmailMethod>
	{
		/// <summary>
		/// Each member is passed to SoFactory.CreateMethod in DescribeSchema and has a case in
		/// Execute; a member with no case falls through the switch and returns the base table
		/// untouched.
		/// </summary>
		internal enum EmailMethod
		{
			Create,
			Load,
			List,
			Delete,
			Reply,
			Send,
			Move,
			Forward,
		}


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailServiceObject"/> class.
		/// </summary>
		/// <param name="serviceSettings">The service settings.</param>
		public EmailServiceObject(ExchangeServiceSettings serviceSettings)
			: base(serviceSettings)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Static, so one flag is shared by every instance: once any instance has run
		/// InjectPropertyMap, Execute in all instances skips it.
		/// </summary>
		private static bool _isMapPopulated;
		/// <summary>
		/// Exposes only the Exchange map; the Graph map in _mgmapper is not reachable through this
		/// property.
		/// </summary>
		internal Mapper PropertyMap => _mapper;

		/// <summary>
		/// Prepended to every property name used as a key in both maps and written into the schema
		/// metadata, so map keys have the form "eml" plus the property name.
		/// </summary>
		internal const string MapperPrefix = "eml";

		#endregion

		#region Methods

		/// <summary>
		/// Describes an entity/object's schema for the ServiceBroker.
		/// </summary>
		/// <param name="serviceInstance">The service instance that the entity is a part of.</param>
		public override void DescribeSchema(ServiceInstance serviceInstance)
		{
			// Declares every property the methods below may use; properties given an SoType become
			// memo, date, yes/no or number fields, and the rest take the factory's default type.
			ServiceObject so = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectEmail, CommonNameOf.ServiceObjectEmail, true)
											 .AddProperty(Constants.ServiceProps.PropId, CommonNameOf.PropId)
											 .AddProperty(Constants.ServiceProps.PropSubject, CommonNameOf.PropSubject)
											 .AddProperty(Constants.ServiceProps.PropBody, CommonNameOf.PropBody, SoType.Memo)
											 .AddProperty(Constants.ServiceProps.PropType, CommonNameOf.PropType)
											 .AddProperty(Constants.ServiceProps.PropTo, CommonNameOf.PropTo)
											 .AddProperty(Constants.ServiceProps.PropFrom, CommonNameOf.PropFrom)
											 .AddProperty(Constants.ServiceProps.PropCc, CommonNameOf.PropCc)
											 .AddProperty(Constants.ServiceProps.PropBcc, CommonNameOf.PropBcc)
											 .AddProperty(Constants.ServiceProps.PropReceivedOn, CommonNameOf.PropReceivedOn, SoType.DateTime)
											 .AddProperty(Constants.ServiceProps.PropSentOn, CommonNameOf.PropSentOn, SoType.DateTime)
											 .AddProperty(Constants.ServiceProps.PropCreatedOn, CommonNameOf.PropCreatedOn, SoType.DateTime)
											 .AddProperty(Constants.ServiceProps.PropContainsAttachments, CommonNameOf.PropContainsAttachments, SoType.YesNo)
											 .AddProperty(Constants.ServiceProps.PropIsRead, CommonNameOf.PropIsRead, SoType.YesNo)
											 .AddProperty(Constants.ServiceProps.PropIsDraft, CommonNameOf.PropIsDraft, SoType.YesNo)
											 .AddProperty(Constants.ServiceProps.PropSensitivity, CommonNameOf.PropSensitivity)
											 .AddProperty(Constants.ServiceProps.PropSensitivityDisplayName, CommonNameOf.PropSensitivityDisplayName)
											 .AddProperty(Constants.ServiceProps.PropImportance, CommonNameOf.PropImportance)
											 .AddProperty(Constants.ServiceProps.PropImportanceDisplayName, CommonNameOf.PropImportanceDisplayName)
											 .AddProperty(Constants.ServiceProps.PropSize, CommonNameOf.PropSize, SoType.Number)
											 .AddProperty(Constants.ServiceProps.PropFolderId, CommonNameOf.PropFolderId)
											 .AddProperty(Constants.ServiceProps.PropReplyAll, CommonNameOf.PropReplyAll, SoType.YesNo)
											 .AddProperty(Constants.ServiceProps.PropSaveAsDraft, CommonNameOf.PropSaveAsDraft, SoType.YesNo)
											 .AddProperty(Constants.ServiceProps.PropFromAddress, CommonNameOf.PropFromAddress);
			// Records the key prefix and the concrete class name in the object's metadata
			// alongside the properties.
			so.MetaData.SetValue(Constants.Attributes.MapPrefix, MapperPrefix);
			so.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(EmailServiceObject).FullName);
			// Send works on an item that already exists, such as a draft from Create, Reply or
			// Forward, so its only input is the required Id.
			var method = SoFactory.CreateMethod(EmailMethod.Send, CommonNameOf.MethodSend, MethodType.Create, string.Empty);
			so.Methods.Create(method);
			method.AddInput(Constants.ServiceProps.PropId, true);
			// No input is marked required here; CreateEmail applies its own rule that a recipient
			// or SaveAsDraft must be given.
			method = SoFactory.CreateMethod(EmailMethod.Create, CommonNameOf.MethodCreate, MethodType.Execute, string.Empty);
			so.Methods.Create(method);
			method.AddInput(Constants.ServiceProps.PropFrom)
				  .AddInput(Constants.ServiceProps.PropTo)
				  .AddInput(Constants.ServiceProps.PropSubject)
				  .AddInput(Constants.ServiceProps.PropBody)
				  .AddInput(Constants.ServiceProps.PropCc)
				  .AddInput(Constants.ServiceProps.PropBcc)
				  .AddInput(Constants.ServiceProps.PropSaveAsDraft)
				  .AddReturn(Constants.ServiceProps.PropId);
			// All List inputs are optional filters; unlike Load it returns neither Body nor the
			// To, Cc and Bcc lists.
			method = SoFactory.CreateMethod(EmailMethod.List, CommonNameOf.MethodList, MethodType.List, string.Empty);
			so.Methods.Create(method);
			method.AddInput(Constants.ServiceProps.PropFolderId)
				  .AddInput(Constants.ServiceProps.PropId)
				  .AddInput(Constants.ServiceProps.PropSubject)
				  .AddInput(Constants.ServiceProps.PropBody)
				  .AddReturn(Constants.ServiceProps.PropSubject)
				  .AddReturn(Constants.ServiceProps.PropFrom)
				  .AddReturn(Constants.ServiceProps.PropCreatedOn)
				  .AddReturn(Constants.ServiceProps.PropReceivedOn)
				  .AddReturn(Constants.ServiceProps.PropSentOn)
				  .AddReturn(Constants.ServiceProps.PropContainsAttachments)
				  .AddReturn(Constants.ServiceProps.PropIsRead)
				  .AddReturn(Constants.ServiceProps.PropIsDraft)
				  .AddReturn(Constants.ServiceProps.PropImportance)
				  .AddReturn(Constants.ServiceProps.PropImportanceDisplayName)
				  .AddReturn(Constants.ServiceProps.PropSensitivity)
				  .AddReturn(Constants.ServiceProps.PropSensitivityDisplayName)
				  .AddReturn(Constants.ServiceProps.PropSize)
				  .AddReturn(Constants.ServiceProps.PropId)
				  .AddReturn(Constants.ServiceProps.PropFromAddress);
			// Load needs the Id and returns the full property set, including body and all
			// recipient lists.
			method = SoFactory.CreateMethod(EmailMethod.Load, CommonNameOf.MethodLoad, MethodType.Read, string.Empty);
			so.Methods.Create(method);
			method.AddInput(Constants.ServiceProps.PropId, true)
				  .AddReturn(Constants.ServiceProps.PropSubject)
				  .AddReturn(Constants.ServiceProps.PropBody)
				  .AddReturn(Constants.ServiceProps.PropTo)
				  .AddReturn(Constants.ServiceProps.PropFrom)
				  .AddReturn(Constants.ServiceProps.PropCc)
				  .AddReturn(Constants.ServiceProps.PropBcc)
				  .AddReturn(Constants.ServiceProps.PropCreatedOn)
				  .AddReturn(Constants.ServiceProps.PropReceivedOn)
				  .AddReturn(Constants.ServiceProps.PropSentOn)
				  .AddReturn(Constants.ServiceProps.PropContainsAttachments)
				  .AddReturn(Constants.ServiceProps.PropIsRead)
				  .AddReturn(Constants.ServiceProps.PropIsDraft)
				  .AddReturn(Constants.ServiceProps.PropImportance)
				  .AddReturn(Constants.ServiceProps.PropImportanceDisplayName)
				  .AddReturn(Constants.ServiceProps.PropSensitivity)
				  .AddReturn(Constants.ServiceProps.PropSensitivityDisplayName)
				  .AddReturn(Constants.ServiceProps.PropSize)
				  .AddReturn(Constants.ServiceProps.PropId)
				  .AddReturn(Constants.ServiceProps.PropFromAddress);
			// Delete declares no returns, and DeleteEmail adds no rows.
			method = SoFactory.CreateMethod(EmailMethod.Delete, CommonNameOf.MethodDelete, MethodType.Delete, string.Empty);
			so.Methods.Create(method);
			method.AddInput(Constants.ServiceProps.PropId, true);
			// Body becomes the reply text; ReplyAll and SaveAsDraft are read as false when left
			// empty.
			method = SoFactory.CreateMethod(EmailMethod.Reply, CommonNameOf.MethodReply, MethodType.Execute, string.Empty);
			so.Methods.Create(method);
			method.AddInput(Constants.ServiceProps.PropId, true)
				  .AddInput(Constants.ServiceProps.PropBody)
				  .AddInput(Constants.ServiceProps.PropReplyAll)
				  .AddInput(Constants.ServiceProps.PropSaveAsDraft)
				  .AddReturn(Constants.ServiceProps.PropId);
			// Both Id and FolderId are required; the returned Id comes from the client call rather
			// than being echoed from the input.
			method = SoFactory.CreateMethod(EmailMethod.Move, CommonNameOf.MethodMove, MethodType.Create, string.Empty);
			so.Methods.Create(method);
			method.AddInput(Constants.ServiceProps.PropId, true)
				  .AddInput(Constants.ServiceProps.PropFolderId, true)
				  .AddReturn(Constants.ServiceProps.PropId);
			// Forward needs the source Id and at least a To value; Body is an optional comment.
			method = SoFactory.CreateMethod(EmailMethod.Forward, CommonNameOf.MethodForward, MethodType.Create, string.Empty);
			so.Methods.Create(method);
			method.AddInput(Constants.ServiceProps.PropId, true)
				  .AddInput(Constants.ServiceProps.PropTo, true)
				  .AddInput(Constants.ServiceProps.PropBody)
				  .AddInput(Constants.ServiceProps.PropSaveAsDraft)
				  .AddReturn(Constants.ServiceProps.PropId);
			// Registers the finished object with the service instance so the broker can see it.
			serviceInstance.ServiceObjects.Create(so);
		}

		/// <summary>
		/// Fills both maps under the same prefixed keys so both back ends feed the same return
		/// columns. Each entry pairs a key with a schema property and, where needed, a converter
		/// that turns the raw value into the column value. The Graph entries reuse the EWS schema
		/// definitions as descriptors but convert Graph types such as bodies, recipient lists,
		/// offsets and extended properties into plain values.
		/// </summary>
		internal void InjectPropertyMap()
		{
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropId, PropertyMapInfo.Create(ItemSchema.Id));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSubject, PropertyMapInfo.Create(ItemSchema.Subject));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropBody, PropertyMapInfo.Create(ItemSchema.Body));
			// Recipient lists are flattened to semicolon-separated address strings by
			// FlattenAddressCollection.
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTo, PropertyMapInfo.Create<EmailAddressCollection>(EmailMessageSchema.ToRecipients, FlattenAddressCollection));
			// From yields the sender's display name and FromAddress (further down) the address,
			// both read from the same From property; a missing sender gives an empty string.
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropFrom, PropertyMapInfo.Create<Microsoft.Exchange.WebServices.Data.EmailAddress>(EmailMessageSchema.From, address => address?.Name ?? string.Empty));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCc, PropertyMapInfo.Create<EmailAddressCollection>(EmailMessageSchema.CcRecipients, FlattenAddressCollection));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropBcc, PropertyMapInfo.Create<EmailAddressCollection>(EmailMessageSchema.BccRecipients, FlattenAddressCollection));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropReceivedOn, PropertyMapInfo.Create(ItemSchema.DateTimeReceived));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSentOn, PropertyMapInfo.Create(ItemSchema.DateTimeSent));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCreatedOn, PropertyMapInfo.Create(ItemSchema.DateTimeCreated));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropContainsAttachments, PropertyMapInfo.Create(ItemSchema.HasAttachments));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsRead, PropertyMapInfo.Create(EmailMessageSchema.IsRead));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsDraft, PropertyMapInfo.Create(ItemSchema.IsDraft));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSensitivity, PropertyMapInfo.Create(ItemSchema.Sensitivity));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropImportance, PropertyMapInfo.Create(ItemSchema.Importance));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSize, PropertyMapInfo.Create(ItemSchema.Size));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropFolderId, PropertyMapInfo.Create(ItemSchema.ParentFolderId));
			_mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropFromAddress, PropertyMapInfo.Create<Microsoft.Exchange.WebServices.Data.EmailAddress>(EmailMessageSchema.From, address => address?.Address ?? string.Empty));

			//Injecting MS Graph property maps.
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropId, PropertyMapInfo.Create(ItemSchema.Id));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSubject, PropertyMapInfo.Create(ItemSchema.Subject));
			// Graph returns the body as an object, so only its Content text is kept; a missing
			// body yields null.
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropBody, PropertyMapInfo.Create<ItemBody>(ItemSchema.Body, itemBody => itemBody?.Content));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTo, PropertyMapInfo.Create<List<Recipient>>(EmailMessageSchema.ToRecipients, FlattenMSGraphAddressCollection));
			// Unlike the Exchange entries, a missing sender here yields null rather than an empty
			// string.
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropFrom, PropertyMapInfo.Create<Recipient>(EmailMessageSchema.From, recipient => recipient?.EmailAddress?.Name));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCc, PropertyMapInfo.Create<List<Recipient>>(EmailMessageSchema.CcRecipients, FlattenMSGraphAddressCollection));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropBcc, PropertyMapInfo.Create<List<Recipient>>(EmailMessageSchema.BccRecipients, FlattenMSGraphAddressCollection));
			// The offset is dropped and the clock time is treated as UTC before conversion to the
			// server's local time; for example 10:00+00:00 on a UTC+2 server becomes 12:00.
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropReceivedOn, PropertyMapInfo.Create<DateTimeOffset?>(ItemSchema.DateTimeReceived, date => date?.DateTime.ToLocalTime()));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSentOn, PropertyMapInfo.Create<DateTimeOffset?>(ItemSchema.DateTimeSent, date => date?.DateTime.ToLocalTime()));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCreatedOn, PropertyMapInfo.Create<DateTimeOffset?>(ItemSchema.DateTimeCreated, date => date?.DateTime.ToLocalTime()));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropContainsAttachments, PropertyMapInfo.Create(ItemSchema.HasAttachments));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsRead, PropertyMapInfo.Create(EmailMessageSchema.IsRead));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsDraft, PropertyMapInfo.Create(ItemSchema.IsDraft));
			// Graph carries sensitivity and size in the message's single-value extended
			// properties, so converters pick them out of that collection instead of reading a
			// direct field.
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSensitivity, PropertyMapInfo.Create<MessageSingleValueExtendedPropertiesCollectionPage>(ItemSchema.Sensitivity, GetSensitivityFromExtendedProperties));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropImportance, PropertyMapInfo.Create(ItemSchema.Importance));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSize, PropertyMapInfo.Create<MessageSingleValueExtendedPropertiesCollectionPage>(ItemSchema.Size, GetSizeFromExtendedProperties));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropFolderId, PropertyMapInfo.Create(ItemSchema.ParentFolderId));
			_mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropFromAddress, PropertyMapInfo.Create<Recipient>(EmailMessageSchema.From, recipient => recipient?.EmailAddress?.Address));
			// Set only after both maps are filled, so the check in Execute skips injection only
			// once every entry has been added.
			_isMapPopulated = true;
		}

		/// <summary>
		/// Joins each entry's Address with ";" and no trailing separator; for example a@x and b@y
		/// give "a@x;b@y", and an empty collection gives "". Display names are not included.
		/// </summary>
		private static object FlattenAddressCollection(EmailAddressCollection emailAddressCollection)
		{
			var sb = new StringBuilder();
			foreach (var address in emailAddressCollection)
			{
				// Adds a separator before every entry except the first.
				if (sb.Length > 0)
				{
					sb.Append(";");
				}

				sb.Append(address.Address);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Same joining rule as FlattenAddressCollection, taking each recipient's
		/// EmailAddress.Address from the Graph list.
		/// </summary>
		private static object FlattenMSGraphAddressCollection(List<Recipient> recipientCollection)
		{
			var sb = new StringBuilder();
			foreach (var address in recipientCollection)
			{
				if (sb.Length > 0)
				{
					sb.Append(";");
				}

				sb.Append(address.EmailAddress.Address);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Looks up the extended property whose Id equals the given string. If its value parses as
		/// an int defined in the EWS Sensitivity enum, the enum value is returned, so both back
		/// ends yield the same type. A parsed number outside the enum comes back as the raw string.
		/// A missing collection, missing entry or unparsable value gives null.
		/// </summary>
		private static object GetSensitivityFromExtendedProperties(MessageSingleValueExtendedPropertiesCollectionPage singleValueEP)
		{
			if (singleValueEP != null)
			{
				var sensitivity = singleValueEP.FirstOrDefault(p => p.Id == "Integer 0x36");
				var sensitivityInt = -1;
				if (sensitivity != null && int.TryParse(sensitivity.Value, out sensitivityInt))
				{
					if (Enum.IsDefined(typeof(Microsoft.Exchange.WebServices.Data.Sensitivity), sensitivityInt))
					{
						return (Microsoft.Exchange.WebServices.Data.Sensitivity)sensitivityInt;
					}
					return sensitivity.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the size from the matching extended property as a long, or null when the
		/// collection or entry is missing. The value goes through long.Parse, so a non-numeric
		/// value raises an exception rather than giving null.
		/// </summary>
		private static object GetSizeFromExtendedProperties(MessageSingleValueExtendedPropertiesCollectionPage singleValueEP)
		{
			if (singleValueEP != null)
			{
				var size = singleValueEP.FirstOrDefault(p => p.Id == "Integer 0xe08");
				if (size != null)
				{
					return long.Parse(size.Value);
				}
			}
			return null;
		}

		/// <summary>
		/// The base call runs first and supplies resultTable; every handler writes into it, and it
		/// is returned even when no case matched.
		/// </summary>
		public override DataTable Execute(ServiceObject serviceObject)
		{
			var resultTable = base.Execute(serviceObject);
			// Double-checked locking: the outer test skips the lock once maps exist, and the inner
			// test stops a second thread that also saw false from adding every entry again.
			if (!_isMapPopulated)
			{
				lock (_lock)
				{
					if (!_isMapPopulated)
					{
						InjectPropertyMap();
					}
				}
			}

			// Exactly one handler runs per call, chosen by the method the broker invoked.
			switch (ExecutingMethod)
			{
				case EmailMethod.Create:
					CreateEmail(resultTable);
					break;
				case EmailMethod.Load:
					Load(resultTable);
					break;
				case EmailMethod.Delete:
					DeleteEmail();
					break;
				case EmailMethod.Send:
					SendEmail();
					break;
				case EmailMethod.List:
					ListEmails(resultTable);
					break;
				case EmailMethod.Reply:
					ReplyEmail(resultTable);
					break;
				case EmailMethod.Move:
					MoveEmail(resultTable);
					break;
				case EmailMethod.Forward:
					ForwardEmail(resultTable);
					break;
			}

			return resultTable;
		}

		/// <summary>
		/// Fetches one message by Id from the active back end and binds it to the returns of the
		/// first entry in ExecutingServiceObject.Methods using the matching mapper.
		/// </summary>
		private void Load(DataTable resultTable)
		{
			var strId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId);
			if (ServiceSettings.IsMSGraph)
			{
				var message = MSGraphClient.GetEmail(strId);
				_mgmapper.BindObjectToReturns(resultTable, ExecutingServiceObject.Methods[0], message);
			}
			else
			{
				var message = ExchangeClient.GetEmail(strId);
				_mapper.BindObjectToReturns(resultTable, ExecutingServiceObject.Methods[0], message);
			}
		}

		/// <summary>
		/// Sends an existing item by Id and adds no row, so the call returns an empty table.
		/// </summary>
		private void SendEmail()
		{
			var strId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId);
			if (ServiceSettings.IsMSGraph)
			{
				MSGraphClient.SendEmail(strId);
			}
			else
			{
				ExchangeClient.SendEmail(strId);
			}
		}

		/// <summary>
		/// From, To and SaveAsDraft are read with false as the second argument; SaveAsDraft
		/// therefore defaults to false, meaning the message is sent unless a draft is asked for.
		/// </summary>
		private void CreateEmail(DataTable resultTable)
		{
			var from = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropFrom, false);
			var to = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTo, false);
			var subject = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropSubject);
			var body = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBody);
			var bcc = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBcc);
			var cc = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropCc);
			var saveAsDraft = ExecutingServiceObject.GetValue<bool>(Constants.ServiceProps.PropSaveAsDraft, false);
			// A message with no To, Cc or Bcc text may only be kept as a draft. For example, To
			// "", Cc null, Bcc "  " and SaveAsDraft false throws; the same inputs with SaveAsDraft
			// true create a draft with no recipients.
			if (string.IsNullOrWhiteSpace(to) && string.IsNullOrWhiteSpace(cc) && string.IsNullOrWhiteSpace(bcc) && !saveAsDraft)
			{
				throw new Common.BrokerException(string.Format(Resources.ExceptionMessage.CreateEmailWithoutRecipients, CommonNameOf.PropSaveAsDraft));
			}
			string strId;
			// The message is created first and sent by its new Id only when it is not a draft; the
			// Id is returned either way.
			if (ServiceSettings.IsMSGraph)
			{
				strId = MSGraphClient.CreateEmail(to, subject, body, cc, bcc, from);
				if (!saveAsDraft)
				{
					MSGraphClient.SendEmail(strId);
				}
			}
			else
			{
				strId = ExchangeClient.CreateEmail(to, subject, body, cc, bcc, from);
				if (!saveAsDraft)
				{
					ExchangeClient.SendEmail(strId);
				}
			}
			// One row carrying the created Id is the method's only result.
			var row = resultTable.NewRow();
			row.SetValue(Constants.ServiceProps.PropId, strId);
			resultTable.Rows.Add(row);
		}

		/// <summary>
		/// Id is read as required, and nothing is written to the result table.
		/// </summary>
		private void DeleteEmail()
		{
			var strId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
			if (ServiceSettings.IsMSGraph)
			{
				MSGraphClient.DeleteEmail(strId);
			}
			else
			{
				ExchangeClient.DeleteEmail(strId);
			}
		}

		private void ListEmails(DataTable resultTable)
		{
			// Falls back to a page size of 1 when no settings exist; the size caps how many items
			// one call returns.
			var pageSize = ServiceSettings != null ? ServiceSettings.PageSize : 1;
			var folderId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropFolderId);
			var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId);
			var subject = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropSubject);
			var body = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBody);
			if (ServiceSettings.IsMSGraph)
			{
				Collection<OutlookItem> result;
				// On Graph a non-blank Id wins outright and returns that single message. Otherwise
				// body and subject drive a search across the mailbox, or within FolderId when one
				// is given.
				if (!string.IsNullOrWhiteSpace(id))
				{
					result = new Collection<OutlookItem> { MSGraphClient.GetEmail(id) };
				}
				else if (string.IsNullOrWhiteSpace(folderId))
				{
					result = MSGraphClient.GetEmailItems(body, subject, pageSize);
				}
				else
				{
					result = MSGraphClient.GetEmailItems(folderId, body, subject, pageSize);
				}
				_mgmapper.BindObjectsToReturns(resultTable, ExecutingServiceObject.Methods[0], result);
			}
			else
			{
				// Asks for first-class properties, newest received first, limited to pageSize
				// items.
				var view = new ItemView(pageSize)
				{
					PropertySet = new PropertySet(BasePropertySet.FirstClassProperties)
				};
				view.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Descending);
				Collection<Item> result;
				// The mapper builds search filters from the method's filled inputs; they are
				// combined with AND, and an empty collection is passed on when there are none.
				var filters = _mapper.GetInputFilters(ExecutingServiceObject.Methods[0]);
				var filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
				if (filters != null && filters.Any())
				{
					foreach (var sf in filters)
					{
						filter.Add(sf);
					}
				}

				// The Id shortcut applies only when subject and body are both blank; with either
				// filled, the filtered search runs instead and the Id is left to the mapper's
				// filters.
				if (!string.IsNullOrWhiteSpace(id) && string.IsNullOrWhiteSpace(subject) && string.IsNullOrWhiteSpace(body))
				{
					result = new Collection<Item> { ExchangeClient.GetEmail(id) };
				}
				else if (string.IsNullOrWhiteSpace(folderId))
				{
					result = ExchangeClient.GetEmailItems(filter, view);
				}
				else
				{
					result = ExchangeClient.GetEmailItems(folderId, filter, view);
				}

				// Each returned item becomes one row through the Exchange map.
				_mapper.BindObjectsToReturns(resultTable, ExecutingServiceObject.Methods[0], result);
			}
		}

		/// <summary>
		/// Body is the reply comment; a reply is created from the source Id, then sent unless
		/// SaveAsDraft is true, and the new item's Id is returned.
		/// </summary>
		private void ReplyEmail(DataTable resultTable)
		{
			var itemId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
			var comment = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBody);
			var replyAll = ExecutingServiceObject.GetValue<bool>(Constants.ServiceProps.PropReplyAll, false);
			var saveAsDraft = ExecutingServiceObject.GetValue<bool>(Constants.ServiceProps.PropSaveAsDraft, false);
			string strId;
			if (ServiceSettings.IsMSGraph)
			{
				strId = MSGraphClient.CreateReplyEmail(itemId, comment, replyAll);
				if (!saveAsDraft)
				{
					MSGraphClient.SendEmail(strId);
				}
			}
			else
			{
				strId = ExchangeClient.CreateReplyEmail(itemId, comment, replyAll);
				if (!saveAsDraft)
				{
					ExchangeClient.SendEmail(strId);
				}
			}
			var row = resultTable.NewRow();
			row.SetValue(Constants.ServiceProps.PropId, strId);
			resultTable.Rows.Add(row);
		}

		/// <summary>
		/// Both inputs are required; the row holds the Id the client reports after the move, not
		/// the input Id.
		/// </summary>
		private void MoveEmail(DataTable resultTable)
		{
			var itemId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
			var folderId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropFolderId, true);
			string strId;
			if (ServiceSettings.IsMSGraph)
			{
				strId = MSGraphClient.MoveEmail(itemId, folderId);
			}
			else
			{
				strId = ExchangeClient.MoveEmail(itemId, folderId);
			}
			var row = resultTable.NewRow();
			row.SetValue(Constants.ServiceProps.PropId, strId);
			resultTable.Rows.Add(row);
		}

		/// <summary>
		/// Creates a forward of the source item to the To value with an optional comment, sends it
		/// unless SaveAsDraft is true, and returns the forward's Id in one row.
		/// </summary>
		private void ForwardEmail(DataTable resultTable)
		{
			var itemId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
			var toRecipients = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTo, true);
			var comment = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBody);
			var saveAsDraft = ExecutingServiceObject.GetValue<bool>(Constants.ServiceProps.PropSaveAsDraft, false);
			string strId;
			if (ServiceSettings.IsMSGraph)
			{
				strId = MSGraphClient.CreateForwardEmail(itemId, toRecipients, comment);
				if (!saveAsDraft)
				{
					MSGraphClient.SendEmail(strId);
				}
			}
			else
			{
				strId = ExchangeClient.CreateForwardEmail(itemId, toRecipients, comment);
				if (!saveAsDraft)
				{
					ExchangeClient.SendEmail(strId);
				}
			}
			var row = resultTable.NewRow();
			row.SetValue(Constants.ServiceProps.PropId, strId);
			resultTable.Rows.Add(row);
		}

		#endregion
	}
}
