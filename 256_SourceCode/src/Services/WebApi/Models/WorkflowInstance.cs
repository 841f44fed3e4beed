using System;
using System.Xml.Serialization;
using SourceCode.Client.Workflow;
using System.Runtime.Serialization;

namespace SourceCode.Services.WebApi.Models
{
	/// <summary>
	///  Represents a WorkflowInstance that is configured in CALRELIO.
	/// </summary>
	[XmlRoot(ElementName = "WorkflowInstance", Namespace = Namespaces.Process), DataContract(Name = "WorkflowInstance", Namespace = Namespaces.Process)]
	public class WorkflowInstance
	{
		/// <summary>Gets or sets the data fields.</summary>
		/// <value>The data fields.</value>
		[XmlElement(ElementName = "DataFields", Namespace = Namespaces.WorklistItem), DataMember(Name = "DataFields")]
		public DataFieldCollection DataFields { get; set; }

		/// <summary>Gets or sets the xml fields.</summary>
		/// <value>The xml fields.</value>
		[XmlElement(ElementName = "XmlFields", Namespace = Namespaces.WorklistItem), DataMember(Name = "XmlFields")]
		public XmlFieldCollection XmlFields { get; set; }

		/// <summary>Gets or sets the name of the process.</summary>
		/// <value>The name of the process.</value>
		[XmlElement(ElementName = "Name", Namespace = Namespaces.Process), DataMember(Name = "Name")]
		public string Name { get; set; }

		/// <summary>Gets or sets the full name of the process.</summary>
		/// <value>The full name of the process.</value>
		[XmlElement(ElementName = "FullName", Namespace = Namespaces.Process), DataMember(Name = "FullName")]
		public string FullName { get; set; }

		/// <summary>Gets or sets the description.</summary>
		/// <value>The description.</value>
		[XmlElement(ElementName = "Description", Namespace = Namespaces.Process), DataMember(Name = "Description")]
		public string Description { get; set; }

		/// <summary>Gets or sets the expected duration.</summary>
		/// <value>The expected duration.</value>
		[XmlElement(ElementName = "ExpectedDuration", Namespace = Namespaces.Process), DataMember(Name = "ExpectedDuration")]
		public TimeSpan ExpectedDuration { get; set; }

		/// <summary>Gets or sets the unique identifier.</summary>
		/// <value>The unique identifier.</value>
		[XmlElement(ElementName = "Guid", Namespace = Namespaces.Process), DataMember(Name = "Guid")]
		public Guid Guid { get; set; }

		/// <summary>Gets or sets the id.</summary>
		/// <value>The id.</value>
		[XmlElement(ElementName = "Id", Namespace = Namespaces.Process), DataMember(Name = "Id")]
		public int Id { get; set; }

		/// <summary>Gets or sets the priority.</summary>
		/// <value>The priority.</value>
		[XmlElement(ElementName = "Priority", Namespace = Namespaces.Process), DataMember(Name = "Priority")]
		public int Priority { get; set; }

		/// <summary>Gets or sets the start date.</summary>
		/// <value>The start date.</value>
		[XmlElement(ElementName = "StartDate", Namespace = Namespaces.Process), DataMember(Name = "StartDate")]
		public DateTime StartDate { get; set; }

		/// <summary>Gets or sets the status.</summary>
		/// <value>The status.</value>
		[XmlElement(ElementName = "Status", Namespace = Namespaces.Process), DataMember(Name = "Status")]
		public ProcessInstanceStatus Status { get; set; }

		/// <summary>Gets or sets the folio.</summary>
		/// <value>The folio.</value>
		[XmlElement(ElementName = "Folio", Namespace = Namespaces.Process), DataMember(Name = "Folio")]
		public string Folio { get; set; }
  }

  /// <summary>
  /// Represents a user that a task is shared with.
  /// </summary>
  [XmlRoot(ElementName = "Delegate", Namespace = Namespaces.WorklistItem), DataContract(Name = "Delegate", Namespace = Namespaces.WorklistItem)]
  public class TaskSharedWith
  {
	  /// <summary>
	  /// The backing field lets FromApi set the collection inside the object initializer before the
	  /// loop adds to it.
	  /// </summary>
	  private ActionCollection _allowedActions;

    /// <summary>
    /// Gets or sets the allowed actions.
    /// </summary>
    /// <value>The allowed actions.</value>
    [XmlElement(ElementName = "AllowedActions", Namespace = Namespaces.WorklistItem), DataMember(Name = "AllowedActions")]
	  public ActionCollection AllowedActions
	  {
		  get => _allowedActions;
		  set => _allowedActions = value;
	  }

    /// <summary>
    /// Gets or sets the user detail.
    /// </summary>
    /// <value>The user detail.</value>
    [XmlElement(ElementName = "UserDetail", Namespace = Namespaces.Identity), DataMember(Name = "UserDetail")]
    public User UserDetail { get; set; }

    /// <summary>
    /// Converts form the API type to the web service type.
    /// </summary>
    /// <param name="destination">The destination.</param>
    public static TaskSharedWith FromApi(IDestination destination)
    {
      // The collection is created up front so the Add calls below never run against a null
      // collection.
      var result = new TaskSharedWith
	      {
	      _allowedActions = new ActionCollection()
      };
      // Each client action is converted to the web model type; a destination with no allowed
      // actions gives an empty collection, not null.
      foreach (Client.Workflow.Action action in destination.AllowedActions)
      {
        result.AllowedActions.Add(Action.FromApi(action));
      }
      
      // Only the destination name is carried over, as the user's fully qualified name; other user
      // details stay unset.
      result.UserDetail = new User { Fqn = destination.Name };

      return result;
    }
    
    /// <summary>
    /// Converts the to API.
    /// </summary>
    /// <param name="destination">The destination.</param>
    public void ToApi(IDestination destination)
    {
      // Only the name is written back to the destination; allowed actions are not copied.
      // UserDetail must be set before this call, or it throws a NullReferenceException.
      destination.Name = UserDetail.Fqn;
    }

  }
}
