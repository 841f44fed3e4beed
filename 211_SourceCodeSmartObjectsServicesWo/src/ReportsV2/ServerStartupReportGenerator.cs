/*
 * Builds SQL query text for process-instance and user-performance reports. Each TransformText
 * writes an outer SELECT and an opening parenthesis, calls the base TransformText to emit the
 * inner query, then closes the derived table with an alias and adds an optional GROUP BY or
 * identity join. The string returned is whatever GenerationEnvironment holds at the end, so the
 * inner query is only included if the base writes into that same buffer. Constructors pass their
 * flags straight to the base, and the inherited _hasVersion and _identityDb fields change the
 * emitted SQL here.
 */
namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    using System;


	#region >> Usings <<



	#endregion

	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
	internal class ProcInstDetail : ProcInstBase
	{
public override string TransformText()
    {
		
// Duration is the whole seconds between StartDate and FinishDate; when either date is NULL,
// DATEDIFF yields NULL and ISNULL turns it into 0, so an unfinished instance reports 0.
Write("\r\nSELECT \r\n\tdat.[ProcessSetID],\r\n\tdat.[ProcessSetName],\r\n\tdat.[ProcessSetFullName],\r\n\r\n\tdat.[ProcessID],\r\n\t\r\n\tdat.[ProcessInstanceID],\r\n\tdat.[ProcessInstanceFolio],\r\n\tdat.[ProcessInstanceOriginator],\r\n\tdat.[ProcessInstanceOriginatorDisplay],\r\n\tdat.[StartDate],\r\n\tdat.[ProcessVersion],\r\n\t[Duration]  = ISNULL(DATEDIFF(ss, dat.[StartDate], dat.[FinishDate]), 0),\r\n\t\r\n\tdat.[Priority],\r\n\tdat.[Status]\r\nFROM\r\n(\r\n");
		
		// The returned string is discarded; the inner query must be written into
		// GenerationEnvironment between the two parentheses.
		base.TransformText();
		
Write(") AS dat\r\n\r\n\r\n");
            return this.GenerationEnvironment.ToString();
    }

		public ProcInstDetail(bool hasProcessFullName, bool hasStartDate, bool hasFinishDate, UserParticipationEnum participation, bool hasStatusCsv, bool hasUserCsv, bool hasVersion, string serverLogDb, string identityDb)
			: base(hasProcessFullName, hasStartDate, hasFinishDate, participation, hasStatusCsv, hasUserCsv, hasVersion, serverLogDb, identityDb)
		{
		}
	}
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
	internal class ProcInstSummaryByProcSet : ProcInstBase
	{
public override string TransformText()
    {
		
Write("\r\nSELECT\r\n\t[ProcessSetID]\t\t= dat.[ProcessSetID],\r\n\t[ProcessVersion]\t= ");
		// With _hasVersion the version is a grouping column; without it each process set gets its
		// highest version, e.g. instances of versions 1 and 3 give one row showing 3 instead of
		// two rows.
		this.Write(this.ToStringHelper.ToStringWithCulture(_hasVersion ? "dat.[ProcessVersion]" : "MAX(dat.[ProcessVersion])"));
		
// AVG over BIGINT stays an integer, so durations of 10 and 15 seconds average to 12, not 12.5.
Write(", \r\n\r\n\t[ProcessSetName]\t= MIN(dat.[ProcessSetName]),\r\n\t[ProcessSetFullName]= MIN(dat.[Proc" +
"essSetFullName]),\r\n\t[Duration]\t\t\t= AVG(CONVERT(BIGINT, ISNULL(DATEDIFF(ss, dat.[S" +
"tartDate], dat.[FinishDate]), 0))),\r\n\t[InstanceCount]\t\t= COUNT(1)\r\nFROM\r\n(\r\n");
		
		base.TransformText();
		
Write("\t\r\n) AS dat\r\nGROUP BY\r\n");
		
		// This must mirror the column choice above: a bare dat.[ProcessVersion] in the SELECT is
		// only valid when it is also grouped on.
		if(_hasVersion){
			
Write("\tdat.[ProcessVersion],\r\n");
		
		}
		
Write("\tdat.[ProcessSetID]\r\n\r\n");
            return this.GenerationEnvironment.ToString();
    }

		public ProcInstSummaryByProcSet(bool hasProcessFullName, bool hasStartDate, bool hasFinishDate, UserParticipationEnum participation, bool hasStatusCsv, bool hasUserCsv, bool hasVersion, string serverLogDb, string identityDb)
			: base(hasProcessFullName, hasStartDate, hasFinishDate, participation, hasStatusCsv, hasUserCsv, hasVersion, serverLogDb, identityDb)
		{
		}
	}
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
	internal class UserPerformanceDetail : UserPerformanceBase
	{
public override string TransformText()
    {
		
Write("\r\nSELECT \r\n\t[ProcessSetID],\r\n\t[ProcessSetName],\r\n\t[ProcessSetFolder],\r\n\t[ProcessSetF" +
"ullName],\r\n\r\n\t[ProcessID],\r\n\t\r\n\t[ProcessInstanceID],\r\n\r\n\t[ActivityID],\r\n\t[Activit" +
"yName],\r\n\t[ActivityDescription],\r\n\r\n\t[ActivityInstanceID],\r\n\t[StartDate],\r\n\t[Fi" +
"nishDate],\r\n\t[ProcessVersion],\r\n\t[Duration],\r\n\t\r\n\t[DestinationID],\r\n\t[DestinationU" +
"ser],\r\n\t[FinalAction],\r\n\r\n\t[Status],\r\n\t[DestinationUserDisplay] = idx.[DisplayName]" +
"\r\nFROM\r\n(\r\n\tSELECT\r\n\t\tdat.[ProcessSetID],\r\n\t\tdat.[ProcessSetName],\r\n\t\tdat.[ProcessSetF" +
"older],\r\n\t\tdat.[ProcessSetFullName],\r\n\r\n\t\tdat.[ProcessID],\r\n\t\t--dat.[ExecutingProcessID]" +
",\r\n\t\r\n\t\tdat.[ProcessInstanceID],\r\n\r\n\t\tdat.[ActivityID],\r\n\t\tdat.[ActivityName],\r\n\t\tdat" +
".[ActivityDescription],\r\n\r\n\t\tdat.[ActivityInstanceID],\r\n\t\tdat.[StartDate],\r\n\t\tdat.[Finish" +
"Date],\r\n\t\tdat.[ProcessVersion],\r\n\t\t[Duration]  = ISNULL(DATEDIFF(ss, dat.[StartDate], " +
"dat.[FinishDate]), 0),\r\n\t\r\n\t\tdat.[DestinationID],\r\n\t\tdat.[DestinationUser],\r\n\t\tdat.[Fi" +
"nalAction],\r\n\r\n\t\tdat.[Status]\r\n\tFROM\r\n\t(\r\n\t");
		
		base.TransformText();
		
// The identity database text is written directly before [Identity].[Identity] with no separator,
// so any qualifying dot has to be part of _identityDb.
Write("\t) AS dat\r\n) AS UserPerfDetail\r\nINNER JOIN ");
		this.Write(this.ToStringHelper.ToStringWithCulture(_identityDb));
		
// Being an INNER JOIN, detail rows whose DestinationUser has no identity row with Type 1 are
// dropped from the result.
Write("[Identity].[Identity] AS idx \r\n\tON idx.[FQN] = UserPerfDetail.[DestinationUser]\r\n\tAND id" +
"x.[Type] = 1\r\n\r\n");
            return this.GenerationEnvironment.ToString();
    }

		public UserPerformanceDetail(bool hasUserCsv, bool hasStartDate, bool hasFinishDate, bool hasProcessInstanceID, bool hasVersion, string serverLogDb, string identityDb)
			: base(hasUserCsv, hasStartDate, hasFinishDate, hasProcessInstanceID, hasVersion, serverLogDb, identityDb)
		{
		}
	}
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
	internal class UserPerformanceSummaryByAct : UserPerformanceBase
	{
public override string TransformText()
    {
		
Write("SELECT \r\n\t[DestinationUser],\r\n\t[ProcessVersion],\r\n\t[Duration],\r\n\t[InstanceCount],\r" +
"\n\t[DestinationUserDisplay] = idx.[DisplayName]\r\nFROM\r\n(\r\n\tSELECT\r\n\t\tdat.[Destination" +
"User],\r\n\t\t[ProcessVersion]\t\t= ");
		// The same version rule as the process-set summary applies, grouped per destination user
		// instead of per process set.
		this.Write(this.ToStringHelper.ToStringWithCulture(_hasVersion ? "dat.[ProcessVersion]" : "MAX(dat.[ProcessVersion])"));
		
Write(",\r\n\t\t[Duration]\t\t\t\t= AVG(CONVERT(BIGINT, ISNULL(DATEDIFF(ss, dat.[StartDate], d" +
"at.[FinishDate]), 0))),\r\n\t\t[InstanceCount]\t\t\t= COUNT(1)\r\n\tFROM\r\n\t(\r\n\t");
		
		base.TransformText();
		
Write("\t\r\n\t) AS dat\r\n\tGROUP BY \r\n\t");
		
		// As above, the optional version grouping keeps the non-aggregated ProcessVersion column
		// valid.
		if(_hasVersion){
			
Write("\tdat.[ProcessVersion],\r\n\t");
		
		}
		
Write("\t\tdat.[DestinationUser]\r\n) AS UserPerfByAct\r\nINNER JOIN ");
		this.Write(this.ToStringHelper.ToStringWithCulture(_identityDb));
		
// Summary rows for users with no Type 1 identity match are removed by this INNER JOIN, so
// InstanceCount totals can be smaller than the inner query's rows.
Write("[Identity].[Identity] AS idx \r\n\tON idx.[FQN] = UserPerfByAct.[DestinationUser]\r\n\tAND idx" +
".[Type] = 1\r\n\r\n");
            return this.GenerationEnvironment.ToString();
    }

		public UserPerformanceSummaryByAct(bool hasUserCsv, bool hasStartDate, bool hasFinishDate, bool hasProcessInstanceID, bool hasVersion, string serverLogDb, string identityDb)
			: base(hasUserCsv, hasStartDate, hasFinishDate, hasProcessInstanceID, hasVersion, serverLogDb, identityDb)
		{
		}
	}
}
