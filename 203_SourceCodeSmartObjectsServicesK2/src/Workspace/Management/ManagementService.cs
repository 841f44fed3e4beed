/*
 * Exposes workspace management operations. Server settings and feature status go through the API
 * server returned by GetBaseAPIServer. Navigation schemes, links and configurations go through
 * three repositories. Creating or updating a link runs one shared path: it validates the item,
 * places the item under a named header, renumbers the scheme's links into a 1-based sequence and
 * saves only the links whose number changed. Most other methods hand their arguments to a
 * repository and convert what comes back into the exposed item types.
 */
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using SourceCode.Workspace.Management;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Workspace.Management
{
	public class ManagementService : K2ManagementServer<WorkspaceManagement>
	{
		private readonly INavigationSchemeDataRepository _navigationSchemeDataRepository;
		private readonly INavigationLinkDataRepository _navigationLinkDataRepository;
		private readonly INavigationConfigurationDataRepository _navigationConfigurationDataRepository;
		/// <summary>
		/// All three repositories are bound to the same "SmartBoxDB" name; the internal constructor
		/// lets code in this assembly pass its own repository instances instead.
		/// </summary>
		public ManagementService(BrokerBase brokerBase) : base(brokerBase)
		{
			_navigationSchemeDataRepository = new NavigationSchemeDataRepository("SmartBoxDB");
			_navigationLinkDataRepository = new NavigationLinkDataRepository("SmartBoxDB");
			_navigationConfigurationDataRepository = new NavigationConfigurationDataRepository("SmartBoxDB");
		}

		internal ManagementService(BrokerBase brokerBase, INavigationSchemeDataRepository navigationSchemeDataRepository, INavigationLinkDataRepository navigationLinkDataRepository, INavigationConfigurationDataRepository navigationConfigurationDataRepository) : base(brokerBase)
		{
			_navigationSchemeDataRepository = navigationSchemeDataRepository;
			_navigationLinkDataRepository = navigationLinkDataRepository;
			_navigationConfigurationDataRepository = navigationConfigurationDataRepository;
		}

		#region Settings
		public string GetSetting(SettingType SettingType)
		{
			// Each settings method calls GetBaseAPIServer and disposes its Connection as soon as
			// the single call returns or throws, so no connection is held between calls.
			var api = this.GetBaseAPIServer();
			using (api.Connection)
				return api.GetSetting(SettingType);
		}

		public bool UpdateSetting(SettingType SettingType, string Value)
		{
			var api = this.GetBaseAPIServer();
			using (api.Connection)
				return api.UpdateSetting(SettingType, Value ?? string.Empty);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public bool GetFeatureStatus(string featureName)
		{
			var api = this.GetBaseAPIServer();
			using (api.Connection)
				return api.GetFeatureStatus(featureName);
		}
		#endregion

		#region NavigationLink
		/// <summary>
		/// Validates the item and, for an update, checks that its ID exists among the scheme's
		/// links. It lets FindHeader choose a position, saves every link SaveLinkInLinkSequence
		/// returns and hands back the link's ID.
		/// </summary>
		private Guid SaveNavigationLinkData(NavigationLinkDataItem navigationLink, bool forCreate)
		{
			if (navigationLink == null)
				throw new ArgumentNullException(nameof(navigationLink));

			// On create any incoming ID is replaced by a new one; on update a missing or empty ID
			// is rejected before any repository call.
			if (forCreate)
				navigationLink.ID = Guid.NewGuid();
			else if (!navigationLink.ID.HasValue || navigationLink.ID.Equals(Guid.Empty))
				throw new ArgumentOutOfRangeException(Resources.ErrorInvalidNavigationLinkIDSpecified);
			if (!navigationLink.SchemeID.HasValue || navigationLink.SchemeID.Value.Equals(Guid.Empty))
				throw new ArgumentOutOfRangeException(Resources.ErrorNavigationLinkSchemeIDNotSpecified);
			if (string.IsNullOrEmpty(navigationLink.Name))
				throw new ArgumentOutOfRangeException(nameof(navigationLink.Name), Resources.ErrorWorkspaceNavigationItemNameNotSpecified);
			if (!navigationLink.IsTargetPathValid())
				throw new ArgumentOutOfRangeException(nameof(navigationLink.TargetPath), Resources.ErrorInvalidUrl);


			// The scheme's links are fetched once and reused for the existence check, the header
			// lookup and the renumbering.
			var filteredNavigationLinkCollection = _navigationLinkDataRepository.List(new NavigationLinkData { SchemeID = navigationLink.SchemeID });
			if (!forCreate)
			{
				if (filteredNavigationLinkCollection == null || filteredNavigationLinkCollection.Count(m => m.ID == navigationLink.ID) < 1)
					throw new ArgumentOutOfRangeException(string.Format(Resources.ErrorNavigationLinkWithSpecifiedIDNotFound, navigationLink.ID.Value));
			}

			// Must run before sequencing, because the Sequence it may set decides where the link
			// is inserted.
			FindHeader(filteredNavigationLinkCollection, navigationLink);


			var linksToBeSaved = SaveLinkInLinkSequence(filteredNavigationLinkCollection, navigationLink);
			if (linksToBeSaved == null)
				return Guid.Empty;
			foreach (var link in linksToBeSaved)
				_navigationLinkDataRepository.Save(link);
			return navigationLink.ID.Value;
		}

		/// <summary>
		/// Returns at once when HeaderID is null or empty and HeaderName is blank; otherwise the
		/// header is the first scheme link matching either the ID or the name.
		/// </summary>
		private static void FindHeader(IList<NavigationLinkData> links, NavigationLinkDataItem navigationLink)
		{
			if (navigationLink.HeaderID == null || navigationLink.HeaderID == Guid.Empty)
			{
				if (string.IsNullOrWhiteSpace(navigationLink.HeaderName))
					return;

			}
			var header = links.FirstOrDefault(l => l.ID == navigationLink.HeaderID || l.Name == navigationLink.HeaderName);
			if (header != null)
			{
				// A header at int.MaxValue gives Sequence 0, which SaveLinkInLinkSequence appends
				// at the end; otherwise a header at 3 gives 4, placing the link right below it. A
				// header without a Sequence leaves the link's own Sequence unchanged.
				if (header.Sequence == int.MaxValue)
					navigationLink.Sequence = 0;
				else if (header.Sequence.HasValue)
					navigationLink.Sequence = header.Sequence + 1;
			}
		}

		/// <summary>
		/// Orders the scheme's links by Sequence, with null sequences first, puts the link in its
		/// new place and returns only the links needing a save; it makes no repository call.
		/// </summary>
		private static IEnumerable<NavigationLinkData> SaveLinkInLinkSequence(IEnumerable<NavigationLinkData> links, NavigationLinkData link)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			var retLinks = new List<NavigationLinkData>();

			if (links == null || links.Count() == 0)
			{
				link.Sequence = 1;
				retLinks.Add(link);
				return retLinks;
			}

			//order links by seq
			var sortedLinks = links.Where(l => l != null).OrderBy(l => l.Sequence).ToList();
			//get current index
			var currentIndex = 0;
			// A link whose ID is not among the sorted links keeps this placeholder, and its null
			// ID sends it down the create branch below.
			var currentlink = new NavigationLinkData();
			for (var i = 0; i < sortedLinks.Count; i++)
				if (link.ID != null && sortedLinks[i].ID == link.ID)
				{
					currentlink = sortedLinks[i];
					currentIndex = i;
					break;
				}

			if (currentlink.ID == null)
			{
				//create
				if (link.Sequence == null || link.Sequence <= 0 || link.Sequence == int.MaxValue)
					//put at end
					sortedLinks.Add(link);
				else
				{
					var inserted = false;
					// Inserts before the first link whose Sequence is at least the requested one,
					// and null sequences never match. Example: with 1,2,3 a new link asking for 2
					// goes in at index 1, and renumbering turns the old 2 and 3 into 3 and 4.
					for (var i = 0; i < sortedLinks.Count; i++)
						if (sortedLinks[i].Sequence >= link.Sequence)
						{
							sortedLinks.Insert(i, link);
							inserted = true;
							break;
						}

					if (!inserted)
						sortedLinks.Add(link);
				}
			}
			else if (link.Sequence == null || link.Sequence <= 0 || link.Sequence == currentlink.Sequence)
				//update, keep it at current place
				sortedLinks[currentIndex] = link;
			else if (link.Sequence > currentlink.Sequence)
			{
				//move down
				sortedLinks.RemoveAt(currentIndex);
				// Starts one past the vacated slot, or at the end if the link was last, and skips
				// links whose Sequence is not above the requested one. Example: A1,B2,C3,D4 moving
				// B to 3 leaves A,C,D after removal. The scan starts at index 2, and since D's 4
				// exceeds 3 the result is A,C,B,D.
				var adjustedIndex = currentIndex == sortedLinks.Count ? currentIndex : currentIndex + 1;
				for (var i = adjustedIndex; i < sortedLinks.Count; i++)
					if (sortedLinks[i].Sequence > link.Sequence)
						break;
					else
						adjustedIndex++;
				sortedLinks.Insert(adjustedIndex, link);
			}
			else
			{
				//move up
				sortedLinks.RemoveAt(currentIndex);
				// Starts one above the vacated slot and walks up while the link above has a
				// Sequence not below the requested one. Example: A1,B2,C3,D4 moving D to 2 leaves
				// A,B,C after removal. The scan starts at 2; B's 2 is not below 2, so it steps to
				// 1, and A's 1 is below, so the result is A,D,B,C.
				var adjustedIndex = currentIndex - 1 < 0 ? 0 : currentIndex - 1;
				for (var i = adjustedIndex; i > 0; i--)
					if (link.Sequence > sortedLinks[i - 1].Sequence)
						break;
					else
						adjustedIndex--;
				sortedLinks.Insert(adjustedIndex, link);
			}

			//check sequence - it has to be 1-based
			for (var i = 0; i < sortedLinks.Count; i++)
				if (sortedLinks[i].ID == link.ID || sortedLinks[i].Sequence == null || sortedLinks[i].Sequence != i + 1)
				{
					// Renumbers to 1..n by list position. The link being saved is always returned;
					// other links are returned only when their Sequence was null or different. In
					// the move-up example D, B and C come back as 2, 3 and 4, and A is left out.
					sortedLinks[i].Sequence = i + 1;
					retLinks.Add(sortedLinks[i]);
				}

			return retLinks;
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public Guid CreateNavigationLinkData(NavigationLinkDataItem NavigationLink)
		{
			if (NavigationLink == null)
				throw new ArgumentNullException(nameof(NavigationLink));
			// SaveNavigationLinkData assigns another new ID when forCreate is true, so the
			// returned ID is that later one.
			NavigationLink.ID = Guid.NewGuid();
			return SaveNavigationLinkData(NavigationLink, true);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public Guid UpdateNavigationLinkData(NavigationLinkDataItem NavigationLink)
		{
			return SaveNavigationLinkData(NavigationLink, false);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public NavigationLinkDataItem GetNavigationLinkData(Guid NavigationLinkDataID)
		{
			return NavigationLinkDataItem.Convert(_navigationLinkDataRepository.Load(NavigationLinkDataID));
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public NavigationLinkDataItem[] GetNavigationLinkDataList(NavigationLinkDataItem Filter)
		{
			return NavigationLinkDataItem.Convert(_navigationLinkDataRepository.List(Filter));
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public void DeleteNavigationLinkData(Guid NavigationLinkDataID)
		{
			_navigationLinkDataRepository.Delete(NavigationLinkDataID);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public void SetVisibleNavigationLinkData(Guid NavigationLinkDataID, bool Visible)
		{
			_navigationLinkDataRepository.SetItemVisible(NavigationLinkDataID, Visible);
		}
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public bool ExistsInHeader(Guid SchemeID, string HeaderName, string LinkName)
		{
			return _navigationLinkDataRepository.ExistsInHeader(SchemeID, HeaderName, LinkName);
		}
		#endregion

		#region NavigationLinkStyle
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public NavigationLinkStyleDataItem[] GetNavigationLinkStyleDataList(NavigationLinkStyleDataItem Filter)
		{
			return NavigationLinkStyleDataItem.Convert(_navigationLinkDataRepository.ListNavigationLinkStyles(Filter));
		}
		#endregion

		#region NavigationTargetType
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public NavigationTargetTypeDataItem[] GetNavigationTargetTypeDataList(NavigationTargetTypeDataItem Filter)
		{
			return NavigationTargetTypeDataItem.Convert(_navigationLinkDataRepository.ListNavigationTargetTypes(Filter));
		}
		#endregion

		#region NavigationScheme
		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public Guid CreateNavigationSchemeData(NavigationSchemeDataItem NavigationSchemeData)
		{
			return _navigationSchemeDataRepository.Create(NavigationSchemeData);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public Guid UpdateNavigationSchemeData(NavigationSchemeDataItem NavigationSchemeData)
		{
			// An empty ID turns the update into a create, so the caller gets the repository's new
			// ID back instead of an error.
			if (NavigationSchemeData.ID.Equals(Guid.Empty))
				return _navigationSchemeDataRepository.Create(NavigationSchemeData);
			return _navigationSchemeDataRepository.Save(NavigationSchemeData);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public void DeleteNavigationSchemeData(Guid NavigationSchemeDataID)
		{
			_navigationSchemeDataRepository.Delete(NavigationSchemeDataID);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public void SetDefaultNavigationSchemeData(Guid NavigationSchemeDataID)
		{
			_navigationSchemeDataRepository.SetDefaultItem(NavigationSchemeDataID);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public void SetVisibleNavigationSchemeData(Guid NavigationSchemeDataID, bool Visible)
		{
			_navigationSchemeDataRepository.SetItemVisible(NavigationSchemeDataID, Visible);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public NavigationSchemeDataItem GetNavigationSchemeData(Guid NavigationSchemeDataID)
		{
			return NavigationSchemeDataItem.Convert(_navigationSchemeDataRepository.Load(NavigationSchemeDataID));
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public NavigationSchemeDataItem[] GetNavigationSchemeDataList(NavigationSchemeDataItem Filter)
		{
			return NavigationSchemeDataItem.Convert(_navigationSchemeDataRepository.List(Filter));
		}
		#endregion    

		#region NavigationConfiguration
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public NavigationConfigurationDataItem GetNavigationConfigurationData(Guid NavigationConfigurationDataID)
		{
			return NavigationConfigurationDataItem.Convert(_navigationConfigurationDataRepository.Load(NavigationConfigurationDataID));
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public NavigationConfigurationDataItem[] GetNavigationConfigurationDataList(NavigationConfigurationDataItem Filter)
		{
			return NavigationConfigurationDataItem.Convert(_navigationConfigurationDataRepository.List(Filter));
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public Guid CreateNavigationConfigurationData(NavigationConfigurationDataItem NavigationConfigurationData)
		{
			if (NavigationConfigurationData == null)
				throw new ArgumentNullException(nameof(NavigationConfigurationData));
			// Any incoming ID is discarded, and creation goes through the same Save call as an
			// update, told apart only by the fresh ID.
			NavigationConfigurationData.ID = Guid.NewGuid();
			return _navigationConfigurationDataRepository.Save(NavigationConfigurationData);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public Guid UpdateNavigationConfigurationData(NavigationConfigurationDataItem NavigationConfigurationData)
		{
			if (NavigationConfigurationData == null)
				throw new ArgumentNullException(nameof(NavigationConfigurationData));

			// Unlike scheme updates, an empty ID here is rejected instead of being treated as a
			// create.
			if (NavigationConfigurationData.ID == null || NavigationConfigurationData.ID.Equals(Guid.Empty))
				throw new ArgumentOutOfRangeException(Resources.ErrorInvalidNavigationConfigurationIDSpecified);
			return _navigationConfigurationDataRepository.Save(NavigationConfigurationData);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public void DeleteNavigationConfigurationData(Guid NavigationConfigurationDataID)
		{
			_navigationConfigurationDataRepository.Delete(NavigationConfigurationDataID);
		}
		#endregion    
	}
}
