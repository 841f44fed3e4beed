/*
 * Produces a fixed T-SQL UPDATE that sets [Value] on the [WebAPI].[CORSSetting] row whose [ID]
 * equals @ID and stamps [LastModified]. No field or argument feeds the output, so the text has the
 * same shape every time, and the caller must bind @Value and @ID.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Queries
{
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateCorsSetting.tt"
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    internal class UpdateCorsSetting : UpdateCorsSettingBase
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public virtual string TransformText()
        {
            this.Write("\r\n-- Even though this update contains a single column, this T4 template exists as a e" +
                    "stablished \r\n-- pattern that updates usually need to be dynamic in nature because" +
                    " you may only want to update certain columns.\r\nUPDATE [cs]\r\nSET\r\n\t[cs].[Value" +
                    "] = @");
            
            #line 8 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateCorsSetting.tt"
            // Writes the bare name Value after the @ already written, giving @Value. This matches
            // DataConstants.Programmabilitiy.WebApiUpdateCorsSetting.ValueInput.
            this.Write(this.ToStringHelper.ToStringWithCulture("Value"));
            
            #line default
            #line hidden
            // SYSUTCDATETIME() stamps LastModified from the database server's UTC clock rather
            // than from a caller-supplied value.
            this.Write("\r\n    ,[cs].[LastModified] = SYSUTCDATETIME()\r\nFROM \r\n\t[WebAPI].[CORSSetting] " +
                    "[cs]\r\nWHERE\r\n\t[ID] = @");
            
            #line 12 "..\..\Source\SourceCode.SmartObjects.Services.WebApiSettings\Data\Queries\UpdateCorsSetting.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture("ID"));
            
            #line default
            #line hidden
            return this.GenerationEnvironment.ToString();
        }
    }
    
    #line default
    #line hidden
}
