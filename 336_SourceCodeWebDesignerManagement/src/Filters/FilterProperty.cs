/*
 * Declares the enumerations behind filter and sort criteria: expression kinds as bit flags, the
 * filterable properties of applications, pages, views, reports and processes, a sort direction,
 * and the sortable properties. FilterProperty and SortProperty list the same names in the same
 * order, so matching members share numeric values.
 */
namespace SourceCode.WebDesigner.Management.Filters
{
    /// <summary>
    /// Values are distinct powers of two, so kinds can be combined with bitwise OR and tested with
    /// AND; for example, Text | Number = 6.
    /// </summary>
    public enum ExpressionType
    {
        Boolean = 1,
        Text = 2,
        Number = 4,
        DateTime = 8,
        Guid = 16,
        Xml = 32
    }

    /// <summary>
    /// Members take implicit values from 0 in declaration order: Application 0–11, Page 12–23, View
    /// 24–35, Report 36–48 and Process 49–56. Inserting or reordering a member shifts every later
    /// value.
    /// </summary>
    public enum FilterProperty
    {
        ApplicationGuid,
        ApplicationIsSystem,
        ApplicationType,
        ApplicationName,
        ApplicationDescription,
        ApplicationVersion,
        ApplicationCreatedBy,
        ApplicationCreatedDate,
        ApplicationModifiedBy,
        ApplicationModifiedDate,
        ApplicationIsCheckedOut,
        ApplicationCheckedOutBy,

        PageGuid,
        PageIsSystem,
        PageType,
        PageName,
        PageDescription,
        PageVersion,
        PageCreatedBy,
        PageCreatedDate,
        PageModifiedBy,
        PageModifiedDate,
        PageIsCheckedOut,
        PageCheckedOutBy,

        ViewGuid,
        ViewIsSystem,
        ViewType,
        ViewName,
        ViewDescription,
        ViewVersion,
        ViewCreatedBy,
        ViewCreatedDate,
        ViewModifiedBy,
        ViewModifiedDate,
        ViewIsCheckedOut,
        ViewCheckedOutBy,

        /// <summary>
        /// Reports have no Type member but add ExternalUrl and IsExternal, so this group has
        /// thirteen members instead of twelve.
        /// </summary>
        ReportGuid,
        ReportIsSystem,
        ReportName,
        ReportDescription,
        ReportVersion,
        ReportCreatedBy,
        ReportCreatedDate,
        ReportModifiedBy,
        ReportModifiedDate,
        ReportIsCheckedOut,
        ReportCheckedOutBy,
        ReportExternalUrl,
        ReportIsExternal,

        ProcessCreatedBy,
        ProcessCreatedDate,
        ProcessId,
        ProcessModifiedBy,
        ProcessModifiedDate,
        ProcessName,
        ProcessType,
        ProcessVersion        
    }

    public enum SortDirection
    {
        Ascending = 0,
        Descending = 1
    }

    /// <summary>
    /// Kept name-for-name and in the same order as FilterProperty, so a value converted between the
    /// two lands on the same name; changing one list without the other breaks that match.
    /// </summary>
    public enum SortProperty
    {
        ApplicationGuid,
        ApplicationIsSystem,
        ApplicationType,
        ApplicationName,
        ApplicationDescription,
        ApplicationVersion,
        ApplicationCreatedBy,
        ApplicationCreatedDate,
        ApplicationModifiedBy,
        ApplicationModifiedDate,
        ApplicationIsCheckedOut,
        ApplicationCheckedOutBy,

        PageGuid,
        PageIsSystem,
        PageType,
        PageName,
        PageDescription,
        PageVersion,
        PageCreatedBy,
        PageCreatedDate,
        PageModifiedBy,
        PageModifiedDate,
        PageIsCheckedOut,
        PageCheckedOutBy,

        ViewGuid,
        ViewIsSystem,
        ViewType,
        ViewName,
        ViewDescription,
        ViewVersion,
        ViewCreatedBy,
        ViewCreatedDate,
        ViewModifiedBy,
        ViewModifiedDate,
        ViewIsCheckedOut,
        ViewCheckedOutBy,

        ReportGuid,
        ReportIsSystem,
        ReportName,
        ReportDescription,
        ReportVersion,
        ReportCreatedBy,
        ReportCreatedDate,
        ReportModifiedBy,
        ReportModifiedDate,
        ReportIsCheckedOut,
        ReportCheckedOutBy,
        ReportExternalUrl,
        ReportIsExternal,

        ProcessCreatedBy,
        ProcessCreatedDate,
        ProcessId,
        ProcessModifiedBy,
        ProcessModifiedDate,
        ProcessName,
        ProcessType,
        ProcessVersion
    }
}
