/*
 * Lists XML edit operations as power-of-two [Flags] values, so they can be combined, e.g. 1 | 8 =
 * 9.
 */
using System;
namespace SourceCode.Install.IO.ConfigFunctions
{
    [Flags]
    public enum XmlNodeActions
    {
        DeleteAttribute = 1,
        DeleteAllAttributes = 2,
        DeleteParentNode = 4,
        DeleteNode = 8,
        DeleteChildNodes = 16,
        InsertNodeText = 32,
        ChangeInnerXml = 64,
        AppendInnerXml = 128,
        ChangeAttributeName = 256,
        ChangeAttributeValue = 512
    }
}
