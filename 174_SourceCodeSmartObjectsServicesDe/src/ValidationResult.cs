/*
 * Exposes the validation results of a named deployment session as a service object with two list
 * methods. DescribeSchema registers the properties and methods, and Execute routes a call by its
 * method name. Each handler reads its inputs from the service object's properties and opens its
 * own manager and session through Session.OpenSession, disposing both before it returns. GetList
 * produces one row per validation result. LoadValidationResultDetails takes one result, identified
 * by the SourceId and Type that GetList reports, and expands it into its reference information.
 * Each handler passes its table back through broker.ServicePackage.ResultTable.
 */
using SourceCode.Deployment.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Deployment
{
	/// <summary>
	/// Represents a validation result. Known as <see cref="SourceCode.ComponentModel.ValidationResults"/> deep down inside Atlas methods and management .dll's
	/// </summary>
	internal static class ValidationResult
	{
		/// <summary>
		/// The name of the ValidationResult service object
		/// </summary>
		public const string Name = "ValidationResult";
		public const string SmartObjectType = Name;
		
		/// <summary>
		/// Defines the methods available
		/// </summary>
		private enum ValidationResultMethods
		{
			/// <summary>
			/// Execute maps incoming method names back onto these members with a case-insensitive
			/// parse, so renaming a member stops calls that use the old name from matching.
			/// </summary>
			GetList,
			LoadValidationResultDetails
		}

		/// <summary>
		/// Describes the ValidationResult object
		/// </summary>
		public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
		{
			// Both methods need the session name, because every request reopens the session by
			// that name.
			var inputList = new[]
			{
				PropertyNames.SessionName,
			};

			var listReturnList = new[]
			{
                PropertyNames.Id,
                PropertyNames.ImagePath,
				PropertyNames.Type,
				PropertyNames.ItemType,
				PropertyNames.ErrorItemName,
                PropertyNames.Message,
				PropertyNames.SourceId,
				PropertyNames.ItemImagePath,
            };

			// The columns of each detail row returned by LoadValidationResultDetails.
			var loadValidationResultDetailsReturnList = new[]
			{
				PropertyNames.ValidationDetailName,
				PropertyNames.ValidationDetailType,
				PropertyNames.ValidationDetailMessage,
				PropertyNames.ValidationDetailImageURL
			};

			// Every property of both methods is declared on this one object, and each method takes
			// its inputs and returns from that shared set. LoadValidationResultDetails declares
			// three required inputs: the session name, plus the source id and type that identify
			// one result.
			var validationObject = new ServiceObjectBuilder<ValidationResultMethods>(Name, null, null)
				.WithServiceType(ValidationResult.Name)
				.WithProperty(PropertyNames.SessionName, SoType.Text)
				.WithProperty(PropertyNames.Id, SoType.Number)
				.WithProperty(PropertyNames.ImagePath, SoType.Text)
				.WithProperty(PropertyNames.Type, SoType.Text)
				.WithProperty(PropertyNames.ItemType, SoType.Text)
				.WithProperty(PropertyNames.ErrorItemName, SoType.Text)
				.WithProperty(PropertyNames.Message, SoType.Text)
				.WithProperty(PropertyNames.SourceId, SoType.Text)
				.WithProperty(PropertyNames.ItemImagePath, SoType.Text)
				.WithProperty(PropertyNames.ValidationDetailName, SoType.Text)
				.WithProperty(PropertyNames.ValidationDetailType, SoType.Text)
				.WithProperty(PropertyNames.ValidationDetailMessage, SoType.Text)
				.WithProperty(PropertyNames.ValidationDetailImageURL, SoType.Text)
				.WithMethodBuilder(ValidationResultMethods.GetList, MethodType.List)
					.WithInput(required: true, properties: inputList)
					.WithReturn(listReturnList)
					.EndMethod()
				.WithMethodBuilder(ValidationResultMethods.LoadValidationResultDetails, MethodType.List)
					.WithInput(required: true, properties: new[] { PropertyNames.SessionName })
					.WithInput(required: true, properties: new[] { PropertyNames.SourceId })
					.WithInput(required: true, properties: new[] { PropertyNames.Type })
					.WithReturn(loadValidationResultDetailsReturnList)
					.EndMethod();

			validationObject.Service.Version = string.Empty;

			// Registers the built object with the service instance so that calls to it can be
			// routed to Execute.
			serviceInstance.ServiceObjects.Create(validationObject.Service);
		}

		/// <summary>
		/// Route the requests to the specific method
		/// </summary>
		public static void Execute(DeploymentService broker, string method)
		{
			// ignoreCase is true, so "getlist" selects GetList. A numeric string also parses, so
			// "0" selects GetList, while a number outside the members matches no case and nothing
			// runs. Any other name raises NotImplementedException naming this object and the
			// method.
			if (!Enum.TryParse(method, true, out ValidationResultMethods selectedMethod))
			{
				throw new NotImplementedException(string.Format(Resources.MethodNotSupportedError, ValidationResult.Name, method));
			}

            switch (selectedMethod)
			{
				case ValidationResultMethods.GetList:

					GetList(broker);
					break;
				case ValidationResultMethods.LoadValidationResultDetails:

					LoadValidationResultDetails(broker);
					break;
			}
		}

		/// <summary>
		/// Gets information about validation results for a session
		/// </summary>
		private static void GetList(DeploymentService broker)
		{
			var methodType = ValidationResultMethods.GetList.ToString();
			var methods = broker.Service.ServiceObjects[ValidationResult.Name].Methods;

			var sessionName = broker.Service.ServiceObjects[ValidationResult.Name].Properties[PropertyNames.SessionName].Value as string;

			// Columns use the same names as the service properties.
			var resultTable = new DataTable();
			resultTable.Columns.Add(PropertyNames.ImagePath);
			resultTable.Columns.Add(PropertyNames.Type);
			resultTable.Columns.Add(PropertyNames.ItemType);
			resultTable.Columns.Add(PropertyNames.ErrorItemName);
			resultTable.Columns.Add(PropertyNames.Message);
			resultTable.Columns.Add(PropertyNames.SourceId);
			resultTable.Columns.Add(PropertyNames.ItemImagePath);

			// throwError is true, so a missing session raises InvalidOperationException instead of
			// producing an empty table. The session is opened with the model and its validation
			// results loaded.
			using (var manager = broker.GetManagerInstance())
			using (var session = Session.OpenSession(manager, sessionName, true))
			{
				// Adds one row per validation result, in the order the session lists them.
				foreach (var res in session.ValidationResults)
				{
					var r = resultTable.NewRow();
					var type = res.Type;
					var owner = res.SourceOwner;

					// When a result has no owner but its source is a member reference whose target
					// is an ITypedItem, that target stands in as the owner. Otherwise the owner
					// stays as it was and is passed on to the ItemType and ImagePath helpers.
					if (res.SourceOwner == null && res.Source is SourceCode.ComponentModel.MemberRefBase && ((SourceCode.ComponentModel.MemberRefBase)res.Source).Target != null && ((SourceCode.ComponentModel.MemberRefBase)res.Source).Target is SourceCode.ComponentModel.ITypedItem)
						owner = (SourceCode.ComponentModel.ITypedItem)((SourceCode.ComponentModel.MemberRefBase)res.Source).Target;

					// The first image depends on the message type, while the item image depends on
					// the owner.
					r[PropertyNames.ImagePath] = ImagePath.GetMessageTypePath(type);
					r[PropertyNames.Type] = res.Type;
					r[PropertyNames.ItemType] = ItemType.GetItemType(owner);
					r[PropertyNames.ErrorItemName] = ItemType.GetDisplayName(owner);
					r[PropertyNames.Message] = res.Message;
					// LoadValidationResultDetails parses this SourceId with uint.Parse and pairs
					// it with Type to find this result again.
					r[PropertyNames.SourceId] = res.Source.Id;
					r[PropertyNames.ItemImagePath] = ImagePath.GetImagePath(owner);
					resultTable.Rows.Add(r);
				}
			}

			broker.ServicePackage.ResultTable = resultTable;
		}

		/// <summary>
		/// Gets the details of a specific validation result from the reference information of the session.
		/// If no reference information is found, the single clicked result is returned.
		/// </summary>
		private static void LoadValidationResultDetails(DeploymentService broker)
		{
			var methodType = ValidationResultMethods.LoadValidationResultDetails.ToString();
			var methods = broker.Service.ServiceObjects[ValidationResult.Name].Methods;
			// All three inputs below are read from this one service object.
			var serviceObject = broker.Service.ServiceObjects[ValidationResult.Name];

			// A missing session name fails at ToString before any session is opened.
			var sessionName = serviceObject.Properties[PropertyNames.SessionName].Value.ToString();
			// The source id must be a non-negative integer that fits in a uint. For example, "12"
			// parses, but "-1" or "abc" throws.
			var inputSourceId = uint.Parse(serviceObject.Properties[PropertyNames.SourceId].Value.ToString());
			// Enum.Parse here is case-sensitive, so the type must match a ValidationResultType
			// name exactly, for example "Unknown", or be its numeric value.
			var type = (SourceCode.ComponentModel.ValidationResultType)Enum.Parse(typeof(SourceCode.ComponentModel.ValidationResultType), serviceObject.Properties[PropertyNames.Type].Value.ToString());

			var resultTable = new DataTable();
			resultTable.Columns.Add(PropertyNames.ValidationDetailName);
			resultTable.Columns.Add(PropertyNames.ValidationDetailType);
			resultTable.Columns.Add(PropertyNames.ValidationDetailMessage);
			resultTable.Columns.Add(PropertyNames.ValidationDetailImageURL);

			using (var manager = broker.GetManagerInstance())
			using (var session = Session.OpenSession(manager, sessionName, true))
			{
				// When several results share the same source id and type, the first one is used.
				var message = session.ValidationResults.Where(x => x.Source.Id == inputSourceId && x.Type == type).FirstOrDefault();
				// Asks the session for the reference information of the chosen result.
				var refInfo = (SourceCode.ComponentModel.ValidationResults)session.GetReferenceInfo(SourceCode.ComponentModel.QueryValidationOptions.Create(message));

				// If the error type is "Unknown", we do not have any details so we need to create a resultTable with the single row values for the clicked error
				if (type == SourceCode.ComponentModel.ValidationResultType.Unknown || refInfo.Count == 0)
				{
					// This branch is also taken when the type is known but the reference
					// information is empty. The single row is built from the chosen result's own
					// source and message.
					var r = resultTable.NewRow();
					r[PropertyNames.ValidationDetailName] = ItemType.GetDisplayName(message.Source);
					r[PropertyNames.ValidationDetailType] = ItemType.GetItemType(message.Source);
					r[PropertyNames.ValidationDetailMessage] = message.Message;
					r[PropertyNames.ValidationDetailImageURL] = ImagePath.GetImagePath(message.Source);
					resultTable.Rows.Add(r);
				}
				else
				{
					// Adds one row per referenced result, built from that item's own source, so
					// the row count equals refInfo.Count.
					foreach (SourceCode.ComponentModel.ValidationResult item in refInfo)
					{
						var r = resultTable.NewRow();
						r[PropertyNames.ValidationDetailName] = ItemType.GetDisplayName(item.Source);
						r[PropertyNames.ValidationDetailType] = ItemType.GetItemType(item.Source);
						r[PropertyNames.ValidationDetailMessage] = item.Message;
						r[PropertyNames.ValidationDetailImageURL] = ImagePath.GetImagePath(item.Source);
						resultTable.Rows.Add(r);
					}
				}
			}

			// Hands the detail rows back to the caller.
			broker.ServicePackage.ResultTable = resultTable;
		}

		/// <summary>
		/// Holds constants for property names defined for this service object
		/// </summary>
		private static class PropertyNames
		{
			/// <summary>
			/// These names serve both as the registered property names and as the DataTable column
			/// names, so a result column lines up with its property only while the two stay equal.
			/// </summary>
			public const string Id = "Id";
			public const string Type = "Type";
			public const string ImagePath = "ImagePath";
			public const string SessionName = "SessionName";
			public const string ItemType = "ItemType";
			public const string ErrorItemName = "ErrorItemName";
			public const string Message = "Message";
			public const string SourceId = "SourceId";
			public const string ItemImagePath = "ItemImagePath";
			public const string ValidationDetailName = "ValidationDetailName";
			public const string ValidationDetailType = "ValidationDetailType";
			public const string ValidationDetailMessage = "ValidationDetailMessage";
			public const string ValidationDetailImageURL = "ValidationDetailImageURL";
		}
	}
}
