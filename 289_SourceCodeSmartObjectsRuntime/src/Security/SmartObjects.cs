/*
 * Declares an empty public class with no members.
 */
namespace SourceCode.SmartObjects.Runtime.Security
{
    public class SmartObjects
    {
    }
}
