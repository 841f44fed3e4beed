// Stand-in: SharePoint's list template types as the lists web service's (_vti_bin/K2SPLists.asmx)
// CreateList takes them, under SharePoint's own names and numbers.
namespace SourceCode.SharePoint.WebServices
{
    /// <summary>
    /// SharePoint's own list template enumeration has more members than this one, such as
    /// ExternalList (600), and those numbers have no name here.
    /// </summary>
    public enum SPListTemplateType
    {
        InvalidType = -1,
        NoListTemplate = 0,
        GenericList = 100,
        DocumentLibrary = 101,
        Survey = 102,
        Links = 103,
        Announcements = 104,
        Contacts = 105,
        Events = 106,
        Tasks = 107,
        DiscussionBoard = 108,
        PictureLibrary = 109,
        DataSources = 110,
        WebTemplateCatalog = 111,
        UserInformation = 112,
        WebPartCatalog = 113,
        ListTemplateCatalog = 114,
        XMLForm = 115,
        MasterPageCatalog = 116,
        NoCodeWorkflows = 117,
        WorkflowProcess = 118,
        WebPageLibrary = 119,
        CustomGrid = 120,
        DataConnectionLibrary = 130,
        WorkflowHistory = 140,
        GanttTasks = 150,
        Meetings = 200,
        Agenda = 201,
        MeetingUser = 202,
        Decision = 204,
        MeetingObjective = 207,
        TextBox = 210,
        ThingsToBring = 211,
        HomePageLibrary = 212,
        Posts = 301,
        Comments = 302,
        Categories = 303,
        IssueTracking = 1100,
        AdminTasks = 1200
    }
}
