using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
	[DbContext(typeof(SyncEngineContext))]
	[Migration("20180913142712_Initialize")]
	public partial class Initialize : Migration
	{
	}
}
