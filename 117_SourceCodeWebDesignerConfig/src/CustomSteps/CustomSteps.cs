/*
 * Stores, reads and deletes custom workflow steps, keeping three stores in step: the category
 * server, the authorization server and the web workflow database, which is reached through stored
 * procedures. A save trims and validates the step, checks and sanitizes its SVG icon, and then
 * updates the step when one with the same ToolboxPath and Name exists. Otherwise it creates one in
 * a fixed order: category chain and category data first, then an authorization object, then the
 * designer rows in one transaction. Category and authorization work is rolled back if a later
 * phase throws. A delete checks rights, removes the designer rows in a transaction, and then
 * removes the step's authorization object, category data and any emptied categories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Authentication;
using SourceCode.Authorization;
using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Categories.Client;
using SourceCode.Data;
using SourceCode.Designer.Client;
using SourceCode.Designer.Client.CustomSteps;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.WebDesigner.Config.Properties;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.WebDesigner.Config.CustomSteps
{
    /// <summary>
    /// Class that manages persistence for custom steps. This includes CRUD operations. This class also depends on Categories.
    /// </summary>
    public class CustomSteps : ICustomStepManager, ICustomStepProvider
    {
        /// <summary>
        /// Every database method builds its own Dac from these settings and disposes it in a using
        /// block, so no connection is held between calls.
        /// </summary>
        private DacSettings _dacSettingsWorkflowDesignerSql;

        /// <summary>
        /// Rights masks passed to IsAuthorizedForObject. Each is a single bit because 2 shifted
        /// left by n equals 1 shifted left by n+1, so delete is bit 27, modify is bit 28 and create
        /// is bit 24.
        /// </summary>
        private const long _deleteRights = (((long)2) << 26);
        private const long _modifyRights = (((long)2) << 27);
        private const long _createRights = (((long)2) << 23);

        public CustomSteps()
        {
            // Only the settings are built here; no connection is opened until a method calls
            // Create.
            _dacSettingsWorkflowDesignerSql = new DacSettings("WebWorkflowDB");
        }

        #region ICustomStepManager members

        /// <summary>
        /// Upserts a step. It returns a CustomStepResult carrying the analyzer result whether or
        /// not anything was written, so callers must inspect its errors instead of expecting an
        /// exception for a bad icon.
        /// </summary>
        public ICustomStepResult SaveCustomStep(ICustomStep customStep)
        {
            // Trimming runs before validation, so lengths are measured on trimmed values and the
            // existence lookup below uses the trimmed path and name; " Bank \ Loans " becomes
            // "Bank\Loans".
            TrimInputs(customStep);
            ValidateInputs(customStep, Method.Save);

            // The raw icon is analyzed first; sanitizing happens only after the analysis reports
            // no errors.
            var analyzer = new DefaultSvgAnalyzer();
            var result = analyzer.Analyze(customStep.Icon);

            //if we find errors we will not persist a save and just return a result object with our errors.
            if (result.Errors.Any())
            {
                return new CustomStepResult(customStep, result);
            }

            // The sanitized bytes replace the icon on the caller's object, so both the stored row
            // and the returned result carry them.
            customStep.Icon = analyzer.Sanitize(customStep.Icon);

            // A match on ToolboxPath and Name takes the update path, which also demands modify
            // rights. Changing either value therefore goes through the create path and builds a
            // new step.
            if (GetCustomStep(customStep.ToolboxPath, customStep.Name) != null)
            {
                UpdateCustomStep(customStep);
            }
            else
            {
                CreateNewCustomStep(customStep);
            }

            return new CustomStepResult(customStep, result);
        }

        /// <summary>
        /// Validates only name and path, then checks delete rights. It returns CleanupCategory's
        /// result after removing the designer rows, or false when no designer row exists for the
        /// pair.
        /// </summary>
        public bool DeleteCustomStep(ICustomStep customStep)
        {
            ValidateInputs(customStep, Method.Delete);
            // The rights check runs before the existence lookup and throws AuthenticationException
            // when no matching category data entry is found, so deleting a step unknown to the
            // category server throws instead of returning false.
            CheckStepAuthentication(customStep, Method.Delete);

            if (GetCustomStep(customStep.ToolboxPath, customStep.Name) != null)
            {
                using (var dac = _dacSettingsWorkflowDesignerSql.Create())
                {
                    // Both removals share one new transaction and commit together; the category
                    // server cleanup runs only after the commit and outside the transaction.
                    dac.ExecuteInTransaction(AmbientTransactionOption.New, trans =>
                    {
                        RemoveCustomWizardAndUnlink(customStep.Name, customStep.ToolboxPath, dac);
                        RemoveCustomWizardCategories(customStep.ToolboxPath, dac);
                        trans.Commit();
                    });
                }

                return CleanupCategory(customStep);
            }

            return false;
        }

        /// <summary>
        /// Returns the first row from the procedure mapped to a CustomStep, or null when there is
        /// none.
        /// </summary>
        public ICustomStep GetCustomStep(string toolboxPath, string name)
        {
            ValidateName(name);
            // Path validation also rejects the reserved first segments, so a lookup under "Basic"
            // or "Custom" throws ArgumentException instead of returning null.
            ValidateToolBoxPath(toolboxPath);

            CustomStep customStep = null;

            using (var dac = _dacSettingsWorkflowDesignerSql.Create())
            {
                using (var reader = dac.ExecuteReader(
                    "[Designer].[GetCustomStep]",
                    "ToolboxPath", toolboxPath,
                    "Name", name))
                {
                    customStep = BuildCustomStepResult(reader);
                }
            }

            return customStep;
        }

        /// <summary>
        /// Lists steps, optionally filtered by path. A non-empty path must pass the same validation
        /// as a save, and the result is an empty list when the reader has no rows.
        /// </summary>
        public IEnumerable<ICustomStep> GetCustomSteps(string toolboxPath = null)
        {
            if (!string.IsNullOrEmpty(toolboxPath))
            {
                ValidateToolBoxPath(toolboxPath);
            }
            else
            {
                // An empty string and null both reach the procedure as the same null parameter.
                toolboxPath = null;
            }

            var customStepList = new List<ICustomStep>();

            using (var dac = _dacSettingsWorkflowDesignerSql.Create())
            {
                using (var reader = dac.ExecuteReader(
                    "[Designer].[GetCustomSteps]",
                    "ToolboxPath", toolboxPath))
                {                    
                    customStepList = BuildCustomStepsResult(reader);
                }
            }

            return customStepList;
        }

        #endregion ICustomStepManager members

        #region public members

        /// <summary>
        /// Example: path "Bank\Loans" and name "Check Rate" give "bank\loans-check rate", which
        /// becomes "bank_loans-check_rate" after the replacements and lowercasing.
        /// </summary>
        public static string GetUniqueIdentifier(string toolboxPath, string name)
        {
            return string.Format($"{toolboxPath}-{name}")
                .Replace(" ", "_").Replace(@"\", "_").ToLower(); //we need to replace spaces and the path separators to created valid uniquely identifiable Ids within javascript.
        }

        #endregion public members

        #region private create custom step members

        /// <summary>
        /// One new Guid ties the step together: it becomes the category data value, the
        /// authorization object's id and the designer wizard's Guid. The stack receives only
        /// categories this call actually added.
        /// </summary>
        private void CreateNewCustomStep(ICustomStep customStep)
        {
            var stepGuid = Guid.NewGuid();
            var customStepId = -1;

            // Parents are pushed before children, so rollback pops and deletes children first; for
            // a new "Bank\Loans", Bank is pushed then Loans, and Loans is deleted before Bank.
            var categoryList = new Stack<Category>();

            AuthorizationObject authObject = null;
            Category cat = null;

            try
            {
                //The order of what is created first does matter.
                //Category needs to be created first that way if it fails we didn't create anything
                //Then Create the Authorization Object, otherwise we may have the categories but don't have permissions for them.
                //Then we can create the Designer Custom Steps.
                cat = CreateCategory(customStep.ToolboxPath, customStep.Name, stepGuid, categoryList);

                // A null result means the "Custom" root under "Workflow\Steps" was not found, in
                // which case the category phase changed nothing.
                if (cat == null)
                {
                    throw new Exception(Resource.ex_error_creating_category);
                }

                // The authorization object is parented to the leaf category's authorization
                // object, so the category must exist before this call.
                authObject = AuthorizeItem(stepGuid, cat.Guid, customStep.Name);
            }
            catch (Exception ex)
            {
                if (authObject != null)
                {
                    RollbackAuthorization(authObject);
                }
                //Anything that was in the list. Should contain only Categories that were created.
                if (categoryList.Count > 0)
                {
                    RollbackCategories(categoryList, stepGuid.ToString());
                }

                throw ex;
            }


            //Create Designer stuff
            try
            {
            // The three designer inserts run in one new transaction, each using the id returned by
            // the one before: category row, then wizard row, then step row.
            using (var dac = _dacSettingsWorkflowDesignerSql.Create())
            {
                var designerStepCategoryId = -1;
                var customWizardId = -1;

                dac.ExecuteInTransaction(AmbientTransactionOption.New, trans =>
                {
                    // The wizard row is linked to this category id and the step row to the wizard
                    // id; if any insert throws, the commit is never reached.
                    designerStepCategoryId = CreateDesignerCategory(customStep.ToolboxPath, dac);
                    customWizardId = CreateCustomStepAndLinkToEnvironments(stepGuid, customStep.Name, customStep.Description, designerStepCategoryId, dac);
                    customStepId = CreateCustomStep(customStep, customWizardId, dac);

                    trans.Commit();
                });
            }
            }
            catch
            {
                // Undo the authorization object and category work done above so nothing is left
                // behind when the designer rows could not be written.
                if (authObject != null)
                {
                    RollbackAuthorization(authObject);
                }

                // This runs even when the stack is empty, in which case it only removes the step's
                // category data by its Guid string.
                RollbackCategories(categoryList, stepGuid.ToString());

                throw;
            }
        }

        /// <summary>
        /// Trims each non-empty string field in place and ignores a null step, leaving
        /// ValidateInputs to reject it. A whitespace-only name becomes "" and then fails as
        /// required.
        /// </summary>
        private void TrimInputs(ICustomStep customStep)
        {
            if (customStep != null)
            {
                if (!string.IsNullOrEmpty(customStep.Name))
                {
                    customStep.Name = customStep.Name.Trim();
                }

                if (!string.IsNullOrEmpty(customStep.Description))
                {
                    customStep.Description = customStep.Description.Trim();
                }

                if (!string.IsNullOrEmpty(customStep.ServiceObject))
                {
                    customStep.ServiceObject = customStep.ServiceObject.Trim();
                }

                if (!string.IsNullOrEmpty(customStep.ServiceType))
                {
                    customStep.ServiceType = customStep.ServiceType.Trim();
                }

                if (!string.IsNullOrEmpty(customStep.ServiceMethod))
                {
                    customStep.ServiceMethod = customStep.ServiceMethod.Trim();
                }

                // Each segment between backslashes is trimmed separately. Empty segments are kept,
                // so "\Bank" stays "\Bank" and its empty first segment is later rejected as
                // required.
                if (!string.IsNullOrEmpty(customStep.ToolboxPath))
                {                    
                    var categories = customStep.ToolboxPath.Split(new string[] { @"\" }, StringSplitOptions.None);
                    var result = string.Empty;

                    for (int i = 0; i < categories.Length; i++)
                    {
                        if (i == 0)
                        {
                            result = categories[i].Trim();
                        }
                        else
                        {
                            result += @"\" + categories[i].Trim();
                        }
                    }

                    customStep.ToolboxPath = result;
                }
            }
        }
        #endregion private create custom step members
               
        #region private update members

        /// <summary>
        /// Repeats the full validation and then requires modify rights on the step's category data
        /// entry before writing. A missing entry or missing rights throws AuthenticationException
        /// before the transaction starts.
        /// </summary>
        private void UpdateCustomStep(ICustomStep customStep)
        {
            ValidateInputs(customStep, Method.Update);
            CheckStepAuthentication(customStep, Method.Update);

            using (var dac = _dacSettingsWorkflowDesignerSql.Create())
            {
                dac.ExecuteInTransaction(AmbientTransactionOption.New, trans =>
                {
                    dac.ExecuteScalar<int>("[Designer].[UpdateCustomStep]",
                            "Name", customStep.Name,
                            "ToolboxPath", customStep.ToolboxPath,
                            "Description", customStep.Description,
                            "ServiceType", customStep.ServiceType,
                            "ServiceObject", customStep.ServiceObject,
                            "ServiceMethod", customStep.ServiceMethod,
                            "Icon", customStep.Icon,
                            "Activated", customStep.Activated);

                    trans.Commit();
                });
            }
        }
        #endregion private update members

        #region private read members
        /// <summary>
        /// Reads at most the first row and returns null for an empty reader. NameToken and
        /// DescriptionToken fill Name and Description. Icon and Activated are cast directly, so a
        /// DBNull in either column makes the cast throw.
        /// </summary>
        private CustomStep BuildCustomStepResult(IDataReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            CustomStep customStep = null;

            if (reader.Read())
            {
                customStep = new CustomStep();

                customStep.Name = reader.SafeGetString("NameToken");
                customStep.Description = reader.SafeGetString("DescriptionToken");
                customStep.ServiceMethod = reader.SafeGetString("ServiceMethod");
                customStep.ServiceType = reader.SafeGetString("ServiceType");
                customStep.ServiceObject = reader.SafeGetString("ServiceObject");
                customStep.ToolboxPath = reader.SafeGetString("ToolboxPath");
                customStep.Icon = (byte[])reader["Icon"];
                customStep.Activated = (bool)reader["Activated"];
            }

            return customStep;
        }

        /// <summary>
        /// Applies the same column mapping to every row in reader order and returns an empty list
        /// when there are no rows.
        /// </summary>
        private List<ICustomStep> BuildCustomStepsResult(IDataReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            var customStepList = new List<ICustomStep>();
                       
            while (reader.Read())
            {
                ICustomStep customStep = new CustomStep();
                
                customStep.Name = reader.SafeGetString("NameToken");
                customStep.Description = reader.SafeGetString("DescriptionToken");
                customStep.ServiceMethod = reader.SafeGetString("ServiceMethod");
                customStep.ServiceType = reader.SafeGetString("ServiceType");
                customStep.ServiceObject = reader.SafeGetString("ServiceObject");
                customStep.ToolboxPath = reader.SafeGetString("ToolboxPath");
                customStep.Icon = (byte[])reader["Icon"];
                customStep.Activated = (bool)reader["Activated"];
                customStepList.Add(customStep);
            }

            return customStepList;
        }

        #endregion private read members

        #region private validation methods
        /// <summary>
        /// A null step raises ArgumentException. Name and path are checked for every method, while
        /// icon, description and the three service fields are required only for Save and Update, so
        /// a delete needs just name and path.
        /// </summary>
        private void ValidateInputs(ICustomStep customStep, Method method)
        {
            if (customStep == null)
            {
                throw new ArgumentException(Resource.ex_object_null);
            }

            ValidateName(customStep.Name);
            ValidateToolBoxPath(customStep.ToolboxPath);

            if (method == Method.Save || method == Method.Update)
            {
                ValidateImage(customStep.Icon);
                ValidateDescription(customStep.Description);
                ValidateServiceType(customStep.ServiceType);
                ValidateServiceObject(customStep.ServiceObject);
                ValidateServiceMethod(customStep.ServiceMethod);
            }
        }

        /// <summary>
        /// Rules: not null or whitespace, at most 100 characters, and no braces. Names reaching
        /// GetCustomStep directly are not trimmed first, so surrounding spaces count toward the
        /// limit.
        /// </summary>
        private void ValidateName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(string.Format(Resource.ex_required, "Name"));
            }
            else if (name.Length > 100)
            {
                throw new ArgumentException(string.Format(Resource.ex_character_limit, "Name", "100"));
            }

            ValidateInvalidChars(name);
        }

        /// <summary>
        /// Checks run in this order: required, braces, at most two segments, total length 200, each
        /// segment 1 to 99 characters, then the reserved first segment. "Bank\Loans" passes,
        /// "Bank\Loans\Car" fails as nested, and "Bank\" fails as required because of its empty
        /// second segment.
        /// </summary>
        private void ValidateToolBoxPath(string toolboxPath)
        {
            if (string.IsNullOrWhiteSpace(toolboxPath))
            {
                throw new ArgumentException(string.Format(Resource.ex_required, "ToolboxPath"));
            }

            var categories = toolboxPath.Split(new string[] { @"\" }, StringSplitOptions.None);

            ValidateInvalidChars(toolboxPath);

            if (categories.Count() > 2)
            {
                throw new ArgumentException(Resource.ex_nested_categories_not_allowed);
            }

            // Because this runs before the per-segment loop, a 250-character single segment
            // reports the 200 limit, while a 150-character one passes here and then fails the 99
            // limit.
            if (toolboxPath.Length > 200)
            {
                throw new ArgumentException(string.Format(Resource.ex_character_limit, "ToolboxPath", "200"));
            }

            for (int i = 0; i < categories.Length; i++)
            {
                if (categories[i].Length > 99)
                {
                    throw new ArgumentException(string.Format(Resource.ex_character_limit, "Category", "99"));
                }
                else if (categories[i].Length == 0)
                {
                    throw new ArgumentException(string.Format(Resource.ex_required, "ToolboxPath"));
                }
            }

            if (categories.Length > 0)
            {
                // Only the first segment is compared, ignoring case, so "custom\Mine" is rejected
                // while "Mine\Custom" is allowed.
                if (
                    string.Equals(categories[0], "Basic", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(categories[0], "CRM", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(categories[0], "DocuSign", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(categories[0], "SharePoint", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(categories[0], "Custom", StringComparison.OrdinalIgnoreCase)
                   )
                {
                    throw new ArgumentException(Resource.ex_cant_use_system_toolbox_path);
                }
            }
        }

        /// <summary>
        /// Throws when a step with this path and name exists, and it also raises any validation
        /// exception thrown by GetCustomStep.
        /// </summary>
        private void ValidateUnique(string name, string toolboxPath)
        {
            if (GetCustomStep(toolboxPath, name) != null)
            {
                throw new ArgumentException(string.Format(Resource.ex_duplicate_step, name, toolboxPath));
            }
        }

        /// <summary>
        /// Requires a non-empty icon of at most 5000 KB, measured as bytes/1024. For example,
        /// 5,120,000 bytes is exactly 5000 KB and passes, while 6,000,000 bytes is 5859.375 KB and
        /// fails, reported as 5.859375 after dividing by 1000.
        /// </summary>
        private void ValidateImage(byte[] image)
        {
            if (image == null)
            {
                throw new ArgumentException(string.Format(Resource.ex_required, "Icon"));
            }
            else if (image.Length == 0)
            {
                throw new ArgumentException(string.Format(Resource.ex_required, "Icon"));
            }

            var svgSizeKB = image.Length / 1024f;

            if (svgSizeKB > 5000d)
            {
                throw new ArgumentException(string.Format(Resource.ex_file_size_bigger_than_5mb, (svgSizeKB / 1000d).ToString()));
            }
        }

        /// <summary>
        /// Same pattern as the name: required, at most 100 characters, and no braces.
        /// </summary>
        private void ValidateDescription(string description)
        {
            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentException(string.Format(Resource.ex_required, "Description"));
            }
            else if (description.Length > 100)
            {
                throw new ArgumentException(string.Format(Resource.ex_character_limit, "Description", "100"));
            }

            ValidateInvalidChars(description);
        }

        /// <summary>
        /// ServiceType, ServiceObject and ServiceMethod share these rules: required, at most 255
        /// characters, and no braces.
        /// </summary>
        private void ValidateServiceType(string serviceType)
        {
            if (string.IsNullOrWhiteSpace(serviceType))
            {
                throw new ArgumentException(string.Format(Resource.ex_required, "ServiceType"));
            }
            else if (serviceType.Length > 255)
            {
                throw new ArgumentException(string.Format(Resource.ex_character_limit, "ServiceType", "255"));
            }

            ValidateInvalidChars(serviceType);
        }

        private void ValidateServiceObject(string serviceObject)
        {
            if (string.IsNullOrWhiteSpace(serviceObject))
            {
                throw new ArgumentException(string.Format(Resource.ex_required, "ServiceObject"));
            }
            else if (serviceObject.Length > 255)
            {
                throw new ArgumentException(string.Format(Resource.ex_character_limit, "ServiceObject", "255"));
            }

            ValidateInvalidChars(serviceObject);
        }

        private void ValidateServiceMethod(string serviceMethod)
        {
            if (string.IsNullOrWhiteSpace(serviceMethod))
            {
                throw new ArgumentException(string.Format(Resource.ex_required, "ServiceMethod"));
            }
            else if (serviceMethod.Length > 255)
            {
                throw new ArgumentException(string.Format(Resource.ex_character_limit, "ServiceMethod", "255"));
            }

            ValidateInvalidChars(serviceMethod);
        }

        /// <summary>
        /// Rejects any "{" or "}". Every caller has already rejected null or whitespace, so input
        /// is never null here.
        /// </summary>
        private void ValidateInvalidChars(string input)
        {
            if (input.Contains("{") || input.Contains("}"))
            {
                throw new ArgumentException(Resource.ex_invalid_chars);
            }
        }
        #endregion private validation methods

        #region private methods
        private byte[] SanitizeSVG(byte[] icon)
        {
            return icon;
        }

        /// <summary>
        /// Finds or adds one child category. An existing child is matched by its underscored system
        /// name and returned without being pushed, so rollback never removes it.
        /// </summary>
        private Category CreateCategory(string categoryName, Category parentCategory, CategoryManager categoryManager, CategoryServer categoryServer, Stack<Category> categoryList)
        {
            //Category names cannot have underscores in them, category names CAN have spaces.
            //When retrieving these items from the database underscores will return to spaces.
            //ex. When setting in the database, this Car Brand, will return Car Brand but if set in the database as Car_Brand will show as Car Brand.
            var categorySystemName = categoryName.Trim().Replace(" ", "_");
            // The comparison is exact on the underscored name: "Car Brand" matches an existing
            // "Car_Brand", but "car brand" does not.
            var result = parentCategory.GetChildCategories().FirstOrDefault(x => x.Name == categorySystemName);

            if (result != null)
            {
                return result;
            }
            else
            {
                var newCategory = categoryManager.NewCategory();

                newCategory.Metadata.DisplayName = categoryName.Trim();
                newCategory.SetParentCategory(parentCategory);
                newCategory.Name = categorySystemName;

                //if there is a validation error it will not save.
                if (!categoryServer.ValidateCategory(newCategory, newCategory.Metadata.DisplayName))
                {
                    categoryServer.AddCategory(newCategory);
                    categoryList.Push(newCategory);
                }

                return newCategory;
            }
        }

        /// <summary>
        /// Inserts the step row with its path, service fields, icon and wizard id. Name and
        /// description are not sent here because they go to the wizard row instead.
        /// </summary>
        private int CreateCustomStep(ICustomStep customStep, int customWizardId, Dac dac)
        {            
            return dac.ExecuteScalar<int>("[Designer].[CreateCustomStep]",
                "ToolboxPath", customStep.ToolboxPath,
                "ServiceType", customStep.ServiceType,
                "ServiceObject", customStep.ServiceObject,
                "serviceMethod", customStep.ServiceMethod,
                "Icon", customStep.Icon,
                "CustomWizardId", customWizardId);
        }

        /// <summary>
        /// Walks from the root "Custom" category under "Workflow\Steps" down the path, creating
        /// segments as needed, and then attaches the step's Guid to the leaf as XML category data
        /// named after the step. It returns null, changing nothing, when the root is missing.
        /// </summary>
        private Category CreateCategory(string categoryPath, string stepName, Guid stepGuid, Stack<Category> categoryList)
        {
            Category customStepCategory = null;
            Category targetCategory = null;

            var catServer = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (catServer.Connection)
            {
                var categoryManager = catServer.GetCategoryManager(1, false);

                customStepCategory = categoryManager.Categories.FirstOrDefault(x => x.Path == "Workflow\\Steps" && x.Name == "Custom");

                if (customStepCategory != null)
                {
                    targetCategory = customStepCategory;
                    var categories = categoryPath.Split(new string[] { @"\" }, StringSplitOptions.None);
                    
                    //Either our ToolboxPath is empty or has categories [bank\spouses] ToolboxPath[0] = bank, ToolboxPath[1] = spouses
                    if (categories.Length > 0)
                    {
                        // Create rights are checked on the current parent before each descent, so
                        // for "Bank\Loans" they are checked on Custom and then on Bank; a failure
                        // throws AuthenticationException with earlier segments already pushed.
                        for (int i = 0; i < categories.Length; i++)
                        {
                            var authClient = ServerConnectionClass.GetBaseApi<AuthorizationClient>();
                            using (authClient.Connection)
                            {
                                if (!authClient.IsAuthorizedForObject(authClient.GetCurrentUser(), IdentityType.User, targetCategory.Guid, _createRights))
                                {
                                    throw new AuthenticationException(string.Format(Resource.ex_not_sufficient_rights, Resource.ex_create_rights));
                                }
                            }
                            targetCategory = CreateCategory(categories[i], targetCategory, categoryManager, catServer, categoryList);
                        }
                    }

                    // The step name stored here is what CheckStepAuthentication and
                    // CleanupCategory later match, and the Guid string is what RollbackCategories
                    // deletes by.
                    catServer.AddCategoryData(1, targetCategory.Id, stepGuid.ToString(), CategoryServer.dataType.XML, stepName);
                }
            }

            return targetCategory;
        }

        /// <summary>
        /// Finds the leaf category from the path and checks the required rights on every category
        /// data entry whose name equals the step name, ignoring case. Delete needs delete rights
        /// and Update needs modify rights; any failure throws AuthenticationException.
        /// </summary>
        private bool CheckStepAuthentication(ICustomStep customStep, Method method)
        {
            var authorized = false;
            var catServer = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (catServer.Connection)
            {
                var wizardManager = catServer.GetCategoryManager(1, true);
                
                var toolboxPath = customStep.ToolboxPath.Split(new string[] { @"\" }, StringSplitOptions.None);
                // "Bank\Loans" gives the path "Workflow\Steps\Custom\Bank" with leaf name "Loans",
                // while "Bank" gives the path "Workflow\Steps\Custom" with leaf name "Bank".
                string path = "Workflow\\Steps\\Custom" + ((toolboxPath.Count() > 1) ? @"\" + toolboxPath[0] : string.Empty);

                // The leaf name uses the same space-to-underscore rule that category creation uses
                // for system names.
                var cat = wizardManager.Categories.FirstOrDefault(x => x.Path == path && x.Name == toolboxPath[toolboxPath.GetUpperBound(0)].Replace(" ", "_"));
                if (cat != null)
                {
                    var authClient = ServerConnectionClass.GetBaseApi<AuthorizationClient>();
                    using (authClient.Connection)
                    {
                        for (int i = 0; i < cat.DataList.Count; i++)
                        {
                            if (string.Equals(cat.DataList[i].Name, customStep.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                if (method == Method.Delete)
                                {
                                    if (!authClient.IsAuthorizedForObject(authClient.GetCurrentUser(), IdentityType.User, cat.DataList[i].Guid, _deleteRights))
                                    {
                                        throw new AuthenticationException(string.Format(Resource.ex_not_sufficient_rights, Resource.ex_delete_rights));
                                    }
                                }
                                else if (method == Method.Update)
                                {
                                    if (!authClient.IsAuthorizedForObject(authClient.GetCurrentUser(), IdentityType.User, cat.DataList[i].Guid, _modifyRights))
                                    {
                                        throw new AuthenticationException(string.Format(Resource.ex_not_sufficient_rights, Resource.ex_modify_rights));
                                    }
                                }

                                authorized = true;
                            }
                        }
                    }
                }
            }

            // When no entry matched, a delete or update is refused even though no individual check
            // failed.
            if (!authorized && (method == Method.Delete || method == Method.Update))
            {
                throw new AuthenticationException(string.Format(Resource.ex_not_sufficient_rights,
                    method == Method.Delete ? Resource.ex_delete_rights : Resource.ex_modify_rights));
            }

            // Reaching this line means the check passed or the method needed none; success is
            // conveyed by not throwing, and callers ignore the returned value.
            return false;
        }

        /// <summary>
        /// Locates the leaf as CheckStepAuthentication does, deregisters and deletes each data
        /// entry matching the step name, and then removes emptied categories. It returns true when
        /// the leaf was found and false otherwise.
        /// </summary>
        private bool CleanupCategory(ICustomStep customStep)
        {
            var catServer = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (catServer.Connection)
            {
                var wizardManager = catServer.GetCategoryManager(1, true);

                var toolboxPath = customStep.ToolboxPath.Split(new string[] { @"\" }, StringSplitOptions.None);
                string path = "Workflow\\Steps\\Custom" + ((toolboxPath.Count() > 1) ? @"\" + toolboxPath[0] : string.Empty);

                var cat = wizardManager.Categories.FirstOrDefault(x => x.Path == path && x.Name == toolboxPath[toolboxPath.GetUpperBound(0)].Replace(" ", "_"));
                if (cat != null)
                {
                    var categoryId = cat.Id;
                    // The parent is captured before any deletion so it can still be examined after
                    // the leaf is removed.
                    var parentCategory = cat.ParentCategory;

                    var authClient = ServerConnectionClass.GetBaseApi<AuthorizationClient>();
                    using (authClient.Connection)
                    {
                        for (int i = 0; i < cat.DataList.Count; i++)
                        {
                            if (string.Equals(cat.DataList[i].Name, customStep.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                var obj = authClient.GetObject(cat.DataList[i].Guid);
                                authClient.Deregister(obj);
                                catServer.DeleteCategoryData(cat.DataList[i]);
                            }
                        }
                    }

                    // The leaf is deleted only when it has no data entries and no child
                    // categories.
                    if (!cat.DataList.Any() && !cat.ChildCategoryIds.Any())
                    {
                        catServer.DeleteCategory(cat);
                    }

                    // The "Steps" path and "Custom" name checks keep the root "Custom" category
                    // from being deleted when the step lived directly under it.
                    if (!parentCategory.ChildCategoryIds.Any() && !parentCategory.DataList.Any()
                        && !string.Equals(parentCategory.Path, "Steps", StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(parentCategory.Name, "Custom", StringComparison.OrdinalIgnoreCase))
                    {
                        catServer.DeleteCategory(parentCategory);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The procedure always receives a trailing backslash, so "Bank\Loans" is sent as
        /// "Bank\Loans\" and a path already ending in one is sent unchanged.
        /// </summary>
        private int CreateDesignerCategory(string toolboxPath, Dac dac)
        {
            return (int)dac.ExecuteScalar("[Designer].[CreateCustomWizardCategory]",
                "ToolboxPath", toolboxPath.EndsWith(@"\") ? toolboxPath : toolboxPath + @"\");
        }

        /// <summary>
        /// Inserts the wizard row keyed by the step Guid with its name and description, and returns
        /// the id that CreateCustomStep links to.
        /// </summary>
        private int CreateCustomStepAndLinkToEnvironments(Guid guid, string name, string description, int categoryId, Dac dac)
        {
            return dac.ExecuteScalar<int>("[Designer].[CreateCustomWizardAndLink]",
                "Guid", guid,
                "Name", name,
                "Description", description,
                "CategoryId", categoryId);
        }

        /// <summary>
        /// Sends the path as given, without the trailing backslash that the category procedures
        /// receive.
        /// </summary>
        private int RemoveCustomWizardAndUnlink(string name, string toolboxPath, Dac dac)
        {
            return dac.ExecuteScalar<int>("[Designer].[RemoveCustomWizardAndUnlink]",
                "Name", name,
                "ToolboxPath", toolboxPath);
        }

        /// <summary>
        /// Sends the path with the same trailing backslash that CreateDesignerCategory uses, so
        /// both calls pass identical path values.
        /// </summary>
        private int RemoveCustomWizardCategories(string toolboxPath, Dac dac)
        {
            return dac.ExecuteScalar<int>("[Designer].[RemoveCustomWizardCategories]",
                "ToolboxPath", toolboxPath.EndsWith(@"\") ? toolboxPath : toolboxPath + @"\");
        }

        /// <summary>
        /// Registers an authorization object for the step under class "WorkflowStep", parented to
        /// the leaf category's object and taking that category's class and owner. The registered
        /// object is returned so a rollback can deregister it.
        /// </summary>
        private AuthorizationObject AuthorizeItem(Guid customStepGuid, Guid categoryGuid, string stepName)
        {
            var authClient = ServerConnectionClass.GetBaseApi<AuthorizationClient>();
            using (authClient.Connection)
            {
                // The app setting "CustomStepSecurityRole" overrides the default role name when it
                // is present.
                var securityRoleName = System.Configuration.ConfigurationManager.AppSettings["CustomStepSecurityRole"] ?? "Package and Deployment";
                var stepClass = authClient.GetClass("WorkflowStep");
                var categoryItem = authClient.GetObject(categoryGuid);

                var classIdentity = authClient.GetIdentity("Everyone", IdentityType.Group);
                var securityRole = authClient.GetIdentity(securityRoleName, IdentityType.Group);

                var customStepAuthObject = new AuthorizationObject(customStepGuid, stepName, true, true, stepClass, categoryItem, categoryItem.Class, categoryItem.Owner);

                authClient.Register(customStepAuthObject);
                return customStepAuthObject;
            }
        }

        /// <summary>
        /// Undoes the category phase of a create. The stack order means each child is deleted
        /// before its parent.
        /// </summary>
        private void RollbackCategories(Stack<Category> categories, string stepData)
        {
            var catServer = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (catServer.Connection)
            {
                // The step's category data (its Guid) is removed before the categories, so
                // the leaf is empty when it is deleted.
                catServer.DeleteCategoryData(stepData, CategoryServer.dataType.XML);

                while (categories.Count > 0)
                {
                    var cat = categories.Pop();
                    catServer.DeleteCategory(cat);
                }
            }
        }

        /// <summary>
        /// Deregisters the object returned by AuthorizeItem on its own connection.
        /// </summary>
        private void RollbackAuthorization(AuthorizationObject customStepAuthObject)
        {
            var authClient = ServerConnectionClass.GetBaseApi<AuthorizationClient>();
            using (authClient.Connection)
            {
                authClient.Deregister(customStepAuthObject);
            }
        }
        #endregion private methods

        /// <summary>
        /// Selects which checks apply: Save and Update validate every field, Delete validates only
        /// name and path, Update requires modify rights and Delete requires delete rights.
        /// </summary>
        private enum Method
        {
            Update,
            Save,
            Delete,
            Get,
            List
        }
    }
}
