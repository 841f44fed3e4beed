/*
 * Builds the text of a T-SQL batch that upserts [WebAPI].[PublishedObject] rows for every GUID in
 * the table-valued parameter @SmartObjectGuids. TransformText walks the same six optional columns
 * three times, in the same order: for the MERGE update's SET list, for the INSERT column list and
 * for the VALUES list. The _addComma flag is shared across these passes and decides whether a
 * comma precedes the next item. The three lists must keep that column order, or INSERT columns and
 * values would pair up wrongly. The batch wraps the MERGE in a transaction it opens and commits
 * only when the caller has none.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Queries
{
    #line 1 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
    using System.Collections.Generic;
    
    #line default
    #line hidden
    using System.Linq;
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 2 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    internal class UpsertPublishedObject : UpsertPublishedObjectBase
    {
#line hidden

        /// <summary>
        /// Names of the optional columns to write, matched with Contains under the set's own
        /// comparer. Entries other than the six names tested below have no effect. If the set is
        /// null, TransformText throws NullReferenceException at its first Contains call.
        /// </summary>
        private HashSet<string> _updateColumns;
        /// <summary>
        /// True once an item has been written to the list being built, so the next item gets a
        /// leading comma. TransformText resets or forces it at the start of each of the three
        /// lists.
        /// </summary>
        private bool _addComma;

        /// <summary>
        /// Keeps a reference to the caller's set rather than a copy, so changes made to it before
        /// TransformText still shape the output.
        /// </summary>
        public UpsertPublishedObject(HashSet<string> updateColumns)
        {
            _updateColumns = updateColumns;
        }

        /// <summary>
        /// Create the template output
        /// </summary>
        public virtual string TransformText()
        {
            // SET NOCOUNT ON stops row-count messages, and SET XACT_ABORT ON makes a run-time
            // error doom the whole transaction. @UseAmbientTran records @@TRANCOUNT before
            // anything starts, so later steps know whether a caller's transaction was already
            // open; at 0 a local transaction is begun. USING @SmartObjectGuids with
            // [source].[Value] requires @SmartObjectGuids to be a table-valued parameter with a
            // Value column.
            this.Write("\r\nBEGIN\r\n\r\n\tSET NOCOUNT ON;\r\n\tSET XACT_ABORT ON;\r\n\tDECLARE @UseAmbientTran " +
                    "INT = @@TRANCOUNT;\r\n\r\n\tBEGIN TRY\r\n\r\n\t\tIF @UseAmbientTran = 0 BEGIN TRANSACTION" +
                    "; -- Create local transaction if no transaction exists.\r\n\t\t\r\n\t\tMERGE [WebAPI].[" +
                    "PublishedObject] AS [target]\r\n\t\tUSING @SmartObjectGuids AS [source]\r\n\t\tON [sour" +
                    "ce].[Value] = [target].[SmartObjectGUID]\r\n\t\tWHEN MATCHED THEN\r\n\t\t\tUPDATE \r\n\t\t\t\t" +
                    "SET \r\n\t\t\t\t");
            // Reset before the SET list so that its first item gets no leading comma. Without the
            // reset, a true value left from an earlier call would put a comma straight after SET.
            _addComma = false;
            this.Write("\t\t\t\t");
            
            #line 41 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // Each optional column follows the same steps: a comma if something precedes it, an assignment
 // from the parameter of the same name, then _addComma = true. Example with {"SmartObjectMethod",
 // "RESTIsExcluded"}: the SET list becomes [SmartObjectMethod] = @SmartObjectMethod,
 // [RESTIsExcluded] = @RESTIsExcluded, [LastModified] = SYSUTCDATETIME().
 if (_updateColumns.Contains("SmartObjectMethod")) { 
            
            #line default
            #line hidden
            
            #line 42 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 42 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            // Writes the column and the @ prefix, and the next Write adds the name. The SQL
            // therefore expects a parameter named exactly @SmartObjectMethod, whose value never
            // appears in the SQL text.
            this.Write("\t\t\t\t\t[SmartObjectMethod] = @");
            
            #line 43 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("SmartObjectMethod"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 44 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 45 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 46 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // Tested independently of SmartObjectMethod. When that column was absent, _addComma is still
 // false, and this assignment opens the SET list without a comma.
 if (_updateColumns.Contains("SmartObjectPrimaryKey")) { 
            
            #line default
            #line hidden
            
            #line 47 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 47 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            // Every matched row gets the same @SmartObjectPrimaryKey value, because the value is a
            // scalar parameter rather than a column of [source].
            this.Write("\t\t\t\t\t[SmartObjectPrimaryKey] = @");
            
            #line 48 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("SmartObjectPrimaryKey"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 49 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 50 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 51 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // Each flag column is set on its own, so the batch can change ODataIsIncluded without touching
 // ODataIsExcluded. On matched rows, columns left out of the set keep their stored values.
 if (_updateColumns.Contains("ODataIsIncluded")) { 
            
            #line default
            #line hidden
            
            #line 52 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 52 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t[ODataIsIncluded] = @");
            
            #line 53 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("ODataIsIncluded"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 54 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 55 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 56 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // The comma here depends on whether any of the three earlier columns was written. With
 // {"ODataIsExcluded"} alone, _addComma is false at this point and the SET list starts with
 // [ODataIsExcluded].
 if (_updateColumns.Contains("ODataIsExcluded")) { 
            
            #line default
            #line hidden
            
            #line 57 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 57 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t[ODataIsExcluded] = @");
            
            #line 58 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("ODataIsExcluded"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 59 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 60 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 61 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // The name tested and the parameter name written are the same string, RESTIsIncluded, so the set
 // entry must match this spelling under the set's comparer.
 if (_updateColumns.Contains("RESTIsIncluded")) { 
            
            #line default
            #line hidden
            
            #line 62 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 62 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t[RESTIsIncluded] = @");
            
            #line 63 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("RESTIsIncluded"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 64 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 65 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 66 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // This is the last optional column in the SET list; after it, _addComma is true if any of the six
 // was written.
 if (_updateColumns.Contains("RESTIsExcluded")) { 
            
            #line default
            #line hidden
            
            #line 67 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 67 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t[RESTIsExcluded] = @");
            
            #line 68 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("RESTIsExcluded"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 69 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 70 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t");
            
            #line 71 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // With an empty set, _addComma is still false here, so the SET list is just [LastModified] =
 // SYSUTCDATETIME() and the UPDATE branch still has one assignment.
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 71 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            // Ends the SET list, then opens the branch that inserts a row for each source GUID
            // with no matching target row. If a GUID appears twice in @SmartObjectGuids and
            // matches an existing row, SQL Server raises an error for updating the same row twice,
            // and control passes to the CATCH block.
            this.Write("\t\t\t\t\t[LastModified] = SYSUTCDATETIME()\r\n\t\tWHEN NOT MATCHED THEN\r\n\t\t\tINSE" +
                    "RT \r\n\t\t\t(\r\n\t\t\t\t");
            
            #line 73 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            // Forced true because [SmartObjectGUID] is always the first INSERT column, so every
            // column after it needs a comma.
            _addComma = true; 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t[SmartObjectGUID] \r\n\t\t\t\t");
            
            #line 74 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // The INSERT column list repeats the six tests in the SET list's order. The VALUES list below
 // uses that same order, so each value lands in its column.
 if (_updateColumns.Contains("SmartObjectMethod")) { 
            
            #line default
            #line hidden
            
            #line 75 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // Always true here because [SmartObjectGUID] precedes this test, so unlike in the SET list every
 // optional INSERT column gets a comma.
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 75 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t[SmartObjectMethod]\r\n\t\t\t\t");
            
            #line 76 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 77 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 78 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // Columns left out of the set are also left out of the INSERT, so SQL Server fills them with
 // their column default or NULL for new rows.
 if (_updateColumns.Contains("SmartObjectPrimaryKey")) { 
            
            #line default
            #line hidden
            
            #line 79 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 79 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t[SmartObjectPrimaryKey]\r\n\t\t\t\t");
            
            #line 80 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 81 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 82 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_updateColumns.Contains("ODataIsIncluded")) { 
            
            #line default
            #line hidden
            
            #line 83 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 83 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t[ODataIsIncluded]\r\n\t\t\t\t");
            
            #line 84 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 85 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 86 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_updateColumns.Contains("ODataIsExcluded")) { 
            
            #line default
            #line hidden
            
            #line 87 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 87 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t[ODataIsExcluded]\r\n\t\t\t\t");
            
            #line 88 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 89 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 90 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_updateColumns.Contains("RESTIsIncluded")) { 
            
            #line default
            #line hidden
            
            #line 91 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 91 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t[RESTIsIncluded]\r\n\t\t\t\t");
            
            #line 92 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 93 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 94 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_updateColumns.Contains("RESTIsExcluded")) { 
            
            #line default
            #line hidden
            
            #line 95 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 95 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t[RESTIsExcluded]\r\n\t\t\t\t");
            
            #line 96 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 97 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t");
            
            #line 98 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // By this point _addComma is always true, since it was forced at the [SmartObjectGUID] step, so
 // the comma before [LastModified] is always written.
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 98 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            // Closes the column list and starts VALUES. The column count so far is two, for
            // [SmartObjectGUID] and [LastModified], plus one for each optional column present.
            this.Write("\t\t\t\t\t[LastModified]\r\n\t\t\t)\r\n\t\t\tVALUES \r\n\t\t\t(\r\n\t\t\t");
            
            #line 100 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            // Forced true because [source].[Value] is always the first value, pairing with
            // [SmartObjectGUID].
            _addComma = true; 
            
            #line default
            #line hidden
            // Takes the key from the current source row. Each inserted row gets its own GUID,
            // while the other values come from the shared scalar parameters.
            this.Write("\t\t\t\t[source].[Value] \r\n\t\t\t\t");
            
            #line 101 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // VALUES mirrors the INSERT column list test for test. Example with {"SmartObjectPrimaryKey",
 // "ODataIsIncluded"}: the columns are ([SmartObjectGUID], [SmartObjectPrimaryKey],
 // [ODataIsIncluded], [LastModified]) and the values are ([source].[Value],
 // @SmartObjectPrimaryKey, @ODataIsIncluded, SYSUTCDATETIME()).
 if (_updateColumns.Contains("SmartObjectMethod")) { 
            
            #line default
            #line hidden
            
            #line 102 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // Always true here because [source].[Value] precedes it, matching the leading comma given to the
 // same column in the INSERT list.
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 102 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            // Only the @ and the parameter name are emitted; the caller must supply a parameter of
            // that name for the insert to succeed.
            this.Write("\t\t\t\t\t@");
            
            #line 103 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("SmartObjectMethod"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 104 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 105 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 106 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_updateColumns.Contains("SmartObjectPrimaryKey")) { 
            
            #line default
            #line hidden
            
            #line 107 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 107 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t@");
            
            #line 108 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("SmartObjectPrimaryKey"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 109 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 110 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 111 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_updateColumns.Contains("ODataIsIncluded")) { 
            
            #line default
            #line hidden
            
            #line 112 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 112 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t@");
            
            #line 113 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("ODataIsIncluded"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 114 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 115 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 116 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_updateColumns.Contains("ODataIsExcluded")) { 
            
            #line default
            #line hidden
            
            #line 117 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 117 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t@");
            
            #line 118 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("ODataIsExcluded"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 119 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 120 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 121 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_updateColumns.Contains("RESTIsIncluded")) { 
            
            #line default
            #line hidden
            
            #line 122 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 122 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t@");
            
            #line 123 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("RESTIsIncluded"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 124 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 125 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            
            #line 126 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // This is the last optional value; when present, it supplies the same @RESTIsExcluded to every
 // inserted row.
 if (_updateColumns.Contains("RESTIsExcluded")) { 
            
            #line default
            #line hidden
            
            #line 127 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 127 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t\t@");
            
            #line 128 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("RESTIsExcluded"));
            
            #line default
            #line hidden
            this.Write("\r\n\t\t\t\t");
            
            #line 129 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 130 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t\t\t");
            
            #line 131 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 // Always true here, as in the INSERT column list, so SYSUTCDATETIME() is always preceded by a
 // comma and lines up with [LastModified].
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 131 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpsertPublishedObject.tt"
 } 
            
            #line default
            #line hidden
            // Closes VALUES and the MERGE, then commits only a transaction this batch began
            // itself. In CATCH, the batch rolls back when XACT_STATE() is -1 (uncommittable) or 1
            // (committable) and the transaction is local. A transaction the caller opened is
            // neither committed nor rolled back here; with XACT_ABORT ON it is left doomed after
            // an error, so the caller has to roll it back. The CATCH block then runs
            // [Utility].[ErrorRethrow].
            this.Write("\t\t\t\t\tSYSUTCDATETIME()\r\n\t\t\t);\r\n\r\n\t\tIF @UseAmbientTran = 0 COMMI" +
                    "T; -- Commit locally created transaction\r\n\tEND TRY\r\n\tBEGIN CATCH\r\n\t\t-- Rollb" +
                    "ack current transaction when we have an Un-committable(-1) OR a Committable(1) l" +
                    "ocal transaction\r\n\t\tIF (XACT_STATE() <> 0 AND @UseAmbientTran = 0) ROLLBACK;\r\n\r\n\t" +
                    "\tEXEC [Utility].[ErrorRethrow]; -- Error handling. *NOTE: THROW statement is only" +
                    " supported for SQL2012 onwards;\r\n\tEND CATCH\r\n\r\nEND;");
            return this.GenerationEnvironment.ToString();
        }
    }
    
    #line default
    #line hidden
}
