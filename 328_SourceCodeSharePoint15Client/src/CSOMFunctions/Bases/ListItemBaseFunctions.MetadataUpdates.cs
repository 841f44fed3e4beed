using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using SourceCode.SharePoint15.Client.Extensions.System;
using SourceCode.SharePoint15.Client.Properties;
using SourceCode.SharePoint15.Client.Shared;
using Taxonomy = Microsoft.SharePoint.Client.Taxonomy;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
	/// <summary>
	///   Refer base class
	/// </summary>
	public partial class ListItemBaseFunctions : ListBaseFunctions
	{
		/// <summary>
		/// Update the Metadata Fields
		/// </summary>
		/// <param name="clientExecutionPlanContext"></param>
		public void UpdateMetadataFields(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			ListItem listItem = planData.ListItem;
			List parentList = planData.List;
			var metadataFields = (IList<RuntimeField>) planData.Fields;
			var clientExecutionPlan = (ClientExecutionPlanContext) clientExecutionPlanContext;

			// Reset the taxonomy field values, SharePoint will give us the default value in the new version
			foreach (var taxonomyField in metadataFields ?? Enumerable.Empty<RuntimeField>())
			{
				if (taxonomyField.TypeAsString != null &&
				    (taxonomyField.TypeAsString.Equals("TaxonomyFieldType") ||
				     taxonomyField.TypeAsString.Equals("TaxonomyFieldTypeMulti")))
				{
					listItem[taxonomyField.InternalName] = null;
				}
			}

			Microsoft.SharePoint.Client.ContentType contentType = null;

			// A content type in the plan data both sets the item's content type and restricts the
			// field loop to that content type's fields.
			if (clientExecutionPlan.PropertyExistsInPlanData("ContentType"))
			{
				contentType = planData.ContentType;
				listItem["ContentTypeId"] = contentType.Id;
			}

			// With no metadata fields, only the taxonomy reset and the content type change are
			// applied.
			if (metadataFields == null || !metadataFields.Any())
			{
				return;
			}

			// resolve the content type given as a field value
			Microsoft.SharePoint.Client.ContentType cType = null;
			var contentTypeFields = metadataFields.Where(rtf => rtf.InternalName.Equals("ContentType"));
			if (contentTypeFields.Any())
			{
				cType = GetContentType(listItem.ParentList, contentTypeFields.First().Value.ToString());
			}

			#region Mobile App Support

			RuntimeField mobileAppLinkObject = null;
			List<RuntimeField> mobileAppLinkObjects = metadataFields.Where(rtf => rtf.InternalName.Equals("LinkFilename")).ToList();
			if (mobileAppLinkObjects.Any())
			{
				mobileAppLinkObject = mobileAppLinkObjects.First();
				listItem["FileLeafRef"] = mobileAppLinkObject.Value;
			}
			// K2_Int_NewName is applied after LinkFilename and so wins when both are present; the
			// NewName plan property is used only when neither K2_Int_NewName is present.
			List<RuntimeField> file_input = metadataFields.Where(rtf => rtf.InternalName.Equals("K2_Int_NewName")).ToList();
			if (file_input.Any())
			{
				listItem["FileLeafRef"] = file_input.First().Value;
			}

			// Update FileLeafRef property if NewName property exists
			if (file_input.Count <= 0 && clientExecutionPlan.PropertyExistsInPlanData("NewName"))
			{
				// A missing or unreadable NewName leaves the file name unchanged.
				try
				{
					dynamic fileName = clientExecutionPlanContext.PlanData.NewName;

					listItem["FileLeafRef"] = fileName;
				}
				catch
				{
				}
			}

			#endregion

			UpdateFieldValue(clientExecutionPlanContext, listItem, metadataFields,
				contentType == null ? parentList.Fields : contentType.Fields, cType,
				contentType);
		}

		/// <summary>
		/// The moderation status is the numeric value of the approval type; the change is saved and
		/// sent to the server straight away with ExecuteQuery.
		/// </summary>
		internal void ApproveContent(ListItem listItem, string approverComments, ContentApprovalTypes type)
		{
			listItem["_ModerationStatus"] = (int) type;
			listItem["_ModerationComments"] = approverComments;
			listItem.Update();
			Context.ClientContext.ExecuteQuery();
		}

		/// <summary>
		/// This overload has no plan context, so anything that reads the plan context, such as
		/// taxonomy or recurrence, receives null.
		/// </summary>
		private void UpdateFieldValue(ListItem listItem, IList<RuntimeField> metadataFields, IEnumerable<Field> fields,
			Microsoft.SharePoint.Client.ContentType cType, Microsoft.SharePoint.Client.ContentType contentType)
		{
			UpdateFieldValue((IClientExecutionPlanContext) null, listItem, metadataFields, fields, cType, contentType);
		}

		private void UpdateFieldValue(IClientExecutionPlanContext clientExecutionPlanContext, ListItem listItem,
			IList<RuntimeField> metadataFields,
			IEnumerable<Field> fields, Microsoft.SharePoint.Client.ContentType cType, Microsoft.SharePoint.Client.ContentType contentType)
		{
			// fAllDayEvent is read first so that every date and recurrence assignment in this call
			// sees the same all-day setting.
			var isAllDayEvent = false;
			RuntimeField allDayField;
			if ((allDayField =
				metadataFields.FirstOrDefault(item => item.InternalName.Equals("fAllDayEvent"))) != null)
			{
				isAllDayEvent = allDayField.Value.ToString().CastToBool();
			}

			// User values are resolved before the field loop and keyed by internal name; a
			// repeated internal name among the user fields makes Add throw.
			var userFields = new Dictionary<string, List<FieldUserValue>>();

			// loop over each user field
			foreach (var userField in
				metadataFields.Where(item => item.TypeAsString != null &&
				                             (item.TypeAsString.Equals("User") ||
				                              item.TypeAsString.Equals("UserMulti"))))
			{
				// cast value as FieldUserValue
				var fieldUserValue = userField.Value as FieldUserValue;

				// if field user value not null then add to the list
				if (fieldUserValue != null)
				{
					userFields.Add(userField.InternalName, new List<FieldUserValue>
					{
						fieldUserValue
					});
				}
				else if (userField.Value != null && userField.Value.GetType() == typeof(FieldUserValue[]))
				{
					userFields.Add(userField.InternalName, new List<FieldUserValue>((FieldUserValue[])userField.Value));
				}
				else
				{
					// split the value by semicolon
					string[] fieldValues = userField.Value?.ToString().Split(new[]
					{
						';'
					}, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];

					// create a new list with size of the fieldvalues, to avoid size issue, this can save memory allocation cost
					var ensuredUserValues = new List<FieldUserValue>(fieldValues.Length);

					// if the content type is provided then
					// as a provided content type means a document library
					// in document library user field should only contains name of the user so doesn't require to
					// use LookIdPair, but rather just need to use the value assignment
					// for all other list type LookIdPair values should be used
					if (contentType != null)
					{
						//0x0101 programming approval, add look id pair
						if (contentType.Id.StringValue.StartsWith("0x0101"))
						{
							// loop over each field value and assing a user value using guard method
							foreach (string fieldValue in fieldValues)
							{
								FieldUserValue value= GetFieldUserValueById(clientExecutionPlanContext, fieldValue);
								ensuredUserValues.Add(value);
							}
						}
						else
						{
							// also for else condition users have to be
							// added using assignment
							ensuredUserValues.AddRange(fieldValues.Select(fieldValue =>
								new FieldUserValue
								{
									LookupId = GetUserId(fieldValue)
								}));
						}
					}
					else
					{
						// if the content type is not defined or not provided
						// it indicates the current item is not a document library
						// so use the look id pair which is not avaialble on document library content types
						try
						{
							// current item doesn't support document library content types
							// so user values have to be populated with look id pair
							if (listItem.ContentType.Id.StringValue.StartsWith("0x0101"))
							{
								// loop over the field values to add user value logs upon field values
								foreach (string fieldValue in fieldValues)
								{
									FieldUserValue value = GetFieldUserValueById(clientExecutionPlanContext, fieldValue);
									ensuredUserValues.Add(value);
								}
							}
							else
							{
								// in this case, the current item is not a doucment library
								// but doesn't support document library content types either
								// so it is just a normal list
								// so do the setting using the assignment
								ensuredUserValues.AddRange(fieldValues.Select(fieldValue =>
									new FieldUserValue
									{
										LookupId = GetUserId(fieldValue)
									}));
							}
						}
						catch
						{
							ensuredUserValues.AddRange(fieldValues.Select(fieldValue =>
								new FieldUserValue
								{
									LookupId = GetUserId(fieldValue)
								}));
						}
					}

					userFields.Add(userField.InternalName, ensuredUserValues);
				}
			}

			// loop over the fields of the list or content type
			foreach (Field field in fields)
			{
				// skip read only fields and hidden fields other than the recurrence data
				if (field.ReadOnlyField || (field.Hidden && !field.InternalName.Equals("RecurrenceData")))
				{
					continue;
				}

				// skip the hidden taxonomy catch all field
				if (field.Hidden && field.StaticName.Equals("TaxCatchAll"))
				{
					continue;
				}

				// get items equivalent to the field
				List<RuntimeField> currentFields =
					metadataFields.Where(rtf => rtf.InternalName.Equals(field.InternalName)).ToList();

				// An input with no matching field is allowed only for StartDate and TaskDueDate,
				// which take EventDate and DueDate respectively; every other field without input
				// is left unchanged.
				if (currentFields.Count.Equals(0))
				{
					RuntimeField fallbackField;
					if (field.InternalName.Equals("StartDate", StringComparison.OrdinalIgnoreCase))
					{
						// field is the start date, but value is not sent
						// hence use the event date
						fallbackField = metadataFields.FirstOrDefault(mtf => mtf.InternalName.Equals("EventDate"));
					}
					else if (field.InternalName.Equals("TaskDueDate", StringComparison.OrdinalIgnoreCase))
					{
						// field is the task due date, but value is not sent
						// hence use the due date
						fallbackField = metadataFields.FirstOrDefault(mtf => mtf.InternalName.Equals("DueDate"));
					}
					else
					{
						continue;
					}

					if (fallbackField == null)
					{
						continue;
					}
					currentFields.Add(fallbackField);
				}

				// get the first field
				RuntimeField currentField = currentFields.First();

				// if content type is defined
				// and if the current field is content type itself
				// set the listItem content type to given type
				if (cType != null && currentField.InternalName.Equals("ContentType"))
				{
					listItem["ContentTypeId"] = cType.Id;
				}
				else
				{
					// assign the field value to list item
					AssignFieldValue(clientExecutionPlanContext, listItem, currentField, isAllDayEvent, userFields);
				}
			}
		}

		// ReSharper disable once SuggestBaseTypeForParameter
		private void AssignFieldValue(IClientExecutionPlanContext clientExecutionPlanContext, ListItem listItem,
			RuntimeField inputField, bool allDayEvent,
			Dictionary<string, List<FieldUserValue>> userFieldDetails)
		{
			// This is required to avoid unnecessary conversion of FIELD_TYPE to string in every case
			var type = inputField.TypeAsString;

			// The switch uses the input's declared type, not the type of the list field.
			switch (type)
			{
				case "Boolean":
					AssignBooleanValue(listItem, inputField);
					break;
				case "DateTime":
					AssignDateTimeValue(listItem, inputField, allDayEvent);
					break;
				case "BusinessData":
					AssignBusinessDataValue(listItem, inputField);
					break;
				case "Lookup":
					AssignLookupFieldType(listItem, inputField);
					break;
				case "LookupMulti":
					AssignLookupFieldTypeMulti(listItem, inputField);
					break;
				case "TaxonomyFieldType":
					AssignTaxonomyFieldType(clientExecutionPlanContext, listItem, inputField);
					break;
				case "TaxonomyFieldTypeMulti":
					AssignTaxonomyFieldTypeMulti(clientExecutionPlanContext, listItem, inputField);
					break;
				case "User":
				case "UserMulti":
					// Every User and UserMulti input was added to this dictionary in
					// UpdateFieldValue, so the lookup always finds its key there.
					listItem[inputField.InternalName] = userFieldDetails[inputField.InternalName].ToArray();
					break;
				case "MultiChoice":
					if (inputField.Value != null)
					{
						string[] value = null;

						if (inputField.Value is string[])
						{
							value = (string[])inputField.Value;
						}
						else
						{
							value = inputField.Value.ToString()
								.Split(new[]
								{
									';'
								});
						}

						// The marker text in each entry becomes a semicolon again after splitting,
						// so choices that contain a semicolon survive the split on ';'.
						for (int i = 0; i < value.Length; i++)
						{
							string s = value[i];
							if (s.Contains("Ow=="))
							{
								value[i] = s.Replace("Ow==", ";");
							}
						}
						listItem[inputField.InternalName] = value;
					}
					break;
				case "AllDayEvent":
					AssignAllDayEvent(listItem, inputField);
					break;
				case "Recurrence":
					// An empty value turns recurrence off.
					if (!string.IsNullOrEmpty(inputField.Value?.ToString()))
						listItem["fRecurrence"] = inputField.Value.ToString().CastToBool();
					else
						listItem["fRecurrence"] = false;
					break;
				default:
					// RecurrenceData reaches the default branch because its declared type is not
					// one of the cases above.
					if (inputField.InternalName.Equals("RecurrenceData"))
					{
						AssignRecurrence(listItem, inputField, allDayEvent, clientExecutionPlanContext);
						break;
					}
					// assign the value
					listItem[inputField.InternalName] = inputField.Value;
					break;
			}
		}

		private static void AssignAllDayEvent(ListItem listItem, RuntimeField inputField)
		{
			bool booleanValue = inputField.Value.ToString().CastToBool();
			listItem[inputField.InternalName] = booleanValue;

			// re assing the dates so if all day event is true need to update the date itself (date only)
			if (listItem.FieldValues.ContainsKey("EventDate"))
			{
				listItem["EventDate"] = listItem["EventDate"];
			}

			if (listItem.FieldValues.ContainsKey("StartDate"))
			{
				listItem["StartDate"] = listItem["StartDate"];
			}

			if (listItem.FieldValues.ContainsKey("EndDate"))
			{
				listItem["EndDate"] = listItem["EndDate"];
			}
		}

		private static void AssignRecurrence(ListItem listItem, RuntimeField inputField, bool allDayEvent, IClientExecutionPlanContext clientExecutionPlanContext)
		{
			// fRecurrence must already be on the item, so the "Recurrence" field has to be
			// assigned before RecurrenceData in the field loop; when the value does not parse as a
			// boolean, recurrence is treated as disabled.
			bool.TryParse(listItem["fRecurrence"].ToString(), out bool isFRecurrenceEnabled);

			bool isRecurrenceDataAvailableInInput = !string.IsNullOrEmpty(inputField.Value?.ToString());
			// assign field value for
			// RecurrenceData
			// note: bug fix CALRELIO - 2824
			// When `fRecurrence is false` and passing Recurrence DataXML recurrences will be saved in SharePoint.
			// To avoid this inconsistency, when `fRecurrence` false, also the RecurrenceData will not be assigned.
			if (isFRecurrenceEnabled && isRecurrenceDataAvailableInInput)
			{
				try
				{
					var isWindowEndAdded = false;

					var recurrenceData = XElement.Parse(inputField.Value.ToString());

					// The end date's time of day is carried into every computed end date below, so
					// recurrence processing cannot start without it.
					if (listItem["EndDate"] == null)
					{
						throw new ArgumentNullException(Resources.error_InvalidRecurrenceEndDate);
					}

					DateTime customEndDateTime;

					if (!DateTime.TryParse(listItem["EndDate"].ToString(), out customEndDateTime))
					{
						throw new ArgumentNullException(Resources.error_InvalidRecurrenceEndDate);
					}
					// Compare RecurrenceData wtih End date
					var windowEnd = recurrenceData.Descendants("windowEnd").FirstOrDefault();
					if (windowEnd != null)
					{
						isWindowEndAdded = true;
						if (!string.IsNullOrEmpty(windowEnd.Value))
						{
							DateTime recurrenceEndDate;
							if (DateTime.TryParse(windowEnd.Value, out recurrenceEndDate))
							{
								// only year, month and day of the recurrence end is required, and rest
								// should be matching with End Date 
								var finalEndDate = new DateTime(recurrenceEndDate.Year, recurrenceEndDate.Month, recurrenceEndDate.Day,
									customEndDateTime.Hour, customEndDateTime.Minute, customEndDateTime.Second, DateTimeKind.Unspecified);
								// set the calendar end date to the custom end date given by CALRELIO SmartObject
								listItem["EndDate"] = finalEndDate;

								// get the recurrence data and add the end date
								var finalRecurrenceDate = ReplaceRecurrenceDataEndDate(finalEndDate, inputField.Value.ToString());

								// reset the recurrence data on the list item from custom end date
								inputField.Value = finalRecurrenceDate;
							}
							else
							{
								throw new InvalidDataException(string.Format(Resources.error_InvalidRecurrenceException, "Window End"));
							}
						}
					}

					// if the window end which defines the end time of a recurring event does not exist
					// then
					// To resolve the Daylight Saving Time issue for appointment end Date,
					// the end date should be generated for the appointment event. 
					//Pick the RecurrenceData elemenent called `repeatInstances`
					if (!isWindowEndAdded)
					{
						// if the repeat instances is specified
						// just the recurrence data end date should be taken
						// since start date already knowns
						if (recurrenceData.Descendants("repeatInstances").FirstOrDefault() != null)
						{
							XElement xElement = recurrenceData.Descendants("rule").FirstOrDefault();


							if (xElement != null)
							{
								var action = DateTimeFunctions.GetCalenaderEventStartDate(listItem);
								DateTime finalEndDate = CalculateEndDateByOccurences(action, xElement);

								var finalizedEndDate = new DateTime(finalEndDate.Year, finalEndDate.Month,
									finalEndDate.Day, customEndDateTime.Hour,
									customEndDateTime.Minute, customEndDateTime.Second, DateTimeKind.Unspecified);

								listItem["EndDate"] = finalizedEndDate;
								isWindowEndAdded = true;
							}
						}
					}

					// A rule with neither windowEnd nor repeatInstances gets an end date 229
					// months after EventDate, or after StartDate when EventDate is absent, keeping
					// EndDate's time of day.
					if (!isWindowEndAdded)
					{
						// set the end date depending on isAllDayEvent
						// try to use the event date or start date and add 229 months
						DateTime calculatedEndDateTime;
						if (listItem.FieldValues.ContainsKey("EventDate"))
						{
							if (
								DateTime.TryParse(listItem["EventDate"].ToString(),
									out calculatedEndDateTime))
							{
								// add 229 months
								calculatedEndDateTime = calculatedEndDateTime.AddMonths(229);
								// tag the time as the given end date's time
								calculatedEndDateTime = new DateTime(calculatedEndDateTime.Year, calculatedEndDateTime.Month, calculatedEndDateTime.Day, customEndDateTime.Hour, customEndDateTime.Minute, customEndDateTime.Second, DateTimeKind.Unspecified);
								// set the date
								listItem["EndDate"] = calculatedEndDateTime;
							}
						}
						else if (listItem.FieldValues.ContainsKey("StartDate"))
						{
							if (
								DateTime.TryParse(listItem["StartDate"].ToString(),
									out calculatedEndDateTime))
							{
								// add 229 months
								calculatedEndDateTime = calculatedEndDateTime.AddMonths(229);
								// tag the time as the given end date's time
								calculatedEndDateTime = new DateTime(calculatedEndDateTime.Year, calculatedEndDateTime.Month, calculatedEndDateTime.Day, customEndDateTime.Hour, customEndDateTime.Minute, customEndDateTime.Second, DateTimeKind.Unspecified);
								// set the date
								listItem["EndDate"] = calculatedEndDateTime;
							}
						}

					}

					// must set timezone, when reccurance data is used
					if (allDayEvent)
					{
						// for all day event both xml tz and tz id should be 0
						listItem["TimeZone"] = 0;
						listItem["XMLTZone"] =
							"<timeZoneRule><standardBias>0</standardBias><additionalDaylightBias>0</additionalDaylightBias></timeZoneRule>";
					}
					else
					{
						// get the time zone id from sharepoint web
						int timeZoneId =
							clientExecutionPlanContext.Context.ClientContext.Web.RegionalSettings.TimeZone.Id;
						// get a calendar event start date
						DateTime calenderEventStartDate = DateTimeFunctions.GetCalenaderEventStartDate(listItem);
						listItem["TimeZone"] = timeZoneId;
						listItem["XMLTZone"] =
							new XmlTZoneGenerator(timeZoneId).GetXmlTZone(calenderEventStartDate);
					}
					listItem[inputField.InternalName] = inputField.Value;
					// Event Type (0 = Single event, 1 = Recurring event, 4 = Exception to recurring event).
					listItem["EventType"] = 1;
					// Tag the latest UID forcibly, else UID remains same when timing altered
					listItem["UID"] = Guid.NewGuid();
				}
				catch
				{
					if (inputField.Value.ToString().Contains("~"))
					{
						string[] seriesAndInstance = inputField.Value.ToString().Split("~".ToCharArray(),
							StringSplitOptions.RemoveEmptyEntries);
						listItem[inputField.InternalName] = seriesAndInstance[0];
						// assign recurrence exception
						if (seriesAndInstance[1].Contains("."))
						{
							// parent/master series item ID
							string[] occurrenceItemID = seriesAndInstance[1].Split(".".ToCharArray(),
								StringSplitOptions.RemoveEmptyEntries);
							// The instance part is split on '.', the third segment becomes
							// RecurrenceID with "t" turned into a space and "z" removed, and the
							// first segment is the master series item id.
							listItem["RecurrenceID"] =
								occurrenceItemID[2].ToLower(CultureInfo.InvariantCulture)
									.Replace("t", " ")
									.Replace("z", string.Empty);
							listItem["MasterSeriesItemID"] = occurrenceItemID[0];
							// Event Type (0 = Single event, 1 = Recurring event, 4 = Exception to recurring event).
							listItem["EventType"] = 4;
							// An exception item reuses the UID of the parent series item taken
							// from the plan data's ForeignListItem.
							var parentSeriesItem = clientExecutionPlanContext.PlanData.ForeignListItem as ListItem;
							listItem["UID"] = parentSeriesItem.FieldValues["UID"];
							listItem[inputField.InternalName] = "Recurrence Exception Set By CALRELIO Service";
						}
					}
				}
			}
			else
			{
				// RecurrenceData given while recurrence is off clears fRecurrence, so the item is
				// saved as a single event and the XML is never written.
				if (isRecurrenceDataAvailableInInput)
				{
					listItem["fRecurrence"] = false;
				}
			}
		}
	}
}
