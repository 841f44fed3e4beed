/*
 * Maps category-store operations onto stored procedures in the Category schema and turns their
 * integer return codes into exceptions. Most public methods check their arguments and build a flat
 * list of alternating parameter names and values. They pass that list to one of the ExecuteSproc
 * helpers, which add the return-value and current user id parameters, open a fresh Dac and run a
 * reader. CheckReturnCode splits each return code into status*1000+sub-status and throws, unless
 * the caller's StoreBehaviors ask to avoid exceptions; the Does… and CheckAuthorized… methods
 * always avoid them and compare the raw code with 200000. Output parameters come back through
 * DbRefValue objects, which are read after the call and copied onto the passed Category or
 * CategorySystem. Methods that return sequences are lazy iterators, so their queries and code
 * checks run only when a caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.Authorization.Interfaces;
using SourceCode.Categories.Client;
using SourceCode.Data;
using SourceCode.Logging;
using SourceCode.Serialization;
using SourceCode.Text.RegularExpressions;
using SourceCode.Hosting.Server.Interfaces;
using System.Xml;

#pragma warning disable 1591

namespace SourceCode.Categories.Runtime.Store
{
    /// <summary>
    /// Holds only the store given at construction. Every database call casts that store to
    /// CategoriesStore to read the calling identity. So although the constructor accepts any
    /// ICategoriesStore, the methods that run a procedure or build a 401 exception need that
    /// concrete type.
    /// </summary>
    internal class CategoriesStoreContext : ICategoriesStoreContext
    {
        /// <summary>
        /// Set once by the constructor, which rejects null, so it is never null afterwards.
        /// </summary>
        public ICategoriesStore Store { get; private set; }

        public CategoriesStoreContext(ICategoriesStore store)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store", ExceptionMessages.ErrorCategoriesStoreIsNull);
            }

            Store = store;
        }

        /// <summary>
        /// Each helper creates and disposes its own Dac for the "CategoryDB" name, so no connection
        /// is shared between calls.
        /// </summary>
        private Dac CreateDac()
        {
            return new Dac("CategoryDB");
        }

        /// <summary>
        /// Turns a procedure return code into an exception or passes it through. With
        /// AvoidExceptions set, nothing is checked and the raw code comes back, which is why the
        /// Does/Can/Check methods compare the result with 200000 themselves. Statuses other than
        /// 401, 404 and 409, including 200, fall through and are returned unchanged.
        /// </summary>
        private int CheckReturnCode(StoreBehaviors behaviors, int returnCode, string hint)
        {
            if ((behaviors & StoreBehaviors.AvoidExceptions) != 0)
            {
                return returnCode;
            }

            // Codes are packed as status*1000+sub-status: 409006 gives major 409 and minor 6, and
            // 200000 gives 200 and 0. A -1 from ExecuteSproc gives major 0 and minor -1, which
            // matches no case and is returned as is.
            int major = returnCode / 1000;
            int minor = returnCode % 1000;
            switch (major)
            {
                case 401: // Authorization
                    Check401Code(minor, hint);
                    break;

                case 404: // Not found
                    // IgnoreNotFoundExceptions suppresses only the 404 family; 401 and 409 codes
                    // still throw.
                    if ((behaviors & StoreBehaviors.IgnoreNotFoundExceptions) == StoreBehaviors.IgnoreNotFoundExceptions)
                    {
                        break;
                    }

                    Check404Code(minor, hint);
                    break;

                case 409: // Conflicts, usually due to business ribs
                    Check409Code(minor, hint);
                    break;
            }

            return returnCode;
        }

        /// <summary>
        /// Every path throws. Each listed sub-status picks its own message formatted with the hint,
        /// and only case 2 ignores the hint. Any sub-status not listed gets an
        /// InvalidOperationException with no message.
        /// </summary>
        private void Check409Code(int subStatus, string hint)
        {
            switch (subStatus)
            {
                default:
                    throw new InvalidOperationException();

                case 1:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationCategoryAlreadyExists, hint));

                case 2:
                    throw new InvalidOperationException(ExceptionMessages.InvalidOperationSecondRootCategory);

                case 3:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationCategoryName, hint));

                case 4:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationParentNotFound, hint));

                case 5:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationCategorySystemAlreadyExists, hint));

                case 6:
                    {
                        // The first placeholder is the current identity's display name, or "You"
                        // when the identity or its display name is null or whitespace; the hint
                        // fills the second placeholder.
                        string category = string.IsNullOrWhiteSpace(((CategoriesStore)Store)?.Identity?.DisplayName) ? "You" : ((CategoriesStore)Store).Identity.DisplayName;
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationCategoryIsNotEmpty, category, hint));
                    }
                case 7:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationCategoryDataAlreadyExists, hint));

                case 8:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationCircularReference, hint));

                case 10:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationSetFlagsCategoryInAppStructure, hint));

                case 11:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationCategoryMoveOutOfAppCategory, hint));

                case 12:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationCategoryMoveIntoAppCategory, hint));

                case 13:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationDeleteAppCategory, hint));

                case 14:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationCategoryDataMoveOutOfAppCategory, hint));

                case 15:
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.InvalidOperationCategoryDataMoveIntoAppCategory, hint));
            }
        }

        /// <summary>
        /// A null or empty hint goes straight to the generic not-found message, whatever the
        /// sub-status. Otherwise 1 names a category, 2 names a category data type, and any other
        /// value also falls back to the generic message.
        /// </summary>
        private void Check404Code(int subStatus, string hint)
        {
            if (string.IsNullOrEmpty(hint))
            {
                throw new KeyNotFoundException(ExceptionMessages.NotFoundGeneric);
            }

            switch (subStatus)
            {
                default:
                    throw new KeyNotFoundException(ExceptionMessages.NotFoundGeneric);

                case 1:
                    throw new KeyNotFoundException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.NotFoundCategory, hint));

                case 2:
                    throw new KeyNotFoundException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.ErrorCategoryDataTypeNotFound, hint));
            }
        }

        /// <summary>
        /// Every branch throws an UnauthorizedActionException carrying the current identity's id
        /// and FQN. Sub-statuses 1, 2 and 3 name the Create, Update and Delete rights, and anything
        /// else names None.
        /// </summary>
        private void Check401Code(int subStatus, string hint)
        {
            switch (subStatus)
            {
                default:
                    throw new UnauthorizedActionException(((CategoriesStore)Store).Identity.ID, ((CategoriesStore)Store).Identity.FullyQualifiedName.FQN, GeneralRights.None, hint);

                case 1:
                    throw new UnauthorizedActionException(((CategoriesStore)Store).Identity.ID, ((CategoriesStore)Store).Identity.FullyQualifiedName.FQN, GeneralRights.Create, hint);

                case 2:
                    throw new UnauthorizedActionException(((CategoriesStore)Store).Identity.ID, ((CategoriesStore)Store).Identity.FullyQualifiedName.FQN, GeneralRights.Update, hint);

                case 3:
                    throw new UnauthorizedActionException(((CategoriesStore)Store).Identity.ID, ((CategoriesStore)Store).Identity.FullyQualifiedName.FQN, GeneralRights.Delete, hint);
            }
        }

        /// <summary>
        /// Runs a procedure and yields one mapped item per row. Because this is an iterator,
        /// nothing runs until the caller enumerates, and the connection stays open until
        /// enumeration ends or the enumerator is disposed. The result is not cached, so each
        /// enumeration runs the procedure again. The setup list holds alternating name/value pairs;
        /// ReturnValue and UserId are appended to a copy of the caller's list.
        /// </summary>
        private IEnumerable<T> ExecuteSprocList<T>(string sproc, List<object> setupCommand, Action<int> checkResult, Func<IDataReader, T> readData)
        {
            DbRefValue<int> result = DbRefValue.CreateReturn();
            // The copy matters because the iterator body runs again on each enumeration. Appending
            // to setupCommand itself would add a second ReturnValue/UserId pair on the next run.
            List<object> command = new List<object>(setupCommand);
            command.Add("ReturnValue");
            command.Add(result);
            command.Add("UserId");
            command.Add(((CategoriesStore)Store).Identity.ID);
            using (Dac dac = CreateDac())
            {
                // If the caller stops enumerating early, as FirstOrDefault does after one row,
                // disposal closes the reader and the Dac, but the checkResult call below the
                // reader is never reached.
                using (IDataReader r = dac.ExecuteReader(sproc, command))
                {
                    while (r.Read())
                    {
                        yield return readData(r);
                    }
                }

                // The return code is only filled in once the reader has been closed, so it is
                // checked after the rows have been read.
                checkResult?.Invoke(result.Result);
            }
        }

        /// <summary>
        /// Eager overload used for the denied-identity export. Unlike the iterator, it appends
        /// ReturnValue and UserId straight onto the caller's list, so that list must not be reused.
        /// Each row becomes a CategoryDeniedObject saved into ax, and the number saved is returned.
        /// The code is checked after the reader closes, so when the check throws, rows may already
        /// be in ax.
        /// </summary>
        private int ExecuteSprocList(string sproc, List<object> setupCommand, ArchiveX ax, Action<int> checkResult)
        {
            int count = 0;
            DbRefValue<int> result = DbRefValue.CreateReturn();
            setupCommand.Add("ReturnValue");
            setupCommand.Add(result);
            setupCommand.Add("UserId");
            setupCommand.Add(((CategoriesStore)Store).Identity.ID);
            using (Dac dac = CreateDac())
            {
                using (IDataReader r = dac.ExecuteReader(sproc, setupCommand))
                {
                    while (r.Read())
                    {
                        string serverName = r[0] as string;
                        string instanceName = r[1] as string;
                        // Expected columns: 0 server name, 1 instance name, 2 identity Guid, 3
                        // FQN, 4 display name, 5 identity type. The Guid uses a hard unboxing
                        // cast, so it must not be NULL.
                        Guid id = (Guid)r[2];
                        string fqn = r[3] as string;
                        string displayName = r[4] as string;
                        IdentityType type;
                        // A NULL or DBNull type defaults to User. A non-null value must be a boxed
                        // byte for the cast to succeed; for example, a stored 2 becomes
                        // (IdentityType)2.
                        if (r[5] == null || r[5] is DBNull)
                        {
                            type = IdentityType.User;
                        }
                        else
                        {
                            type = (IdentityType)((byte)r[5]);
                        }

                        CategoryDeniedObject sidobjdenied = new CategoryDeniedObject(serverName, instanceName, id, fqn, displayName, type);
                        sidobjdenied.Save(ax);
                        count++;
                    }
                }

                checkResult?.Invoke(result.Result);
            }

            return count;
        }

        /// <summary>
        /// Callback overload. readData gets the open reader once and decides how many rows to read.
        /// The return code is read only after the reader is disposed, and -1 is returned if the
        /// reference object is null. Any exception thrown inside readData propagates before the
        /// caller can check the code, and GetCategory relies on this.
        /// </summary>
        private int ExecuteSproc(string sproc, List<object> setupCommand, Action<IDataReader> readData)
        {
            DbRefValue<int> returnCode = DbRefValue.CreateReturn();
            setupCommand.Add("ReturnValue");
            setupCommand.Add(returnCode);
            setupCommand.Add("UserId");
            setupCommand.Add(((CategoriesStore)Store).Identity.ID);
            using (Dac dac = CreateDac())
            {
                using (IDataReader r = dac.ExecuteReader(sproc, setupCommand))
                {
                    readData(r);
                }

                return returnCode == null ? -1 : returnCode.Result;
            }
        }

        /// <summary>
        /// Hint overload. When hint is non-null and the procedure returns at least one row, the
        /// first column of that row replaces the hint, so later error messages name what the
        /// database reports. Callers pass string.Empty to opt in; a null hint leaves the result set
        /// unread. Output values are read only after this returns and the reader has closed.
        /// </summary>
        private int ExecuteSproc(string sproc, List<object> setupCommand, ref string hint)
        {
            DbRefValue<int> returnCode = DbRefValue.CreateReturn();
            setupCommand.Add("ReturnValue");
            setupCommand.Add(returnCode);
            setupCommand.Add("UserId");
            setupCommand.Add(((CategoriesStore)Store).Identity.ID);
            using (Dac dac = CreateDac())
            {
                using (IDataReader r = dac.ExecuteReader(sproc, setupCommand))
                {
                    if (hint != null && returnCode != null && r.Read())
                    {
                        hint = r.GetString(0);
                    }
                }

                return returnCode == null ? -1 : returnCode.Result;
            }
        }

        /// <summary>
        /// Creates a system by name. The new id comes back through the Id output and is copied to
        /// system.Id only after the code check, so a create that throws leaves system.Id unchanged.
        /// </summary>
        public void CreateCategorySystem(CategorySystem system, StoreBehaviors behaviors)
        {
            if (system == null)
            {
                throw new ArgumentNullException("system", ExceptionMessages.ErrorCategorySystemIsNull);
            }

            if (string.IsNullOrEmpty(system.Name))
            {
                throw new ArgumentNullException("system.Name", ExceptionMessages.ErrorCategorySystemNameCannotBeEmpty);
            }

            var refId = DbRefValue.Create<int>();
            string hint = system.Name;
            CheckReturnCode(
                behaviors,
                ExecuteSproc(
                    "[Category].[CreateCategorySystem]",
                    new List<object> {
                            "Name", system.Name,
                            "Id", refId },
                    ref hint),
                hint);
            system.Id = refId.Result;
        }

        /// <summary>
        /// Looks a system up by id or by name, and at least one must be given. A zero id and an
        /// empty name are both sent as NULL; both are reference values, so the procedure can fill
        /// in whichever was missing. Afterwards a NULL id becomes 0, and the name is overwritten
        /// with whatever came back, which may be null.
        /// </summary>
        public void GetCategorySystem(CategorySystem system, StoreBehaviors behaviors)
        {
            if (system == null)
            {
                throw new ArgumentNullException("system", ExceptionMessages.ErrorCategorySystemIsNull);
            }

            if (string.IsNullOrEmpty(system.Name) && system.Id == 0)
            {
                throw new ArgumentNullException("system.Name", ExceptionMessages.ErrorCategorySystemNameCannotBeEmpty);
            }

            // The cast to int? is needed so that the conditional yields a nullable value rather
            // than failing to pick a type.
            var refId = DbRefValue.Create(system.Id == 0 ? (int?)null : system.Id);
            var refName = DbRefValue.Create<string>(string.IsNullOrEmpty(system.Name) ? null : system.Name);
            string hint = system.Name;
            CheckReturnCode(
                behaviors,
                ExecuteSproc(
                    "[Category].[GetCategorySystem]",
                    new List<object> {
                            "Id", refId,
                            "Name", refName },
                    ref hint),
                hint);
            system.Id = refId.Result ?? 0;
            system.Name = refName.Result;
        }

        /// <summary>
        /// Standard category row layout: 0 id, 1 system id, 2 name, 3 display name, 4 description,
        /// 5 parent id, 6 flags, 7 Guid, 8 object rights, 9 path. Columns 0, 1, 6, 7 and 8 use
        /// typed getters and so must not be NULL.
        /// </summary>
        private static Category ReadStandardCategory(IDataReader r)
        {
            return ReadStandardCategory(r, new Category());
        }

        /// <summary>
        /// In-place overload. Existing CategorySystem and ParentCategory objects are kept and only
        /// their Id is overwritten, so any other fields they carried stay as the caller left them.
        /// </summary>
        private static Category ReadStandardCategory(IDataReader r, Category c)
        {
            c.Id = r.GetInt32(0);
            c.CategorySystem = c.CategorySystem ?? new CategorySystem();
            c.CategorySystem.Id = r.GetInt32(1);
            c.Name = r[2] as string;
            c.DisplayName = r[3] as string;
            c.Description = r[4] as string;
            // The as-cast turns DBNull into null, which clears ParentCategory instead of throwing.
            int? parentCategory = r[5] as int?;
            if (parentCategory == null)
            {
                c.ParentCategory = null;
            }
            else
            {
                if (c.ParentCategory == null)
                {
                    c.ParentCategory = new Category();
                }

                c.ParentCategory.Id = parentCategory.Value;
            }

            c.CategoryFlags = r.GetInt32(6);
            c.Guid = r.GetGuid(7);
            c.ObjectRights = r.GetInt64(8);
            c.Path = r[9] as string;
            return c;
        }

        public Category GetRootCategory(CategorySystem system, StoreBehaviors behaviors)
        {
            // A system with an id below 1 is rejected with the same null-argument error as a null
            // system.
            if (system == null || system.Id < 1)
            {
                throw new ArgumentNullException("system", ExceptionMessages.ErrorCategorySystemIsNull);
            }

            // Returns the first row or null. A found row stops enumeration early, so the
            // return-code check runs only when no row comes back.
            return ExecuteSprocList(
                    "[Category].[GetRootCategory]",
                    new List<object>
                    {
                        "SystemId", system.Id
                    },
                    x => CheckReturnCode(behaviors, x, system.Name),
                    ReadStandardCategory).FirstOrDefault();
        }

        /// <summary>
        /// Always avoids exceptions, so the answer is just whether the raw code equals 200000; any
        /// 401, 404 or other code gives false.
        /// </summary>
        public bool CheckAuthorizedForCategoryPath(int systemId, string[] parts, long neededRights)
        {
            // The parts are joined with backslashes only for the hint, so {"Sales","EU"} becomes
            // "Sales\EU"; the procedure receives them as an array.
            string hint = string.Join("\\", parts);
            return CheckReturnCode(
                    StoreBehaviors.AvoidExceptions,
                    ExecuteSproc(
                        "[Category].[CheckAuthorizedForCategoryPath]",
                        new List<object>
                        {
                            "SystemId", systemId,
                            "Path", new NVarcharArray(parts),
                            "ActionMask", neededRights,
                        }, ref hint),
                    hint) == 200000;
        }

        /// <summary>
        /// Checks for a child with this name under the parent; an empty name is rejected before any
        /// database call. The result is true only for code 200000.
        /// </summary>
        public bool DoesCategoryExist(int systemId, int parentCategoryId, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(ExceptionMessages.ErrorCategoryNameCannotBeEmpty, "name");
            }

            string hint = string.Empty;
            return CheckReturnCode(
                    StoreBehaviors.AvoidExceptions,
                    ExecuteSproc(
                        "[Category].[DoesCategoryExist]",
                        new List<object>
                        {
                            "ParentCategoryId", parentCategoryId,
                            "Name", name,
                            "SystemId", systemId
                        }, ref hint),
                    hint) == 200000;
        }

        /// <summary>
        /// Non-positive parent ids and empty strings are sent as NULL rather than as 0 or "". The
        /// result is true only for code 200000.
        /// </summary>
        public bool DoesCategoryDataExist(int systemId, int parentCategoryId, string data, string dataType)
        {
            string hint = string.Empty;
            return CheckReturnCode(
                    StoreBehaviors.AvoidExceptions,
                    ExecuteSproc(
                        "[Category].[DoesCategoryDataExist]",
                        new List<object>
                        {
                            "SystemId", systemId,
                            "ParentCategoryId", parentCategoryId <= 0 ? (int?)null : parentCategoryId,
                            "Data", string.IsNullOrEmpty(data) ? null : data,
                            "DataType", string.IsNullOrEmpty(dataType) ? null : dataType
                        }, ref hint),
                    hint) == 200000;
        }

        /// <summary>
        /// Same 200000 test as the name-based overload, keyed by category id within the system.
        /// </summary>
        public bool DoesCategoryExist(int systemId, int categoryId)
        {
            string hint = string.Empty;
            return CheckReturnCode(
                    StoreBehaviors.AvoidExceptions,
                    ExecuteSproc(
                        "[Category].[DoesCategoryIdExist]",
                        new List<object>
                        {
                            "CategoryId", categoryId,
                            "SystemId", systemId
                        }, ref hint),
                    hint) == 200000;
        }

        /// <summary>
        /// A null or empty pattern returns an empty sequence without touching the database.
        /// Otherwise the query runs on enumeration, and the pattern is passed as given, unlike
        /// FindCategoriesAndData, which converts wildcards.
        /// </summary>
        public IEnumerable<Category> FindCategories(string nameLike, int systemId, StoreBehaviors behaviors)
        {
            if (string.IsNullOrEmpty(nameLike))
            {
                return Enumerable.Empty<Category>();
            }

            return ExecuteSprocList(
                    "[Category].[FindCategories]",
                    new List<object>
                    {
                        "NameLike", nameLike,
                        "SystemId", systemId
                    },
                x => CheckReturnCode(behaviors, x, null),
                ReadStandardCategory);
        }

        /// <summary>
        /// Name and DisplayName are checked for backslashes before sending. At least one of
        /// CategorySystem or ParentCategory must be set, and a missing one is sent as NULL. Returns
        /// 1 whenever CheckReturnCode does not throw, including under AvoidExceptions.
        /// </summary>
        public int UpdateCategory(Category category, StoreBehaviors behaviors)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category", ExceptionMessages.ErrorCategoryIsNull);
            }

            if (string.IsNullOrEmpty(category.Name))
            {
                throw new ArgumentNullException("category", ExceptionMessages.ErrorCategoryNameCannotBeEmpty);
            }

            if (category.CategorySystem == null && category.ParentCategory == null)
            {
                throw new ArgumentNullException("category.CategorySystem", ExceptionMessages.ErrorCategorySystemIsNull);
            }

            ValidateCategoryNameForIllegalChars(category.Name);
            ValidateCategoryNameForIllegalChars(category.DisplayName);
            DbRefValue<int?> systemId = DbRefValue.Create(category.CategorySystem != null ? (int?)category.CategorySystem.Id : (int?)null);
            string hint = category.Name;
            CheckReturnCode(
                        behaviors,
                        ExecuteSproc(
                        "[Category].[UpdateCategory]",
                        new List<object>
                        {
                            "Id", category.Id,
                            "Name", category.Name,
                            "DisplayName", category.DisplayName,
                            "Description", category.Description,
                            "ParentCategoryId", category.ParentCategory != null ? (int?)category.ParentCategory.Id : (int?)null,
                            "SystemId", systemId
                        }, ref hint),
                        hint);
            // Leaves CategorySystem non-null for callers. The systemId reference value is not read
            // back, so a CategorySystem created here keeps its default Id.
            category.CategorySystem = category.CategorySystem ?? new CategorySystem();
            return 1;
        }

        public int SetCategoryFlags(Category category, int flags, StoreBehaviors behaviors)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category", ExceptionMessages.ErrorCategoryIsNull);
            }

            // Flags is an in/out value: the caller's flags go in, and the method returns what the
            // procedure writes back, or 0 when that is NULL. category.CategoryFlags itself is not
            // updated.
            var categoryFlags = DbRefValue.Create<int?>(flags);
            string hint = string.Empty;
            CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                    "[Category].[SetCategoryFlags]",
                        new List<object>
                        {
                            "Id", category.Id,
                            "Flags", categoryFlags
                        }, ref hint),
                    hint);
            return categoryFlags.Result ?? 0;
        }

        /// <summary>
        /// Children are read with the standard row layout when enumerated, and the parent's name is
        /// the hint for any error.
        /// </summary>
        public IEnumerable<Category> GetCategoryChildren(Category category, StoreBehaviors behaviors)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category", ExceptionMessages.ErrorCategoryIsNull);
            }

            return ExecuteSprocList(
                    "[Category].[GetCategoryChildren]",
                        new List<object>
                        {
                            "Id", category.Id
                        },
                x => CheckReturnCode(behaviors, x, category.Name),
                ReadStandardCategory);
        }

        /// <summary>
        /// Requires a parent and checks only the name for backslashes. With exceptions enabled,
        /// 401, 404 and 409 codes throw rather than return false, so false then comes only from
        /// codes that CheckReturnCode lets through.
        /// </summary>
        public bool CanCreateCategory(Category category, StoreBehaviors behaviors)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category", ExceptionMessages.ErrorCategoryIsNull);
            }

            if (category.ParentCategory == null)
            {
                throw new ArgumentNullException("category.ParentCategory", string.Format(CultureInfo.CurrentCulture, ExceptionMessages.ErrorCategoryParentDoesNotExist, category.Name));
            }

            ValidateCategoryNameForIllegalChars(category.Name);
            string hint = string.Empty;
            return CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                        "[Category].[CanCreateCategory]",
                        new List<object>
                        {
                            "Name", category.Name,
                            "ParentCategoryId", category.ParentCategory.Id
                        }, ref hint),
                    hint) == 200000;
        }

        /// <summary>
        /// categoryData.Category.CategorySystem is dereferenced without a check, so it must be set.
        /// The hint starts empty so that the procedure's first column can name the conflict.
        /// </summary>
        public bool CanCreateCategoryData(CategoryData categoryData, StoreBehaviors behaviors)
        {
            if (categoryData == null)
            {
                throw new ArgumentNullException("categoryData", ExceptionMessages.ErrorCategoryDataIsNull);
            }

            if (categoryData.Category == null)
            {
                throw new ArgumentNullException("categoryData.Category", ExceptionMessages.ErrorCategoryIsNull);
            }

            if (string.IsNullOrEmpty(categoryData.Name))
            {
                throw new ArgumentNullException("categoryData.Name", ExceptionMessages.ErrorCategoryDataNameIsNull);
            }

            string hint = string.Empty;
            return CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                        "[Category].[CanCreateCategoryData]",
                        new List<object>
                        {
                            "SystemId", categoryData.Category.CategorySystem.Id,
                            "ParentCategoryId", categoryData.Category.Id,
                            "ObjectName", categoryData.Name,
                            "DataType", categoryData.DataType
                        }, ref hint),
                    hint) == 200000;
        }

        /// <summary>
        /// Resolves a path of names within the category's system and sends CreateIfNotExists as
        /// true when CreateIfNotFound is set. The resulting id and Guid are written onto the
        /// category only after the code check passes.
        /// </summary>
        public void EvaluateCategoryPath(Category category, string[] parts, CategoryPathEvaluationOptions options, StoreBehaviors behaviors)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category", ExceptionMessages.ErrorCategoryIsNull);
            }

            if (category.CategorySystem == null)
            {
                throw new ArgumentNullException("category.CategorySystem", ExceptionMessages.ErrorCategorySystemIsNull);
            }

            DbRefValue<int> refId = DbRefValue.Create<int>();
            DbRefValue<Guid> refGuid = DbRefValue.Create<Guid>();
            string hint = string.Join("\\", parts);
            CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                        "[Category].[EvaluateCategoryPath]",
                        new List<object>
                        {
                            "Path", new NVarcharArray(parts),
                            "SystemId", category.CategorySystem.Id,
                            "CreateIfNotExists", (options & CategoryPathEvaluationOptions.CreateIfNotFound) == CategoryPathEvaluationOptions.CreateIfNotFound,
                            "Id", refId,
                            "Guid", refGuid
                        },
                        ref hint),
                    hint);
            category.Id = refId.Result;
            category.Guid = refGuid.Result;
        }

        /// <summary>
        /// Name is required and checked for backslashes. DisplayName is defaulted to Name before
        /// sending, so the caller's object changes even if the insert then fails. The hint is the
        /// display name.
        /// </summary>
        public void CreateCategory(Category category, StoreBehaviors behaviors)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category", ExceptionMessages.ErrorCategoryIsNull);
            }

            if (string.IsNullOrEmpty(category.Name))
            {
                throw new ArgumentNullException("category.Name", ExceptionMessages.ErrorCategoryNameCannotBeEmpty);
            }

            if (category.CategorySystem == null && category.ParentCategory == null)
            {
                throw new ArgumentNullException("category.CategorySystem", ExceptionMessages.ErrorCategorySystemIsNull);
            }

            ValidateCategoryNameForIllegalChars(category.Name);
            ValidateCategoryNameForIllegalChars(category.DisplayName);
            DbRefValue<int> id = DbRefValue.Create<int>();
            DbRefValue<Guid> guid = DbRefValue.Create<Guid>();
            // systemId is sent as NULL when only the parent is known. The procedure must then
            // return it, because the .Value read after the call throws InvalidOperationException
            // on NULL.
            DbRefValue<int?> systemId = DbRefValue.Create<int?>(category.CategorySystem != null ? (int?)category.CategorySystem.Id : (int?)null);
            if (string.IsNullOrEmpty(category.DisplayName))
            {
                category.DisplayName = category.Name;
            }

            string hint = category.DisplayName;
            CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                        "[Category].[CreateCategory]",
                        new List<object>
                        {
                            "Name", category.Name,
                            "DisplayName", category.DisplayName,
                            "Description", category.Description,
                            "ParentCategoryId", category.ParentCategory != null ? (int?)category.ParentCategory.Id : (int?)null,
                            "Id", id,
                            "Guid", guid,
                            "SystemId", systemId,
                            "CategoryFlags", category.CategoryFlags
                        }, ref hint),
                    hint);
            category.Id = id.Result;
            category.Guid = guid.Result;
            // A CategorySystem is created if missing so that it can receive the returned system
            // id.
            if (category.CategorySystem == null)
            {
                category.CategorySystem = new CategorySystem();
            }

            category.CategorySystem.Id = systemId.Result.Value;
        }

        /// <summary>
        /// Sends the OnlyIfEmpty flag and, when a destination is given, its id as MoveDestination.
        /// After the call Id is set to -1; under AvoidExceptions that happens whatever code came
        /// back.
        /// </summary>
        public void DeleteCategory(Category category, Category destination, CategoryDeleteBehaviors deletion, StoreBehaviors behaviors)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category", ExceptionMessages.ErrorCategoryIsNull);
            }

            if (category.Id == 0)
            {
                throw new ArgumentNullException("category.Id", ExceptionMessages.ErrorCategoryIdIsNull);
            }

            string hint = category.Name ?? string.Empty;
            CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                        "[Category].[DeleteCategory]",
                        new List<object>
                        {
                            "Id", category.Id,
                            "OnlyIfEmpty", (deletion & CategoryDeleteBehaviors.OnlyIfEmpty) == CategoryDeleteBehaviors.OnlyIfEmpty,
                            "MoveDestination", destination != null ? (int?)destination.Id : (int?)null
                        }, ref hint),
                    hint);
            category.Id = -1;
        }

        /// <summary>
        /// Calls the same procedure with OnlyIfEmpty fixed to 1 and no move destination. Afterwards
        /// Id becomes 0, not -1 as in DeleteCategory, so code that tests for a deleted category
        /// must allow both.
        /// </summary>
        public void DeleteCategoryIfEmpty(Category category, StoreBehaviors behaviors)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category", ExceptionMessages.ErrorCategoryIsNull);
            }

            if (category.Id == 0)
            {
                throw new ArgumentNullException("category.Id", ExceptionMessages.ErrorCategoryIdIsNull);
            }

            string hint = category.Name ?? string.Empty;
            CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                        "[Category].[DeleteCategory]",
                        new List<object>
                        {
                            "Id", category.Id,
                            "OnlyIfEmpty", 1
                        }, ref hint),
                    hint);
            category.Id = 0;
        }

        public IEnumerable<Category> GetCategories(IEnumerable<Category> categories, StoreBehaviors behaviors)
        {
            // Delegates with includeDescendants false.
            return GetCategories(categories, behaviors, false);
        }

        /// <summary>
        /// Sends the ids of the given categories as an int array, and rows come back in the
        /// standard layout when enumerated. A 404 has no hint, so it uses the generic message.
        /// </summary>
        public IEnumerable<Category> GetCategories(IEnumerable<Category> categories, StoreBehaviors behaviors, bool includeDescendants)
        {
            if (categories == null)
            {
                throw new ArgumentNullException("categories", ExceptionMessages.ErrorCategoriesListIsNull);
            }

            return ExecuteSprocList(
                    "[Category].[GetCategories]",
                    new List<object>
                    {
                        "Categories", new IntArray(categories.Select(x => x.Id)),
                        "Descendants", includeDescendants
                    },
                x => CheckReturnCode(behaviors, x, null),
                ReadStandardCategory);
        }

        /// <summary>
        /// Refreshes one category in place through the callback overload. If no row comes back, the
        /// listed fields are cleared and KeyNotFoundException is thrown inside the callback, before
        /// any return code is seen and regardless of behaviors.
        /// </summary>
        public void GetCategory(Category category, StoreBehaviors behaviors)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category", ExceptionMessages.ErrorCategoryIsNull);
            }

            if (category.Id <= 0)
            {
                throw new ArgumentNullException("category.Id", ExceptionMessages.ErrorCategoryIdIsNull);
            }

            var categories = new[] { category };
            CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                        "[Category].[GetCategories]",
                        new List<object>
                        {
                            "Categories", new IntArray(categories.Select(x => x.Id)),
                            "Descendants", false
                        }, r =>
                        {
                            if (!r.Read())
                            {
                                category.Id = 0;
                                category.Guid = Guid.Empty;
                                category.ObjectRights = 0;
                                category.CategorySystem = null;
                                category.Name = null;
                                category.DisplayName = null;
                                category.Description = null;
                                throw new KeyNotFoundException();
                            }

                            ReadStandardCategory(r, category);
                        }),
                    category.Name);
        }

        /// <summary>
        /// A null system is replaced with an empty one, so its id 0 is sent as NULL and the hint is
        /// null.
        /// </summary>
        public IEnumerable<Category> GetCategoryHeaders(CategorySystem system, StoreBehaviors behaviors)
        {
            if (system == null)
            {
                system = new CategorySystem();
            }

            return ExecuteSprocList(
                    "[Category].[GetCategoryHeaders]",
                    new List<object>
                    {
                        "SystemId", system.Id == 0 ? (int?)null : system.Id
                    },
                x => CheckReturnCode(behaviors, x, system.Name),
                ReadStandardCategory);
        }

        /// <summary>
        /// Searches by one data value converted to an invariant-culture string, with an empty
        /// category id list; the data item's name is the error hint.
        /// </summary>
        public IEnumerable<Category> GetCategoriesByData(CategoryData data, StoreBehaviors behaviors)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", ExceptionMessages.ErrorCategoryDataIsNull);
            }

            return ExecuteSprocList(
                    "[Category].[GetCategoriesByData]",
                    new List<object>
                    {
                        "Categories", new IntArray(new List<int>()),
                        "Data", Convert.ToString(data.Data, CultureInfo.InvariantCulture),
                        "DataType", data.DataType ?? null,
                    },
                x => CheckReturnCode(behaviors, x, data.Name),
                ReadStandardCategory);
        }

        /// <summary>
        /// Only whether the procedure returns at least one row matters; the callback reads one row
        /// and ignores the rest. The null hint means a 404 uses the generic message, and if the
        /// check throws, no answer is returned.
        /// </summary>
        public bool CategoriesHaveData(IEnumerable<Category> categories, string data, StoreBehaviors behaviors)
        {
            if (categories == null)
            {
                throw new ArgumentNullException("categories", ExceptionMessages.ErrorCategoriesListIsNull);
            }

            bool exists = false;
            CheckReturnCode(
                        behaviors,
                        ExecuteSproc(
                            "[Category].[GetCategoriesByData]",
                            new List<object>
                            {
                                "Categories", new IntArray(categories.Select(x => x.Id)),
                                "Data", data,
                                "DataType", (string)null,
                            },
                            r => { exists = r.Read(); }), null);
            return exists;
        }

        /// <summary>
        /// Data items for the given categories, with SystemId NULL. Row layout: 0 id, 1 category id
        /// (a Category with only Id set), 2 path, 3 data, 4 type, 5 name, 6 Guid, 7 rights, all
        /// read with typed getters. Here dataType is passed as given, while the system overload
        /// turns "" into NULL.
        /// </summary>
        public IEnumerable<CategoryData> GetCategoryDataItems(IEnumerable<Category> categories, string dataType, StoreBehaviors behaviors)
        {
            if (categories == null)
            {
                throw new ArgumentNullException("categories", ExceptionMessages.ErrorCategoriesListIsNull);
            }

            return ExecuteSprocList(
                        "[Category].[GetCategoriesDataItems]",
                        new List<object>
                        {
                            "Categories", new IntArray(categories.Select(x => x.Id)),
                            "SystemId", (int?)null,
                            "DataType", dataType == null ? null : dataType
                        },
                    x => CheckReturnCode(behaviors, x, null),
                r => new CategoryData
                {
                    Id = r.GetInt32(0),
                    Category = new Category { Id = r.GetInt32(1) },
                    CategoryPath = r.GetString(2),
                    Data = r.GetString(3),
                    DataType = r.GetString(4),
                    Name = r.GetString(5),
                    Guid = r.GetGuid(6),
                    ObjectRights = r.GetInt64(7)
                });
        }

        /// <summary>
        /// Same procedure keyed by system, with an empty category id list; a system id of 0 is
        /// rejected before the call.
        /// </summary>
        public IEnumerable<CategoryData> GetCategoryDataItems(CategorySystem system, string dataType, StoreBehaviors behaviors)
        {
            if (system == null)
            {
                throw new ArgumentNullException("system", ExceptionMessages.ErrorCategorySystemIsNull);
            }

            if (system.Id == 0)
            {
                throw new ArgumentNullException("system.Id", ExceptionMessages.ErrorCategorySystemIdIsNull);
            }

            return ExecuteSprocList(
                        "[Category].[GetCategoriesDataItems]",
                        new List<object>
                        {
                            "Categories", new IntArray(Enumerable.Empty<int>()),
                            "SystemId", system.Id,
                            "DataType", string.IsNullOrEmpty(dataType) ? null : dataType
                        },
                    x => CheckReturnCode(behaviors, x, system.Name),
                r => new CategoryData
                {
                    Id = r.GetInt32(0),
                    Category = new Category { Id = r.GetInt32(1) },
                    CategoryPath = r.GetString(2),
                    Data = r.GetString(3),
                    DataType = r.GetString(4),
                    Name = r.GetString(5),
                    Guid = r.GetGuid(6),
                    ObjectRights = r.GetInt64(7)
                });
        }

        /// <summary>
        /// Sends all items in one call. Returns 1 when the RowCount output is 0 and 0 otherwise:
        /// RowCount 0 gives 1, and RowCount 3 gives 0.
        /// </summary>
        public int AddDataToCategory(IEnumerable<CategoryData> enumerable, StoreBehaviors behaviors)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException("enumerable", ExceptionMessages.ErrorCategoryDataListIsNull);
            }

            var refInt = DbRefValue.Create<int>();
            string hint = string.Empty;
            CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                        "[Category].[AddDataToCategories]",
                        new List<object>
                        {
                            "Data", new CategoryDataArray(enumerable),
                            "RowCount", refInt,
                        }, ref hint),
                    hint);
            return refInt.Result == 0 ? 1 : 0;
        }

        /// <summary>
        /// Renames the items matching Data and DataType. Data is converted with the invariant
        /// culture, so an int 1000 becomes "1000" with no group separator. Returns the RowCount
        /// output.
        /// </summary>
        public int UpdateDataName(CategoryData categoryData, StoreBehaviors behaviors)
        {
            if (categoryData == null)
            {
                throw new ArgumentNullException("categoryData", ExceptionMessages.ErrorCategoryDataIsNull);
            }

            if (categoryData.Data == null)
            {
                throw new ArgumentNullException("categoryData.Data", ExceptionMessages.ErrorCategoryDataDataIsNull);
            }

            if (string.IsNullOrEmpty(categoryData.Name))
            {
                throw new ArgumentNullException("categoryData.Name", ExceptionMessages.ErrorCategoryDataNameIsNull);
            }

            var refInt = DbRefValue.Create<int>();
            string hint = string.Empty;
            CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                        "[Category].[UpdateDataName]",
                        new List<object>
                        {
                            "Data", Convert.ToString(categoryData.Data, CultureInfo.InvariantCulture),
                            "DataType", categoryData.DataType,
                            "NewName", categoryData.Name,
                            "RowCount", refInt,
                        }, ref hint),
                    hint);
            return refInt.Result;
        }

        public int DeleteData(IEnumerable<CategoryData> categoryData, StoreBehaviors behaviors)
        {
            if (categoryData == null)
            {
                throw new ArgumentNullException("categoryData", ExceptionMessages.ErrorCategoryDataIsNull);
            }

            var refInt = DbRefValue.Create<int>();
            // The sequence is enumerated here to build the hint, joining names with a comma and
            // space, so two items named a and b give "a, b".
            string hint = string.Join(", ", categoryData.Select(x => x.Name).ToArray());
            CheckReturnCode(
                    behaviors,
                    ExecuteSproc(
                        "[Category].[DeleteData]",
                        new List<object>
                        {
                            "Data", new CategoryDataArray(categoryData),
                            "RowCount", refInt,
                        }, ref hint),
                    hint);
            // Returns the RowCount output written by the procedure.
            return refInt.Result;
        }

        public IEnumerable<Tuple<Category, CategoryData>> FindCategoriesAndData(string wildcard, Category pc, StoreBehaviors storeBehaviors)
        {
            // Star and question-mark wildcards are turned into a SQL LIKE pattern, over the whole
            // name, with the LIKE characters in it escaped; a null wildcard is sent as NULL.
            var like = wildcard == null ? null : Wildcard.WildcardToSqlLike(wildcard, WildcardOptions.SingleMatches | WildcardOptions.GlobalMatching);
            // Boxed to object so that null and an int id can share one variable; a null pc sends
            // UnderCategory as NULL.
            var cat_id = pc != null ? (object)pc.Id : null;
            // Rows are paired as built by ReadStandardCategoryAndData, and the raw wildcard, not
            // the converted pattern, is the error hint.
            return ExecuteSprocList(
                "[Category].[FindCategoriesAndData]",
                new List<object>
                    {
                    "UnderCategory", cat_id,
                    "Like", like,
                },
                x => CheckReturnCode(storeBehaviors, x, wildcard),
                ReadStandardCategoryAndData);
        }

        /// <summary>
        /// Builds a byte blob: a 32-bit count followed by one CategoryDeniedObject per row. The
        /// ArchiveX argument selects the eager ExecuteSprocList overload.
        /// </summary>
        public byte[] GetCategoriesAndDataWithoutRights(int identityId, int systemId, long neededRights, bool explicitlySetOnly, StoreBehaviors storeBehaviors)
        {
            int count = 0;
            ArchiveX ax = new ArchiveX();
            // The count is unknown until the rows are written, so a zero is reserved at this
            // position first.
            int position = ax.Position;
            ax.AddInt32(0);
            count += ExecuteSprocList("[Category].[GetCategoriesAndDataWithoutRights]",
                new List<object>
                {
                    "IdentityId",
                    identityId,
                    "SystemId",
                    systemId,
                    "NeededRights",
                    neededRights,
                    "ExplicitlySetOnly",
                    explicitlySetOnly
                },
                ax,
                x => CheckReturnCode(storeBehaviors, x, null));
            // The reserved zero is overwritten with the real count, so three rows turn the leading
            // 0 into 3. This must happen before Update and GetBytes for the bytes to carry it.
            ax.SetInt32(position, count);
            ax.Update();
            return ax.GetBytes();
        }

        /// <summary>
        /// Always avoids exceptions and is true only for exactly 200000, so a missing object and a
        /// denial both give false.
        /// </summary>
        public bool CheckAuthorizedForCategoryData(int identityId, int systemId, int categoryId, long neededRights, bool explicitlySetOnly)
        {
            string hint = string.Empty;
            return
                CheckReturnCode(StoreBehaviors.AvoidExceptions,
                    ExecuteSproc("[Category].[CheckAuthorizedForCategoryData]",
                    new List<object>
                    {
                        "IdentityId",
                        identityId,
                        "SystemId",
                        systemId,
                        "CategoryId",
                        categoryId,
                        "NeededRights",
                        neededRights,
                        "ExplicitlySetOnly",
                        explicitlySetOnly
                    }, ref hint),
                hint) == 200000;
        }

        /// <summary>
        /// Row layout: 0 name, 1 display name, 2 parent category id, 3 data, 4 data type, 5 Guid, 7
        /// flags, 8 rights, 9 path; column 6 is not read. Exactly one side of the returned tuple is
        /// set.
        /// </summary>
        private static Tuple<Category, CategoryData> ReadStandardCategoryAndData(IDataReader reader)
        {
            string name = reader[0] as string;
            string displayName = reader[1] as string;
            Category category = null;
            int? parentCategoryId = reader[2] as int?;
            if (parentCategoryId.HasValue)
            {
                // The parent is a Category with only Id set. It becomes the ParentCategory of a
                // category row or the Category of a data row.
                category = new Category { Id = parentCategoryId.Value };
            }

            string data = reader[3] as string;
            string dataType = reader[4] as string;
            Guid guid = reader.GetGuid(5);
            int? catFlags = reader[7] as int?;
            long objectRights = reader.GetInt64(8);
            string path = reader[9] as string;

            Category category_res = null;
            CategoryData data_res = null;

            // The string == here is an ordinal, case-sensitive comparison. A category row carries
            // its own id as text in the data column, which XmlConvert parses, so "42" gives Id 42
            // and non-numeric text throws.
            if (dataType == "Category")
            {
                category_res = new Category
                {
                    Id = XmlConvert.ToInt32(data),
                    Name = name,
                    DisplayName = displayName,
                    Path = path,
                    CategoryFlags = catFlags.HasValue ? catFlags.Value : 0,
                    ParentCategory = category,
                    Guid = guid,
                    ObjectRights = objectRights
                };
            }
            else
            {
                data_res = new CategoryData
                {
                    Name = name,
                    Category = category,
                    CategoryPath = path,
                    Data = data,
                    DataType = dataType,
                    Guid = guid,
                    ObjectRights = objectRights
                };
            }

            return Tuple.Create(category_res, data_res);
        }

        /// <summary>
        /// Backslash is the separator this class uses when joining path parts for hints, as in
        /// EvaluateCategoryPath.
        /// </summary>
        private static readonly char[] _illegalChars = new[] { '\\' };

        /// <summary>
        /// Null or empty names pass here, because callers check required names themselves.
        /// Otherwise the first illegal character found raises an ArgumentException carrying both
        /// the name and the character.
        /// </summary>
        private static void ValidateCategoryNameForIllegalChars(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return;
            }

            // Check for illegal characters
            foreach (char c in _illegalChars)
            {
                if (name.Contains(c))
                {
                    throw new ArgumentException(string.Format(
                        CultureInfo.CurrentCulture,
                        ExceptionMessages.ErrorCategoryNameContainsIllegalCharacter,
                        name,
                        c));
                }
            }
        }
    }
}
