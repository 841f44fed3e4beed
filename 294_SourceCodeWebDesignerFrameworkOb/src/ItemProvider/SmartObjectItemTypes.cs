/*
 * Smart object item types with explicit values that leave 2 through 5 unassigned, so casting one
 * of those numbers gives a value with no named member.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    public enum SmartObjectItemTypes
    {
        unknown = 1,
        smartObject = 6,
        smartObjectCategory = 7,
        smartObjectMethod = 8,
        smartObjectExecution = 9,
        smartObjectTypes = 10,
        smartObjectServiceObjectNames = 11,
        autoGuid = 12,
        autoNumber = 13,
        date = 14,
        file = 15,
        guid = 16,
        hyperlink = 17,
        image = 18,
        memo = 19,
        multivalue = 20,
        time = 21,
        xml = 22,
        /// <summary>
        /// The @ prefix lets C# keywords such as default, object and decimal serve as member names.
        /// </summary>
        @default = 23,
        text = 24,
        @object = 25,
        number = 26,
        yesNo = 27,
        dateTime = 28,
        @decimal = 29,
     }
}
