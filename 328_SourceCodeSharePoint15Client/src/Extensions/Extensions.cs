/*
 * Tells whether a user belongs to the group with the given id. Servers with major version above 14
 * look the group up through the user's own groups. Older servers load the site group's users and
 * compare ids. Any query error counts as not a member.
 */
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Client.Extensions
{
	internal static class Extensions
	{
		public static bool InGroup(this Microsoft.SharePoint.Client.User user, int groupId, Context context)
		{

			if (context.ClientContext.ServerVersion.Major > 14)
			{
				Group group = null;

				group = user.Groups.GetById(groupId);
				context.ClientContext.Load(group);

				try
				{
					context.ClientContext.ExecuteQuery();
				}
				catch
				{
					return false;
				}

				return group == null ? false : true;
			}


			Group spgroup = context.ClientContext.Web.SiteGroups.GetById(groupId);
			context.ClientContext.Load(spgroup, g => g.Id, g => g.Users);

			try
			{
				context.ClientContext.ExecuteQuery();
			}
			catch
			{
				return false;
			}

			// Membership is decided by matching user Id only.
			foreach (Microsoft.SharePoint.Client.User item in spgroup.Users)
			{
				if (item.Id.Equals(user.Id))
				{
					return true;
				}
			}

			return false;
		}
	}
}
