/*
 * Creates a category under a parent path on the server reached through the connection string,
 * unless a category already exists at that path. Three required target parameters supply the
 * parent path, the name and the display name. The action returns true when the category already
 * exists or was added, and false when any step throws.
 */
using System;
using SourceCode.Categories.Client;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.WorkflowSteps
{
    public class CreateCategory : ActionBase
    {
        private string _connectionString;

        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ParentCategoryPath", true) {Required = true, DesiredvalueType = DesiredValueType.String},
            new TargetParameter("Name", true) {Required = true, DesiredvalueType = DesiredValueType.String},
            new TargetParameter("DisplayName", true) {Required = true, DesiredvalueType = DesiredValueType.String}
        };

        [ActionProperty(true, DesiredValueType = DesiredValueType.K2ConnectionString)]
        public string ConnectionString
        {
            // The stored value is first treated as a variable name. If the variable store has no
            // non-empty value for it, the stored value itself is used as the connection string.
            get
            {
                var value = VariableStore.Store.GetVariable(_connectionString);
                if (string.IsNullOrEmpty(value))
                    value = _connectionString;

                return value;
            }
            set => _connectionString = value;
        }

        public override bool Execute(Target target)
        {
            var isSuccess = false;
            try
            {
                using (var context = new ConnectionHelper.ConnectionContext(ConnectionString))
                {
                    var serverInstance = ConnectionHelper.GetServerInstance<CategoryServer>(context);
                    var parentCategory = target.GetValue(TargetParameters["ParentCategoryPath"], true);
                    var categoryDisplayName = target.GetValue(TargetParameters["DisplayName"], true);
                    var categoryName = target.GetValue(TargetParameters["Name"], true);
                    // Parent and name are joined with a backslash to match the separator passed to
                    // the lookup below. For example, parent "Root\Apps" and name "Tools" give
                    // "Root\Apps\Tools".
                    var categoryPath = parentCategory + "\\" + categoryName;
                    var categoryId = serverInstance.GetCategoryIdFromDisplayName(1, categoryPath, "\\", false);
                    // A result of -1 means no category exists at that path, so one is created.
                    // Otherwise nothing changes and the action still succeeds.
                    if (categoryId == -1)
                    {
                        var catMgr = serverInstance.GetCategoryManager(1, false);
                        // The parent is resolved by its display path using the same separator, and
                        // the new category is attached to it before it is added.
                        var myCat = catMgr.Categories.GetCategoryById(serverInstance.GetCategoryIdFromDisplayName(1, parentCategory, "\\", false));
                        var newCat = catMgr.NewCategory();
                        newCat.Name = categoryName;
                        newCat.Metadata.DisplayName = categoryDisplayName;
                        newCat.SetParentCategory(myCat);
                        serverInstance.AddCategory(newCat);
                    }

                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("Could not create category: {0}", ex);
            }

            Log.WriteUnindent("CreateCategory, result: {0}", isSuccess);
            return isSuccess;
        }
    }
}
