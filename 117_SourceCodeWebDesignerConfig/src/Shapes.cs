/*
 * Reads shape rows from the Designer.GetShapes stored procedure and returns them as a JSON string.
 * GetShapes puts one container item in the result, adds one child item per row, and uses
 * GetSafeString for the optional sprite columns before serializing with Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.ServerProvider;
using Newtonsoft.Json;
namespace SourceCode.WebDesigner.Config
{
    public class Shapes
    {
        

        /// <summary>
        /// Returns List of Stage templates
        /// </summary>
        /// <returns>JSON formatted string</returns>
        public string GetShapes()
        {
            // The connection is disposed when the block ends, including after the return.
            using (SQLConnectionClass sql = new SQLConnectionClass(string.Empty))
            {
                System.Data.DataTable dt = sql.ExecuteStoredProcedure(true, "[Designer].[GetShapes]", null);
                ItemProviderResult<ToolboxWorkflowLogicalShapeItem> result = new ItemProviderResult<ToolboxWorkflowLogicalShapeItem>();
                var items = result.update.items;
                var layoutStageItem_ = new ToolboxWorkflowLogicalShapeItem()
                {
                    items = new SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<ToolboxWorkflowLogicalShapeItem>()
                };
                items.Add(layoutStageItem_);
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    // Each row becomes a child of the first item in result.update.items, which the
                    // code expects to be the container added above.
                    var elements = result.update.items[0].items;
                    var layoutStageItem = new ToolboxWorkflowLogicalShapeItem()
                    {
                        uniqueIdentifier = (int)dr["Id"],
                        name = (string)dr["Name"],
                        title = Shapes_Resources.ResourceManager.GetString((string)dr["TitleToken"]),
                        section = Shapes_Resources.ResourceManager.GetString("WorkflowToolbox_Plugin_Logic_Section"),
                        templateName = (string)dr["TemplateName"],
                        spriteSheetLocation = GetSafeString(dr["SpriteSheetLocation"]),
                        spriteImageLocation = GetSafeString(dr["SpriteImageLocation"]),
                        spriteClass = GetSafeString(dr["SpriteClass"])
                    };

                    elements.Add(layoutStageItem);

                }
                
                // Null and default-valued properties are left out of the JSON, and reference loops
                // are skipped instead of throwing.
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                };
                return Newtonsoft.Json.JsonConvert.SerializeObject(result, jsonSettings);

            }
        }

        private String GetSafeString(object value)
        {
            // DBNull becomes an empty string, and a value that is neither null nor a string fails
            // the cast.
            if (value == System.DBNull.Value)
            {
                return String.Empty;
            }
            return (string)value;
        }
    }
}
