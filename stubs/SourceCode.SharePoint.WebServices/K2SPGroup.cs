// Stand-in: a SharePoint group, as the users and groups web service (_vti_bin/K2SPUsersGroups.asmx)
// returns it; the SharePoint security provider (370) reads its name, login name, description and
// claim.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPGroup : K2SPPrincipal
    {
    }
}
