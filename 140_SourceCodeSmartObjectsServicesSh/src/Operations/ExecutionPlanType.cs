/*
 * Lists the execution plan kinds, from site and list objects to users, groups, templates, taxonomy
 * fields and full or partial describe runs.
 */
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations
{
    public enum ExecutionPlanType
    {
        K2App,
        Choice,
        Document,
        DocumentSet,
        Event,
        FullContentDescribe,
        Group,
        Library,
        List,
        ListItem,
        ListTemplate,
        Lookup,
        PartialContentDescribe,
        PartialManagementDescribe,
        RecycleBin,
        Role,
        Site,
        SiteCollection,
        SiteTemplate,
        User,
        TaxonomyField,
        UserGroupField
    }
}
