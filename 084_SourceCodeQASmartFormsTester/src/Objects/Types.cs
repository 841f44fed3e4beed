/*
 * Declares an empty class with default internal access and no members.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    class Types
    {
    }
}
