/*
 * Turns a collection of users into a syndication feed, one item per user, categorised as identity
 * data.
 */
#region Namespaces.

using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	///		A collection of <see cref="User"/> objects.
	/// </summary>
	[CollectionDataContract(Name = "UserCollection", ItemName = "User", Namespace = "http://schemas.k2.com/user/d1")]
	[XmlRoot(ElementName = "UserCollection", Namespace = "http://schemas.k2.com/user/d1")]
	public class UserCollection : Collection<User>, IConvertible<SyndicationFeed>
	{
		#region IConvertible<SyndicationFeed> Members

		/// <summary>
		/// Converts this instance into a target object.
		/// </summary>
		/// <param name="targetObject">The target object.</param>
		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			// Must run inside a web operation context, because the feed link is the current
			// request URI; each user is mapped to a feed item by ConvertToSyndicationItem.
			targetObject = new SyndicationFeed("Users", "Users", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri, this.Select(x => K2Convert.ConvertToSyndicationItem<User>(x)));
			targetObject.Categories.Add(new SyndicationCategory("Identity"));
			// The feed's update time is the moment of conversion, not any time held in the user
			// data.
			targetObject.LastUpdatedTime = System.DateTimeOffset.Now;
		}

		#endregion
	}
}
