/*
 * Enumerates database kinds; Sql is its only member.
 */
namespace SourceCode.SmartObjects.Services.SmartBox
{
    enum DatabaseType
    {
        Sql
    }
}
