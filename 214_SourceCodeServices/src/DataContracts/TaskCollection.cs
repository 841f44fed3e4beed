using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Workflow.Client;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// A collection of tasks.
	/// </summary>
	[XmlRoot(ElementName = "TaskCollection", Namespace = "http://schemas.k2.com/task/d1")]
	[CollectionDataContract(Name = "TaskCollection", ItemName = "Task", Namespace = "http://schemas.k2.com/task/d1")]
	public class TaskCollection : Collection<Task>, IConvertible<SyndicationFeed>
	{
		/// <summary>
		/// Froms the API.
		/// </summary>
		/// <param name="api">The API.</param>
		/// <returns>TaskCollection.</returns>
		public static TaskCollection FromApi(Worklist api)
		{
			TaskCollection result = new TaskCollection();

			foreach (SourceCode.Workflow.Client.WorklistItem item in api)
			{
				result.Add(Task.FromApi(item));
			}

			return result;
		}

		/// <summary>
		/// Froms the API.
		/// </summary>
		/// <param name="api">The API.</param>
		/// <param name="urm">The urm.</param>
		/// <returns>TaskCollection.</returns>
		public static TaskCollection FromApi(Worklist api, UserRoleManagerServer urm)
		{
			// Same mapping as the single-argument overload, followed by an originator lookup per
			// task.
			TaskCollection result = new TaskCollection();

			foreach (SourceCode.Workflow.Client.WorklistItem item in api)
			{
				result.Add(Task.FromApi(item));
			}

			result.AddUserInformation(urm);

			return result;
		}

		/// <summary>
		/// Adds the user information.
		/// </summary>
		/// <param name="urm">The urm.</param>
		public void AddUserInformation(UserRoleManagerServer urm)
		{
			foreach (Task task in this)
			{
				// Null tasks and tasks without an originator are skipped, so
				// Task.AddUserInformation never runs its branch that clears the originator fields
				// from here.
				if (task != null && !String.IsNullOrEmpty(task.Originator))
				{
					task.AddUserInformation(urm);
				}
			}
		}

		/// <summary>
		/// Converts the current instance of <see cref="SyndicationFeed"/> into a new instance.
		/// </summary>
		/// <param name="targetObject">The target object to convert into.</param>
		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			// Needs a current WCF web operation context for the request URI.
			targetObject = new SyndicationFeed("Tasks", "Tasks",
				WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
				this.Select(x => x.ConvertToSyndicationItem()));

			targetObject.Categories.Add(new SyndicationCategory("Task List"));
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
		}
	}
}
