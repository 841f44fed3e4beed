using Microsoft.EntityFrameworkCore.Migrations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    public partial class AlterGetMembership : Migration
    {
    }
}
