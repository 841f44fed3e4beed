/*
 * Serves category systems, the category tree and the data items filed under categories to legacy
 * callers. It converts between the store's object model and XML strings or ArchiveX byte arrays.
 * Each method that calls _store.Execute does so inside a RevertToSelf scope, passing a lambda that
 * works on the store context it is given; results go back out through the LegacyTranslator. The
 * host calls Init to supply the logger, security manager and identity service, and RegisterSession
 * to turn the session user into an identity on a CategoriesStore, which also decides whether
 * impersonation scopes are created. Many overloads only fill in defaults, such as system 1 or data
 * type "SmartObject", and forward to one implementing overload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Transactions;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Authorization.Interfaces;
using SourceCode.Categories.Client;
using SourceCode.Categories.Runtime.Serialization;
using SourceCode.Categories.Runtime.Store;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Serialization;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Categories.Runtime
{
    /// <summary>
    /// Hostable category server that implements both the legacy call surface and the core logging
    /// and impersonation services that its own methods use through _core.
    /// </summary>
    public class CategoryServer :
        IHostableServer,
        ILegacyCategoryServer,
        ICategoryCore
    {
        /// <summary>
        /// Stays null unless the host offers an ILogger service in Init; both logging methods then
        /// do nothing.
        /// </summary>
        ILogger _logger;
        /// <summary>
        /// True only after RegisterSession finds an enabled identity whose ProviderData equals
        /// SSPISecurityProviderGuid; while false, RevertToSelf and ImpersonateSessionUser return
        /// null and no impersonation context is created.
        /// </summary>
        bool _isIntegrated;
        ISecurityManager _securityManager;
        IIdentityService _identityService;
        IAuthorizationService _authorizationService;
        /// <summary>
        /// Cookie of the current session, replaced by each RegisterSession call and handed to every
        /// impersonation context.
        /// </summary>
        string _sessionCookie = String.Empty;
        /// <summary>
        /// Set to this in the constructor, because the ICategoryCore members are implemented
        /// explicitly and can be called only through an interface-typed reference.
        /// </summary>
        readonly ICategoryCore _core;
        readonly ICategoriesStore _store;
        readonly LegacyTranslator _legacyTranslator;

        /// <summary>
        /// Compared case-insensitively against the identity's ProviderData in RegisterSession to
        /// set _isIntegrated.
        /// </summary>
        readonly string SSPISecurityProviderGuid = "B4B5D263-6C81-4DCD-A5FE-68E5AC838CDD";

        /// <summary>
        /// Uses a new CategoriesStore, which is the only store type that RegisterSession gives an
        /// identity to.
        /// </summary>
        public CategoryServer()
            : this(new CategoriesStore())
        {
        }

        public CategoryServer(ICategoriesStore store)
        {
            // A null store is rejected here so that every later _store.Execute call can assume a
            // store.
            if (store == null) throw new ArgumentNullException("store", ExceptionMessages.ErrorCategoriesStoreIsNull);

            _core = this;
            _store = store;
            _legacyTranslator = new LegacyTranslator();
        }

        IDisposable ICategoryCore.RevertToSelf()
        {
            // A null return is allowed because a using statement on a null resource disposes
            // nothing, so callers can wrap work in this scope whether or not integration is on.
            if (!_isIntegrated)
                return null;

            // Built with the session cookie and the flag false; ImpersonateSessionUser differs
            // only in passing true.
            return new HostServerImpersonationContext(_securityManager, _sessionCookie, false);
        }

        IDisposable ICategoryCore.ImpersonateSessionUser()
        {
            if (!_isIntegrated)
                return null;

            return new HostServerImpersonationContext(_securityManager, _sessionCookie, true);
        }

        void ICategoryCore.Log(LogMessage message, params object[] args)
        {
            // Logging is optional, so with no hosted logger the message and its arguments are
            // dropped.
            if (_logger == null) return;

            string[] a;
            // Arguments are turned into strings, with null becoming the text <NULL>; for example
            // (5, null) is logged as "5" and "<NULL>".
            if (args == null || args.Length == 0)
            {
                a = new string[0];
            }
            else
            {
                a = new string[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    object o = args[i];
                    a[i] = o == null ? "<NULL>" : o.ToString();
                }
            }

            // The namespace of this class is used as the log source and the message enum is passed
            // as its numeric value.
            _logger.LogMessage(typeof(CategoryServer).Namespace, (long)message, a);
        }

        void ICategoryCore.LogException(LogMessage message, Exception ex, params object[] args)
        {
            // Same argument conversion as Log, with the exception passed along for the logger to
            // record.
            if (_logger == null) return;

            string[] a;
            if (args == null || args.Length == 0)
            {
                a = new string[0];
            }
            else
            {
                a = new string[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    object o = args[i];
                    a[i] = o == null ? "<NULL>" : o.ToString();
                }
            }

            _logger.LogExceptionMsg(typeof(CategoryServer).Namespace, (long)message, a, ex);
        }

        #region IHostableServer Members

        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
            // No-op
        }

        /// <summary>
        /// Must run after Init, because it uses the security manager and identity service that Init
        /// fetches.
        /// </summary>
        public void RegisterSession(string SessionCookie)
        {
            // The cookie is kept even when the store is not a CategoriesStore and the method
            // returns right after.
            _sessionCookie = SessionCookie;

            if (!(_store is CategoriesStore)) return;

            ((CategoriesStore)_store).Identity = null;
            // Identity and integration are reset before the lookup, so an empty cookie or a failed
            // lookup does not keep the previous session's user.
            _isIntegrated = false;

            if (string.IsNullOrEmpty(SessionCookie)) return;

            ICachedIdentity defaultIdentity = null;

            // The session's primary credentials give the fully qualified user name, which is then
            // looked up as a User identity.
            FQName categoriesUser = _securityManager.GetSessionPrimaryCredentials(SessionCookie).FullyQualifiedName;
            defaultIdentity = _identityService.GetIdentityFromName(categoriesUser, IdentityType.User, String.Empty);

            // Only an enabled identity is attached to the store; a missing or disabled one ends in
            // the InvalidOperationException below, naming the user.
            if (defaultIdentity != null && defaultIdentity.Enabled)
            {
                if (_store is CategoriesStore)
                    ((CategoriesStore)_store).Identity = defaultIdentity;

                // Integration, and with it impersonation, is switched on only for identities from
                // the provider whose key matches SSPISecurityProviderGuid.
                _isIntegrated = String.Equals(SSPISecurityProviderGuid, defaultIdentity.ProviderData, StringComparison.OrdinalIgnoreCase);

                return;
            }

            throw new InvalidOperationException(String.Format(ExceptionMessages.InvalidOperationCouldNotFindUser, categoriesUser.FQN));
        }

        public bool RequiresAuthenticaton()
        {
            return true;
        }

        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            // The logger is taken only if the host reports it as hosted, so a host without logging
            // still initialises.
            if (ServiceMarshalling.IsServiceHosted(typeof(ILogger).ToString()))
            {
                _logger = (ILogger)ServiceMarshalling.GetHostedService(typeof(ILogger));
            }

            // A failure here is logged and not rethrown, leaving the remaining service fields
            // null; RegisterSession relies on them being set.
            try
            {
                _securityManager = ServerMarshaling.GetSecurityManagerContext();
                _identityService = (IIdentityService)ServiceMarshalling.GetHostedService(typeof(IIdentityService));

                _authorizationService = (IAuthorizationService)ServiceMarshalling.GetHostedService("SourceCode.Authorization.Service.AuthorizationService");
            }
            catch (Exception ex)
            {
                _core.LogException(LogMessage.Server_InitializationFailure, ex, ex.Message);
            }
        }

        public void Unload()
        {
            // No-op
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Builds a name from the data type, the current local date and time and a process-wide
        /// counter, so two items made within the same second still differ.
        /// </summary>
        private static string CreateDefaultItemName(string dataType)
        {
            DateTime n = DateTime.Now;

            // Interlocked.Increment makes the counter step atomic across threads; the uint cast
            // prints values past int.MaxValue as positive, for example a wrap to int.MinValue
            // shows as 2147483648.
            return string.Format(CultureInfo.CurrentCulture, "{0} {1} {2} {3}", dataType, n.ToShortDateString(), n.ToLongTimeString(), (uint)Interlocked.Increment(ref _counter));
        }

        private static volatile int _counter;

        /// <summary>
        /// Turns user text into a literal LIKE pattern by bracketing the three LIKE wildcard
        /// characters, then appends the given suffix; for example "50%_a" with "%" gives
        /// "50[%][_]a%".
        /// </summary>
        private static string EscapeLikeClause(string clause, string append)
        {
            // Null or empty text yields the suffix alone, so a null prefix with "%" matches every
            // name.
            if (string.IsNullOrEmpty(clause))
            {
                return append;
            }

            StringBuilder escaped = new StringBuilder(clause.Length);
            for (int i = 0; i < clause.Length; i++)
            {
                char c = clause[i];
                switch (c)
                {
                    case '%':
                        escaped.Append("[%]");
                        continue;
                    case '_':
                        escaped.Append("[_]");
                        continue;
                    case '[':
                        escaped.Append("[[]");
                        continue;
                }

                escaped.Append(c);
            }

            // A null suffix adds nothing, so the result is just the escaped text.
            escaped.Append(append ?? "");
            return escaped.ToString();
        }
        #endregion

        #region ILegacyCategoryServer

        /// <summary>
        /// Prefix search on category names within a system, returned in the ArchiveX byte format;
        /// the string variant below returns the same result as XML.
        /// </summary>
        public byte[] GetCategoriesStartsWithAx(string startsWithName, int systemId)
        {
            using (_core.RevertToSelf())
            {
                // The prefix is escaped and given a trailing % so that only names beginning with
                // the literal prefix match.
                return _store.Execute(c => _legacyTranslator.GetCategoriesToArchiveX(
                    c.FindCategories(EscapeLikeClause(startsWithName, "%"), systemId, StoreBehaviors.None)));
            }
        }

        [Obsolete("Use GetCategoriesStartsWithAx for better performance")]
        public string GetCategoriesStartsWith(string startsWithName, int systemId)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => _legacyTranslator.GetCategoriesToXml(
                    c.FindCategories(EscapeLikeClause(startsWithName, "%"), systemId, StoreBehaviors.None)));
            }
        }

        /// <summary>
        /// Each id becomes a Category carrying only that Id; the Select is lazy and is enumerated
        /// by the store inside Execute.
        /// </summary>
        public byte[] GetCategoriesAx(int systemId, List<int> categoryIds)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => _legacyTranslator.GetCategoriesToArchiveX(
                    c.GetCategories(categoryIds.Select(x => new Category { Id = x }), StoreBehaviors.None)));
            }
        }
       
        [Obsolete("Use GetCategoriesAx for better performance")]
        public string GetCategories(int systemId, List<int> categoryIds)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => _legacyTranslator.GetCategoriesToXml(
                    c.GetCategories(categoryIds.Select(x => new Category { Id = x }), StoreBehaviors.None)));
            }
        }
       
        /// <summary>
        /// The XML may describe several categories; the result is the sum of the counts the store
        /// returns for each update.
        /// </summary>
        public int UpdateCategory(int systemId, string categoryXml)
        {
            using (_core.RevertToSelf())
            {
                // All updates run in one Execute call, in the order the translator yields them.
                return _store.Execute(c =>
                {
                    int updated = 0;
                    foreach (Category cat in _legacyTranslator.UpdateCategory_FromXml(systemId, categoryXml))
                    {
                        updated += c.UpdateCategory(cat, StoreBehaviors.None);
                    }
                    return updated;
                });
            }
        }

        public int SetCategoryFlags(int categoryId, int flags)
        {
            using (_core.RevertToSelf())
            {
                Category category = new Category { Id = categoryId };
                return _store.Execute(c => c.SetCategoryFlags(category, flags, StoreBehaviors.None));
            }
        }

        /// <summary>
        /// The store returns all children of the parent, and only those belonging to systemId are
        /// kept before translation.
        /// </summary>
        public byte[] GetCategoryChildrenAx(int systemId, int parentCatId)
        {
            using (_core.RevertToSelf())
            {
                Category category = new Category { Id = parentCatId };
                return _store.Execute(c => _legacyTranslator.GetCategoriesToArchiveX(
                    c.GetCategoryChildren(category, StoreBehaviors.None).Where(x => x.CategorySystem.Id == systemId)));
            }
        }

        [Obsolete("Use GetCategoryChildrenAx for better performance")]
        public string GetCategoryChildren(int systemId, int parentCatId)
        {
            using (_core.RevertToSelf())
            {
                Category category = new Category { Id = parentCatId };
                return _store.Execute(c => _legacyTranslator.GetCategoryChildrenToXml(
                    c.GetCategoryChildren(category, StoreBehaviors.None).Where(x => x.CategorySystem.Id == systemId)));
            }
        }

        /// <summary>
        /// The path is split on the delimiter string with empty parts dropped, so "A//B/" with "/"
        /// gives the two segments A and B.
        /// </summary>
        public bool CheckAuthorizedForCategoryPath(int systemId, string dataPath, string delimiter, long neededRights)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    string[] path = dataPath.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
                    return c.CheckAuthorizedForCategoryPath(systemId, path, neededRights);
                });
            }
        }

        public bool DoesCategoryExist(int systemId, int parentCategoryId, string name)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => c.DoesCategoryExist(systemId, parentCategoryId, name));
            }
        }

        public bool DoesCategoryExist(int systemId, int categoryId)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => c.DoesCategoryExist(systemId, categoryId));
            }
        }

        public bool DoesCategoryDataExist(int systemId, int parentCategoryId, string data, string dataType)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => c.DoesCategoryDataExist(systemId, parentCategoryId, data, dataType));
            }
        }

        /// <summary>
        /// Returns the inverse of CanCreateCategory, so true means a category with this name cannot
        /// be created under the given parent.
        /// </summary>
        public bool ValidateCategory(int systemId, int categoryId, string displayName)
        {
            // legacy primitive returns true also for invalid parent category id
            if (String.IsNullOrEmpty(displayName))
                return false;

            using (_core.RevertToSelf())
            {
                Category category = new Category { CategorySystem = new CategorySystem { Id = systemId }, ParentCategory = new Category { Id = categoryId }, Name = displayName};
                // AvoidExceptions is passed, so the check answers with a boolean on failure
                // instead of throwing.
                return !_store.Execute(c => c.CanCreateCategory(category, StoreBehaviors.AvoidExceptions));
            }
        }

        /// <summary>
        /// Returns true when the data item cannot be created, like ValidateCategory;
        /// allowExceptions chooses whether the store may throw or must answer with a boolean.
        /// </summary>
        public bool ValidateCategoryData(int systemId, int parentCategoryId, string displayName, string dataType, bool allowExceptions)
        {
            // legacy primitives return true also for invalid parameter combinations
            if (systemId <= 0 || parentCategoryId <= 0 || String.IsNullOrEmpty(displayName) || String.IsNullOrEmpty(dataType))
                return false;

            using (_core.RevertToSelf())
            {
                CategoryData categoryData = new CategoryData { Category = new Category { CategorySystem = new CategorySystem { Id = systemId }, Id = parentCategoryId }, Name = displayName, DataType = dataType };
                return !_store.Execute(c => c.CanCreateCategoryData(categoryData, allowExceptions ? StoreBehaviors.None : StoreBehaviors.AvoidExceptions));
            }
        }

        /// <summary>
        /// Every category parsed from the XML is assigned to systemId and created, and the XML
        /// built from the created objects is returned.
        /// </summary>
        public string CreateCategory(int systemId, string categoryXml)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    List<Category> cats = new List<Category>();
                    foreach (Category cat in _legacyTranslator.CreateCategoryFromXml(categoryXml))
                    {
                        // The system from the parameter overrides whatever system the parsed
                        // category carried.
                        cat.CategorySystem = new CategorySystem { Id = systemId };
                        c.CreateCategory(cat, StoreBehaviors.None);
                        cats.Add(cat);
                    }
                    return _legacyTranslator.CreateCategoryToXml(cats);
                });
            }
        }

        #region DeleteCategory
        /// <summary>
        /// Deletes only an empty category and ignores a missing one; the input id is returned
        /// whether or not anything was deleted.
        /// </summary>
        public int DeleteCategory(int categoryID)
        {
            using (_core.RevertToSelf())
            {
                Category category = new Category { Id = categoryID };
                _store.Execute(c => { c.DeleteCategory(category, null, CategoryDeleteBehaviors.OnlyIfEmpty, StoreBehaviors.IgnoreNotFoundExceptions); return 0; });
                return categoryID;
            }
        }

        /// <summary>
        /// Ids from the XML and categoryId are collected in a set, so duplicates are deleted once;
        /// XML ids 4 and 7 with categoryId 4 make the set {4, 7}.
        /// </summary>
        public int DeleteCategory(int systemId, int categoryId, int newCatId, string categoryXml)
        {
            // The XML is parsed here before the RevertToSelf scope opens, so parse errors come
            // from outside the store call.
            var rowsAffected = new HashSet<int>(_legacyTranslator.CreateCategoryFromXml(categoryXml).Select(x => x.Id));
            rowsAffected.Add(categoryId);
        
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    Category newCat = new Category { Id = newCatId };
                    // One Category object is reused and only its Id changes per iteration; each
                    // delete names newCatId as the second category argument.
                    Category cat = new Category();
                    foreach (int id in rowsAffected)
                    {
                        cat.Id = id;
                        c.DeleteCategory(cat, newCat, CategoryDeleteBehaviors.OnlyIfEmpty, StoreBehaviors.IgnoreNotFoundExceptions);
                    }

                    // The count is of distinct ids attempted, not of categories actually deleted;
                    // the example above returns 2.
                    return rowsAffected.Count;
                });
            }
        }

        public List<string> DeleteCategory(int systemId, string categoryXml)
        {
            using (_core.RevertToSelf())
            {
                // Parsing first makes malformed XML fail with an XmlException before the store is
                // touched.
                XDocument.Parse(categoryXml); // validate the XML

                return _store.Execute(c =>
                {
                    List<string> names = new List<string>();

                    // Each pair from the translator supplies an id and a name; the name is
                    // returned for every attempted deletion, including ones the store skips as not
                    // found.
                    foreach (var info in _legacyTranslator.DeleteCategoryFromXml(categoryXml))
                    {
                        Category category = new Category { Id = info.Item1, Name = info.Item2 };
                        c.DeleteCategory(category, null, CategoryDeleteBehaviors.OnlyIfEmpty, StoreBehaviors.IgnoreNotFoundExceptions);
                        names.Add(category.Name);
                    }

                    return names;
                });
            }
        }
        #endregion

        /// <summary>
        /// Passes a null data type to the overload below.
        /// </summary>
        public byte[] GetCategoriesAx(int systemId)
        {
            return GetCategoriesAx(systemId, (string)null);
        }
        
        [Obsolete("Use GetCategoriesAx for better performance")]
        public string GetCategories(int systemId)
        {
            return GetCategories(systemId, (string)null);
        }
        
        /// <summary>
        /// Returns the category headers of the whole system; dataType is not handed to the store.
        /// </summary>
        public byte[] GetCategoriesAx(int systemId, string dataType)
        {
            using (_core.RevertToSelf())
            {
                CategorySystem cs = new CategorySystem { Id = systemId };
                return _store.Execute(c => _legacyTranslator.GetCategoriesToArchiveX(
                    c.GetCategoryHeaders(cs, StoreBehaviors.None)));
            }
        }

        /// <summary>
        /// Data items are fetched only when getCategoryData is true; otherwise null goes to the
        /// translator, along with both checksums for it to use.
        /// </summary>
        public byte[] GetCategoriesAndDataAx(int systemId, string dataType, bool getCategoryData, int categoriesCrc, int dataCrc)
        {
            using (_core.RevertToSelf())
            {
                CategorySystem system = new CategorySystem { Id = systemId };
                return _store.Execute(c => _legacyTranslator.GetCategoriesAndDataToArchiveX(
                    c.GetCategoryHeaders(system, StoreBehaviors.None),
                    getCategoryData ? c.GetCategoryDataItems(new CategorySystem { Id = systemId }, dataType, StoreBehaviors.None) : null,
                    categoriesCrc, dataCrc));
            }
        }

        [Obsolete("Use GetCategoriesAx for better performance")]
        public string GetCategories(int systemId, string dataType)
        {
            using (_core.RevertToSelf())
            {
                CategorySystem cs = new CategorySystem { Id = systemId };
                return _store.Execute(c => _legacyTranslator.GetCategoriesToXml(
                    c.GetCategoryHeaders(cs, StoreBehaviors.None)));
            }
        }

        /// <summary>
        /// The path is split on the delimiter with empty parts dropped; with create true, missing
        /// segments are created as the path is walked.
        /// </summary>
        public int FindCategoryIdByPathName(int systemId, string dataPath, string delimiter, bool create)
        {
            using (_core.RevertToSelf())
            {
                Category cat = new Category { CategorySystem = new CategorySystem { Id = systemId } };
                return _store.Execute(c =>
                {
                    CategoryPathEvaluationOptions options = create ? CategoryPathEvaluationOptions.CreateIfNotFound : CategoryPathEvaluationOptions.None;
                    string[] path = dataPath.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
                    // AvoidExceptions is used, and the result is whatever Id the evaluation leaves
                    // on cat.
                    c.EvaluateCategoryPath(cat, path, options, StoreBehaviors.AvoidExceptions);
                    return cat.Id;
                });
            }
        }

        /// <summary>
        /// The store fills in the Id of the passed object, which is read back after the call.
        /// </summary>
        public int GetCategorySystemId(string systemName)
        {
            using (_core.RevertToSelf())
            {
                CategorySystem categorySystem = new CategorySystem { Name = systemName };
                return _store.Execute(c =>
                {
                    c.GetCategorySystem(categorySystem, StoreBehaviors.None);
                    return categorySystem.Id;
                });
            }
        }

        public int CreateCategorySystem(string systemName)
        {
            using (_core.RevertToSelf())
            {
                CategorySystem categorySystem = new CategorySystem { Name = systemName };
                return _store.Execute(c =>
                {
                    c.CreateCategorySystem(categorySystem, StoreBehaviors.None);
                    return categorySystem.Id;
                });
            }
        }

        /// <summary>
        /// The system and its root category are created in one Execute call and in this order; root
        /// shares the system object, so the Id set by the first call is seen by the second.
        /// </summary>
        public int CreateCategorySystem(string systemName, string rootName, string rootDisplayname, string rootDescription)
        {
            using (_core.RevertToSelf())
            {
                Category root = new Category { CategorySystem = new CategorySystem { Name = systemName }, Name = rootName, DisplayName = rootDisplayname, Description = rootDescription };
                return _store.Execute(c =>
                {
                    c.CreateCategorySystem(root.CategorySystem, StoreBehaviors.None);
                    c.CreateCategory(root, StoreBehaviors.None);
                    return root.CategorySystem.Id;
                });
            }
        }

        /// <summary>
        /// Looks at every data item in oldCatId regardless of type, keeps those whose Data equals
        /// objData exactly, and files them under categoryId.
        /// </summary>
        public int UpdateObjectCategory(int systemId, int categoryId, int oldCatId, string objData)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    var data = c.GetCategoryDataItems(new Category { Id = oldCatId}.Unit(), null, StoreBehaviors.None);
                    var items = data.Where(x => x.Data == objData).ToList();

                    if (items.Any())
                    {
                        Category newCat = new Category { Id = categoryId};
                        // The Select repoints each matching item at the new category as the store
                        // enumerates it; 0 is returned when nothing matched.
                        return c.AddDataToCategory(items.Select(x => { x.Category = newCat; return x; }), StoreBehaviors.None);
                    }

                    return 0;
                });
            }
        }

        /// <summary>
        /// Asks whether the single category, wrapped by Unit as a sequence, holds the given data;
        /// AvoidExceptions is passed.
        /// </summary>
        public bool FindObjectCategory(int systemId, int categoryId, string data)
        {            
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    var categories = new Category { Id = categoryId }.Unit();
                    return c.CategoriesHaveData(categories, data, StoreBehaviors.AvoidExceptions);
                });
            }          
        }
        
        /// <summary>
        /// Updated CategoryData item with a new name.
        /// </summary>
        /// <param name="itemName">New name.</param>
        /// <param name="dataId">Item Identifier.</param>
        /// <returns>Returns the of objects with names updated (count of updated rows).</returns>
        public int UpdateCategoryDataName(string dataId, string itemName, string dataTypes)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => c.UpdateDataName(new CategoryData { Data = dataId, Name = itemName, DataType = dataTypes }, StoreBehaviors.None));
            }
        }

        /// <summary>
        /// Forwards with system 1.
        /// </summary>
        public int CreateObjectCategory(string objData, string dataTypes, string itemName, string dataPath,
                                    bool dataMove, DependentTransaction transaction)
        {
            return CreateObjectCategory(objData, dataTypes, itemName, dataPath, dataMove, 1, transaction);
        }

        /// <summary>
        /// With no path the item goes to the system's root category; otherwise the
        /// backslash-separated path is walked and missing segments are created.
        /// </summary>
        public int CreateObjectCategory(string objData, string dataTypes, string itemName, string dataPath,
                                    bool dataMove, int systemId, DependentTransaction transaction)
        {
            using (_core.RevertToSelf()) 
            {
                return _store.Execute(c => {
                    var system = new CategorySystem { Id = systemId };
                    var category = new Category { CategorySystem = system };

                    if (string.IsNullOrEmpty(dataPath))
                    {
                        category.Id = c.GetRootCategory(system, StoreBehaviors.None).Id;
                    }
                    else
                    {
                        // Empty segments are dropped, so "Workflow\\Reports\\" yields the two
                        // segments Workflow and Reports.
                        string[] path = dataPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                        c.EvaluateCategoryPath(category, path, CategoryPathEvaluationOptions.CreateIfNotFound, StoreBehaviors.None);
                    }

                    // The data item gets a new Category holding only the resolved Id, and the
                    // count returned by AddDataToCategory is the result.
                    var data = new CategoryData { Category = new Category { Id = category.Id }, Data = objData, DataType = dataTypes, Name = itemName }.Unit();                   
                    return c.AddDataToCategory(data, StoreBehaviors.None);
                });
            }
        }

        /// <summary>
        /// Same as the system-id overload, except that the system is first looked up by name so the
        /// root and path lookups have its Id.
        /// </summary>
        public int CreateObjectCategory(string objData, string dataTypes, string itemName, string dataPath,
                                    bool dataMove, string systemName, DependentTransaction transaction)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => {
                    var system = new CategorySystem { Name = systemName };
                    // This lookup fills in the system's Id before GetRootCategory or
                    // EvaluateCategoryPath use it.
                    c.GetCategorySystem(system, StoreBehaviors.None);

                    var category = new Category { CategorySystem = system };

                    if (string.IsNullOrEmpty(dataPath))
                    {
                        category.Id = c.GetRootCategory(system, StoreBehaviors.None).Id;
                    }
                    else
                    {
                        string[] path = dataPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                        c.EvaluateCategoryPath(category, path, CategoryPathEvaluationOptions.CreateIfNotFound, StoreBehaviors.None);
                    }

                    var data = new CategoryData { Category = new Category { Id = category.Id }, Data = objData, DataType = dataTypes, Name = itemName }.Unit();
                    return c.AddDataToCategory(data, StoreBehaviors.None);
                });
            }
        }

        public int CreateObjectCategory(int systemId, int categoryId, string objData, string dataType, string itemName, string dataPath, bool dataMove)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => {
                    var system = new CategorySystem { Id = systemId };
                    // When categoryId is 1 or more it is used directly and dataPath is ignored.
                    var category = new Category { Id = categoryId, CategorySystem = system };

                    // A categoryId below 1 means the target is resolved from the path instead,
                    // or is the system's root category when there is no path.
                    if (categoryId < 1 && string.IsNullOrEmpty(dataPath))
                    {
                        category.Id = c.GetRootCategory(system, StoreBehaviors.None).Id;
                    }
                    else if (categoryId < 1)
                    {
                        string[] path = dataPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                        c.EvaluateCategoryPath(category, path, CategoryPathEvaluationOptions.CreateIfNotFound, StoreBehaviors.None);
                    }

                    var data = new CategoryData { Category = new Category { Id = category.Id }, Data = objData, DataType = dataType, Name = itemName }.Unit();
                    return c.AddDataToCategory(data, StoreBehaviors.None);
                });
            }
        }

        /// <summary>
        /// Adds one data item per string in dataList to categoryId, all with the same data type.
        /// </summary>
        public int CreateObjectCategory(int systemId, int categoryId, List<string> dataList, string dataType, string itemName)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    // An empty name is treated like null, so each item then gets its own generated
                    // default name.
                    if (itemName == String.Empty)
                    {
                        itemName = null; // normalize query parameters
                    }

                    int counter = 0;
                    // With a given name, the first item takes it unchanged and later ones add the
                    // counter after its increment: names X, X 2, X 3 for three items, with no X 1.
                    var data = dataList.Select(x =>
                            new CategoryData { Category = new Category { Id = categoryId }, Data = x, DataType = dataType, Name = 
                                itemName == null ? CreateDefaultItemName(dataType) : (counter++ == 0 ? itemName : String.Format(CultureInfo.CurrentCulture, "{0} {1}", itemName, counter)) });

                    return c.AddDataToCategory(data, StoreBehaviors.None); 
                });
            }
        }

        /// <summary>
        /// Files one item under the category, or under the category that the backslash-separated
        /// path names when the id is below 1.
        /// </summary>
        public int CreateObjectCategory(CategoryData obj, int systemID, int categoryID, string dataPath, DependentTransaction transaction)
        {
            return CreateObjectCategory(systemID, categoryID, obj.Data, obj.DataType, obj.Name, dataPath, false);
        }

        /// <summary>
        /// Files the items under the category, each item that names no category of its own.
        /// </summary>
        public int CreateObjectCategory(CategoryDataCollection coll, int systemID, int categoryID, DependentTransaction transaction)
        {
            foreach (CategoryData data in coll)
            {
                // Items that already name a category keep it; the caller's objects are changed in
                // place before the store call.
                data.Category = data.Category ?? new Category { Id = categoryID };
            }

            using (_core.RevertToSelf())
            {
                return _store.Execute(c => c.AddDataToCategory(coll, StoreBehaviors.None));
            }
        }

        /// <summary>
        /// Takes the items as the datalist XML of the client's CategoryDataCollection.
        /// </summary>
        public int CreateObjectCategory(string collXml, int systemID, int categoryID, DependentTransaction transaction)
        {
            return CreateObjectCategory(_legacyTranslator.CreateCategoryDataFromXml(collXml), systemID, categoryID, transaction);
        }

        public int CreateObjectCategory(string objData, string dataTypes, string itemName, string dataPath, bool dataMove)
        {
            // Forwards with system 1 and category id 0, so the target comes from dataPath or is
            // the root category.
            return CreateObjectCategory(1, 0, objData, dataTypes, itemName, dataPath, dataMove);
        }

        public int CreateObjectCategory(int systemId, int categoryId, List<string> dataList)
        {
            // Defaults the data type to "SmartObject"; the name defaults as in the list overload.
            return CreateObjectCategory(systemId, categoryId, dataList, "SmartObject");
        }

        public int CreateObjectCategory(int systemId, int categoryId, string objData, string dataType)
        {
            // Wraps the single data string in a one-element list.
            return CreateObjectCategory(systemId, categoryId, new List<string> {objData}, dataType);
        }

        public int CreateObjectCategory(int systemId, int categoryId, string objData, string dataType, string itemName)
        {
            return CreateObjectCategory(systemId, categoryId, new List<string> { objData }, dataType, itemName);
        }

        public int CreateObjectCategory(int systemId, int categoryId, List<string> dataList, string dataType)
        {
            // A null name makes every item receive a generated default name.
            return CreateObjectCategory(systemId, categoryId, dataList, dataType, null);
        }

        /// <summary>
        /// Returns 1 when the boolean overload returns true, which happens only when the create
        /// added no items; a create that adds one item returns 0 here.
        /// </summary>
        public int CreateObjectCategoryToSystem(int categoryId, string objData, string itemName)
        {
            if (!CreateObjectCategoryToSystem(categoryId, objData, itemName, false))
                return 0;

            return 1;
        }

        public bool CreateObjectCategoryToSystem(int categoryId, string objData, string itemName, bool myValue)
        {
            // Uses system 1 and data type "SmartObject", and returns true only when
            // AddDataToCategory reported 0.
            return CreateObjectCategory(1, categoryId, objData, "SmartObject", itemName) == 0;
        }

        /// <summary>
        /// Data items of all the listed categories, fetched with a null data type and translated to
        /// ArchiveX bytes.
        /// </summary>
        public byte[] GetCategoryDataAx(List<int> catIds)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => {
                    IEnumerable<Category> categories = catIds.Select(x => new Category { Id = x });
                    return _legacyTranslator.GetCategoryDataToArchiveX(
                        c.GetCategoryDataItems(categories, null, StoreBehaviors.None));
                });
            }
        }

        [Obsolete("Use GetCategoryDataAx for better performance")]
        public string GetCategoryData(List<int> catIds)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => {
                    IEnumerable<Category> categories = catIds.Select(x => new Category { Id = x });
                    return _legacyTranslator.GetCategoryDataToXml(
                        c.GetCategoryDataItems(categories, null, StoreBehaviors.None)); 
                });
            }
        }

        /// <summary>
        /// Returns the Id of the first category holding the given data and type, or -1 when there
        /// is none.
        /// </summary>
        public int GetCategoryDataById(string dataId, string dataType)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    foreach (Category cat in c.GetCategoriesByData(new CategoryData { Data = dataId, DataType = dataType}, StoreBehaviors.None))
                        return cat.Id;

                    return -1;
                });
            }
        }

        /// <summary>
        /// Returns every matching category Id, or an empty list when none holds the data.
        /// </summary>
        public List<int> GetCategoriesByDataId(string dataId, string dataType)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    IEnumerable<Category> categoryIDs = c.GetCategoriesByData(new CategoryData { Data = dataId, DataType = dataType }, StoreBehaviors.None);

                    return categoryIDs.Select(x => x.Id).ToList();
                });
            }
        }

        /// <summary>
        /// Forwards a one-element id list to GetCategoryDataAx; systemId is not passed on.
        /// </summary>
        public byte[] GetObjectsByCategoryIdAx(int systemId, int categoryId)
        {
            return GetCategoryDataAx(new List<int>() { categoryId });
        }

        [Obsolete("Use GetObjectsByCategoryIdAx for better performance")]
        public string GetObjectsByCategoryId(int systemId, int categoryId)
        {
            return GetCategoryData(new List<int>() { categoryId });
        }

        public byte[] GetCategoryDataAx(int systemId)
        {
            return GetCategoryDataAx(systemId, (string)null);
        }

        [Obsolete("Use GetCategoryDataAx for better performance")]
        public string GetCategoryData(int systemId)
        {
            return GetCategoryData(systemId, (string)null);
        }
       
        /// <summary>
        /// Data items of a whole system, optionally of one type, as ArchiveX bytes.
        /// </summary>
        public byte[] GetCategoryDataAx(int systemId, string dataType)
        {
            using (_core.RevertToSelf())
            {
                CategorySystem system = new CategorySystem { Id = systemId };
                return _store.Execute(c => _legacyTranslator.GetCategoryDataToArchiveX(
                    c.GetCategoryDataItems(system, dataType, StoreBehaviors.None)));
            }
        }

        [Obsolete("Use GetCategoryDataAx for better performance")]
        public string GetCategoryData(int systemId, string dataType)
        {
            using (_core.RevertToSelf())
            {
                CategorySystem system = new CategorySystem { Id = systemId };
                return _store.Execute(c => _legacyTranslator.GetCategoryDataToXml(
                    c.GetCategoryDataItems(system, dataType, StoreBehaviors.None)));
            }
        }

        /// <summary>
        /// The root XML is parsed inside the store call, then combined with the category's children
        /// from systemId and its own data items of the requested type.
        /// </summary>
        public string GetObjectsByCategoryRoot(int systemId, int categoryId, string dataType, string xmlDocRoot)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => {
                    Category category = new Category { Id = categoryId };
                    return _legacyTranslator.GetObjectsByCategoryRootToXml(
                        XDocument.Parse(xmlDocRoot),
                        c.GetCategoryChildren(category, StoreBehaviors.None).Where(x => x.CategorySystem.Id == systemId),
                        c.GetCategoryDataItems(category.Unit(), dataType, StoreBehaviors.None)); 
                });
            }
        }

        /// <summary>
        /// Children are filtered to systemId after the store returns them, while data items are
        /// read for the category itself.
        /// </summary>
        public byte[] GetObjectsByCategoryIdAx(int systemId, int categoryId, string dataType)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    Category category = new Category { Id = categoryId };
                    return _legacyTranslator.GetObjectsByCategoryIdToArchiveX(
                        c.GetCategoryChildren(category, StoreBehaviors.None).Where(x => x.CategorySystem.Id == systemId),
                        c.GetCategoryDataItems(category.Unit(), dataType, StoreBehaviors.None));
                });
            }
        }

        [Obsolete("Use GetObjectsByCategoryIdAx for better performance")]
        public string GetObjectsByCategoryId(int systemId, int categoryId, string dataType)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    Category category = new Category { Id = categoryId };
                    return _legacyTranslator.GetObjectsByCategoryIdToXml(
                        c.GetCategoryChildren(category, StoreBehaviors.None).Where(x => x.CategorySystem.Id == systemId),
                        c.GetCategoryDataItems(category.Unit(), dataType, StoreBehaviors.None));
                });
            }
        }

        /// <summary>
        /// Forwards with system 1 and no transaction.
        /// </summary>
        public int DeleteObjectCategoryData(string objData, string dataTypes)
        {
            return DeleteObjectCategory(1, objData, dataTypes, null);
        }

        public int DeleteObjectCategory(int systemId, string objData, string dataType)
        {
            return DeleteObjectCategory(systemId, objData, dataType, null);
        }

        /// <summary>
        /// Deletes data items matched by their Data and DataType values; the result is the count
        /// DeleteData returns.
        /// </summary>
        public int DeleteObjectCategory(int systemId, string objData, string dataType, DependentTransaction transaction)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c => c.DeleteData(new CategoryData { Data = objData, DataType = dataType }.Unit(), StoreBehaviors.None));
            }
        }

        public int DeleteObjectCategory(string objData, DependentTransaction transaction)
        {
            // Forwards with system -1 and a null data type.
            return DeleteObjectCategory(-1, objData, null, transaction);
        }

        public int DeleteObjectCategory(string systemName, string objData)
        {
            // The system Id is looked up first in its own scope and Execute call, before the
            // delete runs.
            return DeleteObjectCategory(GetCategorySystemId(systemName), objData, (string)null);
        }

        public int DeleteObjectCategory(string systemName, string objData, string dataType)
        {
            return DeleteObjectCategory(GetCategorySystemId(systemName), objData, dataType);
        }

        /// <summary>
        /// Pairs the two lists by position up to the longer length, repeating the last element of
        /// the shorter one.
        /// </summary>
        public int DeleteCategoryData(List<string> data, List<string> dataType, int categoryID, bool deleteParentCategoryIfEmpty)
        {
            List<CategoryData> datas = new List<CategoryData>(data.Count);
            // For example data a, b, c with data type T gives (a,T), (b,T), (c,T); an empty
            // dataType list gives null types, and data must not be empty while dataType has items,
            // since index -1 would throw ArgumentOutOfRangeException.
            for (int i = 0; i < Math.Max(data.Count, dataType.Count); i++)
                datas.Add(new CategoryData 
                { 
                    Data = data[Math.Min(i, data.Count - 1)], 
                    DataType = dataType.Count == 0 ? null : dataType[Math.Min(i, dataType.Count - 1)] 
                });

            using (_core.RevertToSelf())
            {
                return _store.Execute(c => 
                {
                    int result = c.DeleteData(datas, StoreBehaviors.None);

                    // When asked, categoryID is then deleted only if it is now empty, and a
                    // missing category is ignored.
                    if (deleteParentCategoryIfEmpty)
                        c.DeleteCategory(new Category { Id = categoryID }, null, CategoryDeleteBehaviors.OnlyIfEmpty, StoreBehaviors.IgnoreNotFoundExceptions);

                    // The result counts deleted data items only, not the category.
                    return result;
                });
            }
        }
       
        public int DeleteObjectCategoryData(int systemId, int categoryId, string objData)
        {
            using (_core.RevertToSelf())
            {
                // Matches on Data alone, with no data type set.
                return _store.Execute(c => c.DeleteData(new CategoryData { Data = objData }.Unit(), StoreBehaviors.None));
            }
        }

        /// <summary>
        /// Each hit is written as a record starting with byte 1, and the list ends with byte 0; a
        /// negative underCategory means no category filter.
        /// </summary>
        public byte[] SearchCategoriesAndData(string wildcard, int underCategory, int maxRows)
        {
            using (_core.RevertToSelf())
            {
                return _store.Execute(c =>
                {
                    // The store turns the user's wildcard into a LIKE pattern, escaping it once.

                    Category catFilter = underCategory < 0 ? null : new Category { Id = underCategory };
                    Category cat = catFilter;
                    ArchiveX bob = new ArchiveX();
                    foreach (var result in c.FindCategoriesAndData(wildcard, catFilter, StoreBehaviors.None))
                    {
                        // A negative maxRows means no limit; otherwise the check runs before each
                        // record, so maxRows 2 writes two records and maxRows 0 writes none.
                        if (maxRows > -1 && maxRows-- == 0)
                            break;

                        // Item1 is set for a category hit and Item2 for a data-item hit; the id
                        // written is the hit's parent category, or -1 when it has none.
                        cat = result.Item1 == null ? result.Item2.Category : result.Item1.ParentCategory;

                        bob.AddByte(1);
                        bob.AddString(result.Item1 == null ? result.Item2.Name : result.Item1.Name);
                        // Data items have no display name here, so their Name is written a second
                        // time.
                        bob.AddString(result.Item1 == null ? result.Item2.Name : result.Item1.DisplayName);
                        bob.AddInt32(cat == null ? -1 : cat.Id);
                        bob.AddString(result.Item1 == null ? result.Item2.CategoryPath : result.Item1.Path);
                        // For a category hit this field holds its Id as an XML number string and
                        // the type field is the literal "Category".
                        bob.AddString(result.Item1 == null ? result.Item2.Data : XmlConvert.ToString(result.Item1.Id));
                        bob.AddString(result.Item1 == null ? result.Item2.DataType : "Category");
                    }

                    bob.AddByte(0);
                    // Update runs after the end marker and before GetBytes takes the buffer.
                    bob.Update();
                    return bob.GetBytes();
                });                
            }
        }

        public byte[] GetCategoriesAndDataWithoutRights(int identityId, int systemId, long neededRights, bool explicitlySetOnly)
        {
            using (_core.RevertToSelf())
            {
                // Passes all arguments straight to the store; the store builds the returned byte
                // array.
                return _store.Execute(c => c.GetCategoriesAndDataWithoutRights(identityId, systemId, neededRights, explicitlySetOnly, StoreBehaviors.None));
            }
        }

        public bool CheckAuthorizedForCategoryData(int identityId, int systemId, int categoryId, long neededRights, bool explicitlySetOnly)
        {
            using (_core.RevertToSelf())
            {
                // Passes all arguments straight to the store and returns its answer.
                return _store.Execute(c => c.CheckAuthorizedForCategoryData(identityId, systemId, categoryId, neededRights, explicitlySetOnly));
            }
        }
        #endregion
    }
}
