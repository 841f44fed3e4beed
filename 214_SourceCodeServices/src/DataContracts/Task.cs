using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;
using SourceCode.Services.Configuration;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Workflow.Client;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// A task in CALRELIO.
	/// </summary>
	[XmlRoot(ElementName = "Task", Namespace = "http://schemas.k2.com/task/d1")]
	[DataContract(Name = "Task", Namespace = "http://schemas.k2.com/task/d1")]
	public class Task : IConvertible<SyndicationItem>
	{
		/// <summary>
		/// Gets or sets the name of the process.
		/// </summary>
		/// <value>The name of the process.</value>
		[XmlElement(ElementName = "ProcessName", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "ProcessName")]
		public string ProcessName { get; set; }

		/// <summary>
		/// Gets or sets the start date.
		/// </summary>
		/// <value>The start date.</value>
		[XmlElement(ElementName = "StartDate", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "StartDate")]
		public DateTime StartDate { get; set; }

		/// <summary>
		/// Gets or sets the full name of the process.
		/// </summary>
		/// <value>The full name of the process.</value>
		[XmlElement(ElementName = "ProcessFullName", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "ProcessFullName")]
		public string ProcessFullName { get; set; }

		/// <summary>
		/// Gets or sets the process folio.
		/// </summary>
		/// <value>The process folio.</value>
		[XmlElement(ElementName = "ProcessFolio", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "ProcessFolio")]
		public string ProcessFolio { get; set; }

		/// <summary>
		/// Gets or sets the name of the activity.
		/// </summary>
		/// <value>The name of the activity.</value>
		[XmlElement(ElementName = "ActivityName", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "ActivityName")]
		public string ActivityName { get; set; }

		/// <summary>
		/// Gets or sets the priority.
		/// </summary>
		/// <value>The priority.</value>
		[XmlElement(ElementName = "Priority", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "Priority")]
		public int Priority { get; set; }

		/// <summary>
		/// Gets or sets the serial number.
		/// </summary>
		/// <value>The serial number.</value>
		[XmlAttribute(AttributeName = "SerialNumber")]
		[DataMember(Name = "SerialNumber")]
		public string SerialNumber { get; set; }

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
		[XmlElement(ElementName = "Status", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "Status")]
		public string Status { get; set; }

		/// <summary>
		/// Gets or sets the originator.
		/// </summary>
		/// <value>The originator.</value>
		[XmlElement(ElementName = "Originator", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "Originator")]
		public string Originator { get; set; }

		/// <summary>
		/// Gets or sets the data.
		/// </summary>
		/// <value>The data.</value>
		[XmlElement(ElementName = "Data", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "Data")]
		public string Data { get; set; }

		/// <summary>
		/// Gets or sets the actions.
		/// </summary>
		/// <value>The actions.</value>
		[XmlElement(ElementName = "Action", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "Actions")]
		public ActionCollection Actions { get; set; }

		/// <summary>
		/// Gets or sets the input data fields.
		/// </summary>
		/// <value>The input data fields.</value>
		[XmlElement(ElementName = "ProcessDataField", Namespace = "http://schemas.k2.com/process/d1")]
		[DataMember(Name = "ProcessDataFields")]
		public DataFieldCollection ProcessDataFields { get; set; }

		/// <summary>
		/// Gets or sets the input XML fields.
		/// </summary>
		/// <value>The input XML fields.</value>
		[XmlElement(ElementName = "ProcessXmlField", Namespace = "http://schemas.k2.com/process/d1")]
		[DataMember(Name = "ProcessXmlFields")]
		public XmlFieldCollection ProcessXmlFields { get; set; }

		/// <summary>
		/// Gets or sets the output data fields.
		/// </summary>
		/// <value>The output data fields.</value>
		[XmlElement(ElementName = "ActivityDataField", Namespace = "http://schemas.k2.com/process/d1")]
		[DataMember(Name = "ActivityDataFields")]
		public DataFieldCollection ActivityDataFields { get; set; }

		/// <summary>
		/// Gets or sets the output XML fields.
		/// </summary>
		/// <value>The output XML fields.</value>
		[XmlElement(ElementName = "ActivityXmlField", Namespace = "http://schemas.k2.com/process/d1")]
		[DataMember(Name = "ActivityXmlFields")]
		public XmlFieldCollection ActivityXmlFields { get; set; }
		
		/// <summary>
		/// Gets/sets the originator's email address.
		/// </summary>
		/// <value>The email.</value>
		[XmlElement(ElementName = "OriginatorEmail", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "OriginatorEmail")]
		public string OriginatorEmail { get; set; }

		/// <summary>
		/// Gets/sets the originator display name.
		/// </summary>
		/// <value>The name of the display.</value>
		[XmlElement(ElementName = "OriginatorDisplayName", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "OriginatorDisplayName")]
		public string OriginatorDisplayName { get; set; }

		/// <summary>
		/// Gets/sets the view-flow url
		/// </summary>
		/// <value>The flow url</value>
		[XmlElement(ElementName = "ViewFlowUrl", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "ViewFlowUrl")]
		public string ViewFlowUrl { get; set; }

		/// <summary>
		/// Gets/sets the task instructions
		/// </summary>
		/// <value>Instructions</value>
		[XmlElement(ElementName = "Instruction", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "Instruction")]
		public string Instruction { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Task" /> class.
		/// </summary> 
		public Task()
		{
			// -1 marks "priority not supplied"; ToApi leaves the process priority untouched for
			// this value, so -1 itself can never be written.
			this.Priority = -1;
		}
		
		/// <summary>
		/// Froms the API.
		/// </summary>
		/// <param name="api">The API.</param>
		/// <returns>Task.</returns>
		public static Task FromApi(SourceCode.Workflow.Client.WorklistItem api)
		{
			Task result = new Task();
			// Each field set is included only when the query option asks for it, falling back to
			// the configured inclusion default when the option is absent.
			if (ODataContext.Current.GetOptionalBoolean("actDataField", ServicesConfigurationSection.Current.Inclusions.ActivityDataFields))
			{
				result.ActivityDataFields = DataFieldCollection.FromApi(api.ActivityInstanceDestination.DataFields);
			}

			if (ODataContext.Current.GetOptionalBoolean("actXmlField", ServicesConfigurationSection.Current.Inclusions.ActivityXmlFields))
			{
				result.ActivityXmlFields = XmlFieldCollection.FromApi(api.ActivityInstanceDestination.XmlFields);
			}

			if (ODataContext.Current.GetOptionalBoolean("piDataField", ServicesConfigurationSection.Current.Inclusions.ProcessDataFields))
			{
				result.ProcessDataFields = DataFieldCollection.FromApi(api.ProcessInstance.DataFields);
			}

			if (ODataContext.Current.GetOptionalBoolean("piXmlField", ServicesConfigurationSection.Current.Inclusions.ProcessXmlFields))
			{
				result.ProcessXmlFields = XmlFieldCollection.FromApi(api.ProcessInstance.XmlFields);
			}

			result.ActivityName = api.ActivityInstanceDestination.Name;
			result.Data = api.Data;
			// The originator is guarded against null, yet the lines around it dereference
			// ProcessInstance unguarded, so a null ProcessInstance still throws elsewhere.
			if (api.ProcessInstance != null && api.ProcessInstance.Originator != null)
			{
				result.Originator = api.ProcessInstance.Originator.FQN;
			}

			result.Priority = api.ProcessInstance.Priority;
			result.ProcessFolio = api.ProcessInstance.Folio;
			result.ProcessName = api.ProcessInstance.Name;
			result.ProcessFullName = api.ProcessInstance.FullName;
			result.SerialNumber = api.SerialNumber;
			result.Status = api.Status.ToString();
			// Stored as UTC so the value does not depend on the server's time zone.
			result.StartDate = api.EventInstance.StartDate.ToUniversalTime();
			// Actions are always mapped, unlike the field sets, which depend on inclusion options.
			result.Actions = ActionCollection.FromApi(api.Actions);
			result.ViewFlowUrl = api.ProcessInstance.ViewFlow;
			result.Instruction = api.InstructionField;

			return result;
		}

		/// <summary>
		/// Froms the API.
		/// </summary>
		/// <param name="api">The API.</param>
		/// <param name="urm">The urm.</param>
		/// <returns>Task.</returns>
		public static Task FromApi(SourceCode.Workflow.Client.WorklistItem api, UserRoleManagerServer urm)
		{
			// Builds the task first, so the originator set from the process instance is what the
			// user lookup uses.
			Task result = Task.FromApi(api);

			result.AddUserInformation(urm);

			return result;
		}
		
		/// <summary>
		/// To the API.
		/// </summary>
		/// <param name="worklistItem">The worklist item.</param>
		internal void ToApi(SourceCode.Workflow.Client.WorklistItem worklistItem)
		{
			// Only supplied values are written back: -1 priority and null or empty folio leave the
			// server values unchanged, so a folio cannot be cleared through this call.
			if (this.Priority != -1)
			{
				worklistItem.ProcessInstance.Priority = this.Priority;
			}

			if (!String.IsNullOrEmpty(this.ProcessFolio))
			{
				worklistItem.ProcessInstance.Folio = this.ProcessFolio;
			}

			// A null field collection means "not sent" and leaves those fields alone; the
			// collection's ToApi throws if a named field does not exist on the item.
			if (this.ActivityDataFields != null)
			{
				this.ActivityDataFields.ToApi(worklistItem.ActivityInstanceDestination.DataFields);
			}

			if (this.ActivityXmlFields != null)
			{
				this.ActivityXmlFields.ToApi(worklistItem.ActivityInstanceDestination.XmlFields);
			}

			if (this.ProcessDataFields != null)
			{
				this.ProcessDataFields.ToApi(worklistItem.ProcessInstance.DataFields);
			}

			if (this.ProcessXmlFields != null)
			{
				this.ProcessXmlFields.ToApi(worklistItem.ProcessInstance.XmlFields);
			}
		}

		/// <summary>
		/// Adds the user information.
		/// </summary>
		/// <param name="urm">The urm.</param>
		public void AddUserInformation(UserRoleManagerServer urm)
		{
			if (!String.IsNullOrEmpty(this.Originator))
			{
				// The originator FQN is the lookup key; when no user is found the email and
				// display name keep whatever values they had.
				var targetUser = urm.GetUser(this.Originator, null);
				if (targetUser != null)
				{
					// Read extended fields.
					object email;
					((IDictionary<string, object>)targetUser.Properties).TryGetValue("Email", out email);

					object displayName;
					((IDictionary<string, object>)targetUser.Properties).TryGetValue("DisplayName", out displayName);

					// Missing properties give null, and other values are stored as their ToString
					// text.
					this.OriginatorDisplayName = displayName == null ? null : displayName.ToString();
					this.OriginatorEmail = email == null ? null : email.ToString();
				}
			}
			else
			{
				// Normalizes a null originator to an empty string and clears the derived fields so
				// none are left stale.
				this.Originator = "";
				this.OriginatorDisplayName = this.OriginatorEmail = null;
			}
		}

		/// <summary>
		/// Converts the current instance of <see cref="Task"/> into a new instance.
		/// </summary>
		/// <param name="targetObject">The target object to convert into.</param>
		public void ConvertInto(ref SyndicationItem targetObject)
		{
			targetObject.Title = new TextSyndicationContent(this.ProcessFolio);
			// The serial number is the feed item ID, so it should be unique per task in a feed.
			targetObject.Id = this.SerialNumber;
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
			// StartDate is UTC from FromApi; a DateTime of unspecified kind is read as local when
			// converted to DateTimeOffset.
			targetObject.PublishDate = this.StartDate;
			// Produces e.g. "PO-17 (Purchasing\Approve\Manager Review)", with a single backslash
			// between process and activity.
			targetObject.Summary = new TextSyndicationContent(string.Format("{0} ({1}\\{2})", this.ProcessFolio, this.ProcessFullName, this.ActivityName));
		}
	}
}
