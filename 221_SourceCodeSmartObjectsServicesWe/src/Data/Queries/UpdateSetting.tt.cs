/*
 * Builds the text of a T-SQL UPDATE on the [WebAPI].[Setting] rows whose [Name] equals @Name,
 * writing only the columns named in the set given to the constructor. TransformText first emits
 * the SET list for Description and Value, which always ends with LastModified = SYSUTCDATETIME().
 * It then emits a WHERE clause that also requires at least one chosen column to differ from its
 * new value. Two flags carry state between the steps: _addComma separates SET items, and _addOr
 * joins the comparison conditions.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Queries
{
    #line 1 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
    using System.Collections.Generic;
    
    #line default
    #line hidden
    using System.Linq;
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 2 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    internal class UpdateSetting : UpdateSettingBase
    {
#line hidden

        /// <summary>
        /// Only the entries "Description" and "Value" change the output, and they are matched under
        /// the set's own comparer. The set is stored by reference; if it is null, TransformText
        /// throws NullReferenceException at its first Contains call.
        /// </summary>
        private HashSet<string> _updateColumns;
        /// <summary>
        /// Becomes true once a SET item is written, so the next item, including the final
        /// LastModified, gets a leading comma.
        /// </summary>
        private bool _addComma;
        /// <summary>
        /// Becomes true once a change comparison is written, so the next comparison is joined with
        /// OR.
        /// </summary>
        private bool _addOr;

        public UpdateSetting(HashSet<string> updateColumns)
        {
            _updateColumns = updateColumns;
        }

        /// <summary>
        /// Create the template output
        /// </summary>
        public virtual string TransformText()
        {
            this.Write("\r\nUPDATE [s]\r\nSET\r\n");
            
            #line 15 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 // Example with {"Description", "Value"}: the SET list becomes [s].[Description] = @Description,
 // [s].[Value] = @Value, [s].[LastModified] = SYSUTCDATETIME(). With {"Value"} alone, only the
 // Value line and the LastModified line remain, with one comma between them.
 if (_updateColumns.Contains("Description")) { 
            
            #line default
            #line hidden
            this.Write("\t[s].[Description] = @");
            
            #line 16 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("Description"));
            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 17 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 18 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 } 
            
            #line default
            #line hidden
            
            #line 19 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 if (_updateColumns.Contains("Value")) { 
            
            #line default
            #line hidden
            
            #line 20 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 // True here only when the Description assignment was written just above.
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 20 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t[s].[Value] = @");
            
            #line 21 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("Value"));
            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 22 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
            _addComma = true; 
            
            #line default
            #line hidden
            
            #line 23 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 } 
            
            #line default
            #line hidden
            
            #line 24 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 // The comma before LastModified depends only on whether Description or Value was written.
 if (_addComma) { 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 24 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 } 
            
            #line default
            #line hidden
            this.Write("    [s].[LastModified] = SYSUTCDATETIME()\r\nFROM \r\n\t[WebAPI].[Setting] [s]\r\nWHER" +
                    "E\r\n\t[Name] = @");
            
            #line 28 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("Name"));
            
            #line default
            #line hidden
            // Opens the change test. Rows whose chosen columns already hold the new values are
            // skipped, so LastModified is not moved by an update that changes nothing.
            this.Write("\r\n\tAND (\r\n");
            
            #line 30 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 if (_updateColumns.Contains("Description")) { 
            
            #line default
            #line hidden
            // COALESCE on both sides maps NULL to an empty string. A NULL compared with ''
            // therefore counts as unchanged, and a change from NULL to text compares as true
            // instead of yielding UNKNOWN.
            this.Write("\t\tCOALESCE([s].[Description], \'\') != COALESCE(@");
            
            #line 31 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("Description"));
            
            #line default
            #line hidden
            this.Write(", \'\')\r\n");
            
            #line 32 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
            _addOr = true; 
            
            #line default
            #line hidden
            
            #line 33 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 } 
            
            #line default
            #line hidden
            
            #line 34 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 if (_updateColumns.Contains("Value")) { 
            
            #line default
            #line hidden
            
            #line 35 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 // OR is written only after the Description test, giving Description differs OR Value differs when
 // both columns are chosen.
 if (_addOr) { 
            
            #line default
            #line hidden
            this.Write("OR ");
            
            #line 35 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 } 
            
            #line default
            #line hidden
            this.Write("COALESCE([s].[Value], \'\') != COALESCE(@");
            
            #line 36 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("Value"));
            
            #line default
            #line hidden
            this.Write(", \'\')\r\n");
            
            #line 37 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
            _addOr = true; 
            
            #line default
            #line hidden
            
            #line 38 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateSetting.tt"
 } 
            
            #line default
            #line hidden
            // Closes the parenthesised group opened after the Name test, so the OR stays inside
            // the AND.
            this.Write("\t)");
            return this.GenerationEnvironment.ToString();
        }
    }
    
    #line default
    #line hidden
}
