/*
 * Holds Action objects built from a workflow client action list by FromApi, and renders them as a
 * syndication feed through ConvertInto. Each element serializes as an Action item in both XML and
 * data-contract output. ConvertInto reads the current web request, so it must run while a WCF web
 * operation is being handled.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;
using SAPI = SourceCode.Workflow.Client.Actions;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	/// <summary>
	/// Represents collection of <seealso cref="Action"/> objects
	/// </summary>
	[XmlRoot(ElementName = "ActionCollection", Namespace = "http://schemas.vendor.example/worklist/d1")]
	[CollectionDataContract(Name = "ActionCollection", Namespace = "http://schemas.vendor.example/worklist/d1", ItemName = "Action")]
	public class ActionCollection : Collection<Action>, IConvertible<SyndicationFeed>
	{
		/// <summary>
		///  Converts SourceCode.Workflow.Client.Actions object to SourceCode.Forms.Controls.Web.ControlPack.Service.ActionCollection
		/// </summary>
		/// <param name="actions">Object of type SourceCode.Workflow.Client.Actions</param>
		/// <returns>SourceCode.Forms.Controls.Web.ControlPack.Service.ActionCollection object</returns>
		internal static ActionCollection FromApi(SAPI actions)
		{
			ActionCollection actionCollection = new ActionCollection();
			// Entries keep the client list's order, and an empty list gives an empty collection.
			foreach (SourceCode.Workflow.Client.Action item in actions)
			{
				actionCollection.Add(Action.FromApi(item));
			}
			return actionCollection;
		}

		/// <summary>
		/// Converts IConvertible object into SyndicationFeed object
		/// </summary>
		/// <param name="targetObject">SyndicationFeed object</param>
		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			// Replaces the caller's reference with a new feed and drops whatever it held before.
			// The feed link is the URI of the request being served.
			targetObject = new SyndicationFeed("Actions", "Actions", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
				this.Select(x => K2Convert.ConvertToSyndicationItem(x)))
			{
				Categories = { new SyndicationCategory("Task List") },
				LastUpdatedTime = System.DateTimeOffset.Now
			};

		}
	}
}
