/*
 * Adds a data entry of a given type to an existing category on the server reached through the
 * connection string. Four required target parameters give the parent category path, the object
 * name, the data and the data type name. The action returns true only when the data is added
 * without an exception, and it logs any failure.
 */
using System;
using SourceCode.Categories.Client;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.WorkflowSteps
{
    public class CreateData : ActionBase
    {
        private string _connectionString;

        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ParentCategoryPath", true) {Required = true, DesiredvalueType = DesiredValueType.String},
            new TargetParameter("ObjectName", true) {Required = true, DesiredvalueType = DesiredValueType.String},
            new TargetParameter("Data", true) {Required = true, DesiredvalueType = DesiredValueType.String},
            new TargetParameter("DataType", true) {Required = true, DesiredvalueType = DesiredValueType.String}
        };

        [ActionProperty(true, DesiredValueType = DesiredValueType.K2ConnectionString)]
        public string ConnectionString
        {
            get
            {
                // The stored value is first looked up as a variable name. When that lookup yields
                // null or empty, the stored value itself is the connection string.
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
                    var objectName = target.GetValue(TargetParameters["ObjectName"], true);
                    var data = target.GetValue(TargetParameters["Data"], true);
                    var dataType = target.GetValue(TargetParameters["DataType"], true);
                    var catMgr = serverInstance.GetCategoryManager(1, false);
                    // The parent category is found by its backslash-separated display path, for
                    // example "Root\Apps".
                    var myCat = catMgr.Categories.GetCategoryById(serverInstance.GetCategoryIdFromDisplayName(1, parentCategory, "\\", false));

                    // The DataType text must name a CategoryServer.dataType member, and this
                    // TryParse is case-sensitive. A value that doesn't match throws, so the catch
                    // below logs it and the action returns false.
                    if (!Enum.TryParse(dataType, out CategoryServer.dataType type))
                        throw new InvalidOperationException("Invalid category data type.");

                    serverInstance.AddCategoryData(myCat, data, type, objectName);

                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("Could not create data: {0}", ex);
            }

            Log.WriteUnindent("CreateData, result: {0}", isSuccess);
            return isSuccess;
        }
    }
}
