/*
 * Fourteen property types with no explicit values, so they take 0 to 13 in declaration order.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartObjects
{
    public enum SmartObjectPropertyItemType
    {
        /// <summary>
        /// Inserting a member shifts every later number: AutoGuid is 0 and YesNo is 13 only while
        /// this order holds.
        /// </summary>
        AutoGuid, AutoNumber, Date, DateTime, Decimal, File, Guid, Hyperlink, Image, Memo,
        Multivalue, Text, Time, YesNo
    }
}
