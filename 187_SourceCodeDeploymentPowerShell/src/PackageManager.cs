/*
 * Builds a deployment package from an XML definition and writes it to a file. The constructor sets
 * the session's NoAnalyze option from excludeDependencies and starts an empty model named after
 * the output file. CreatePackageItemOptions must run before PackageItems: parsing returns the
 * include and exclude options and also fills the removal and variable dictionaries that
 * PackageItems applies to the synchronized session model. PackageItem is a separate path that
 * copies items and their dependencies straight into the model. SavePackage writes whichever model
 * is current, and CloseSession releases the session and manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;


namespace SourceCode.Deployment.PowerShell {
    public class PackageManager {
        #region Private Members

        private ClientSession _session;
        private PackageDeploymentManager _manager;
        private bool _excludeDependencies;
        /// <summary>
        /// Starts as the empty model made in the constructor and is replaced by the session model
        /// after a successful PackageItems.
        /// </summary>
        private Model _model;
        private bool _categoriesIncluded;
        /// <summary>
        /// Supplies InvokeCommand, through which every message reaches the PowerShell host.
        /// </summary>
        private CreatePackage _pkg;
        private string _fileName = string.Empty;
        private string _description = string.Empty;
        /// <summary>
        /// Kept across parses, so a definition without a cat attribute reuses the category from an
        /// earlier parse on the same instance.
        /// </summary>
        private string _currentCategory = string.Empty;
        /// <summary>
        /// Elements are looked up only in this namespace; definition elements in any other
        /// namespace are ignored.
        /// </summary>
        private XNamespace _ns = XNamespace.Get("http://schemas.k2.com/Package");
        /// <summary>
        /// Maps each item to remove to whether its dependencies go with it. Parsing fills it and
        /// PackageItems consumes it; Add throws if an equal key is already present.
        /// </summary>
        private readonly Dictionary<TypeRef, bool> _itemsToRemove = new Dictionary<TypeRef, bool>();
        /// <summary>
        /// Maps each declared variable to the (name, namespace) pairs of the properties whose value
        /// becomes a reference to that variable.
        /// </summary>
        private readonly Dictionary<Variable, List<Tuple<string, string>>> _variables = new Dictionary<Variable, List<Tuple<string, string>>>();
        public delegate void LogError(Exception e);
        public delegate void LogWarning(string validationMessage);
        /// <summary>
        /// ErrorLog receives exceptions caught while removing categories, and ValidationLog
        /// receives one message per validation result when packaging fails.
        /// </summary>
        public event LogError ErrorLog;
        public event LogWarning ValidationLog;

        #endregion Private Members

        #region Ctor

        /// <summary>
        /// Leaves session, manager, model and command source null, so the other members need the
        /// full constructor.
        /// </summary>
        public PackageManager() { }

        public PackageManager(CreatePackage cp, ClientSession session, PackageDeploymentManager manager, bool excludeDependencies, string fileName, string description) {
            this._session = session;
            this._manager = manager;
            this._excludeDependencies = excludeDependencies;
            this._fileName = fileName;
            this._description = description;
            this._session.SetOption("NoAnalyze", this._excludeDependencies);
            // The model is named from the output path without its extension; for example
            // "C:\out\Release.pkg" gives "Release".
            this._model = Model.Create(Path.GetFileNameWithoutExtension(this._fileName));
            this._model.Description = description;
            this._model.Namespace = string.Empty;
            this._pkg = cp;
        }

        #endregion Ctor

        #region Public Methods

        /// <summary>
        /// Parses the input file and returns a Packageitemoptions to be used to create the package.
        /// </summary>
        /// <returns>PackageItemOptions defined by the input File.</returns>
        public PackageItemOptions CreatePackageItemOptions(string inputFile) => this.ParseInputFile(inputFile);

        /// <summary>
        /// Parses an input file into a PackageItemOptions.
        /// </summary>
        /// <param name="inputFile">The package definition file to parse.</param>
        /// <returns>A PackageItemOptions defined by the input File.</returns>
        /// <exception cref="XmlException">Thrown in case package definition is not valid.</exception>
        private PackageItemOptions ParseInputFile(string inputFile) {
            var options = PackageItemOptions.Create();
            // Items deriving from SmartObjectData are excluded from every package before the
            // definition adds its own exclusions.
            options.ExcludeBaseType(new TypeRef("SmartObjectData", "urn:SourceCode/SmartObjects"));
            var doc = XDocument.Load(inputFile, LoadOptions.PreserveWhitespace);
            // Precondition: the root must be a c element with a p child; otherwise package is null
            // and the attribute reads below throw.
            var package = doc.Elements(_ns + "c").Elements(_ns + "p").FirstOrDefault();
            // A missing validate attribute means false; any text other than true or false, in any
            // case, makes bool.Parse throw FormatException.
            options.ValidatePackage = bool.Parse((string)package.Attribute("validate") ?? "false");
            if (!options.ValidatePackage) {
                _pkg.InvokeCommand.InvokeScript($"Write-Host ValidatePackage is set to false. Package will not be validated.");
            }

            options.IncludeParentCategories = bool.Parse((string)package.Attribute("includeParentCategories") ?? "true");
            var category = (string)package.Attribute("cat");
            // An empty cat attribute leaves any earlier category in place rather than clearing it.
            if (!string.IsNullOrEmpty(category)) {
                this._currentCategory = category;
            }

            if (!string.IsNullOrEmpty(this._currentCategory)) {
                // First tries the category name exactly as given, within the categories namespace.
                var categories = this._session.FindItems(QueryItemOptions.Create(new TypeRef($"{this._currentCategory}", "urn:SourceCode/Categories"))).Result.OfType<TypeRef>(); 
                if (categories == null || !categories.Any()) {
                    // Fallback for a path-like name. For "A/B/C" the split gives [A, B, C],
                    // lastCategory is "C" and the loop builds path "/" then "/A/" then "/A/B/",
                    // which goes into a formal namespace with a Path atom.
                    if (this._currentCategory.IndexOf("/") > -1) {
                        string[] categoryNameSplit = this._currentCategory.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                        string lastCategory = categoryNameSplit[categoryNameSplit.Length - 1];
                        string path = "/";
                        for (int i = 0; i < categoryNameSplit.Length - 1; i++) {
                            path = path + categoryNameSplit[i] + "/";
                        }

                        var catRefToFind = new TypeRef($"{lastCategory}", (new FormalNamespace("urn:SourceCode/Categories", lastCategory, new FormalNamespaceAtom("Path", path))).ToString());
                        categories = this._session.FindItems(QueryItemOptions.Create(catRefToFind)).Result.OfType<TypeRef>();
                    }
                }

                // "*" includes every category the query returned; any other name includes only the
                // first match, and nothing is included when no category was found.
                if (this._currentCategory.Equals("*")) {
                    foreach (var cat in categories) { options.Include(cat, PackageItemMode.IncludeDependencies); }
                }
                else if (categories.Any()) {
                    options.Include(categories.FirstOrDefault(), PackageItemMode.IncludeDependencies);
                }
            }

            var excludeBaseTypes = package.Elements(this._ns + "exs");
            foreach (var exBaseType in excludeBaseTypes) {
                var name = (string)exBaseType.Attribute("n");
                var ns = (string)exBaseType.Attribute("ns");
                var btName = (string)exBaseType.Attribute("btn");
                var btNs = (string)exBaseType.Attribute("btns");

                // When btn is present, the type is excluded together with a nested base type built
                // from btn and btns.
                if (btName != null) {
                    options.ExcludeBaseType(new TypeRef(name, ns, new TypeRef(btName, btNs)));
                }
                else {
                    options.ExcludeBaseType(new TypeRef(name, ns));
                }
            }

            var includes = package.Elements(this._ns + "incs");
            foreach (var include in includes) {
                var name = (string)include.Attribute("n");
                var ns = (string)include.Attribute("ns");
                var btName = (string)include.Attribute("btn");
                var btNs = (string)include.Attribute("btns");
                // Dependencies are included unless the attribute says false.
                bool includeDependencies = bool.Parse((string)include.Attribute("includeDependencies") ?? "true");
                var mode = includeDependencies ? PackageItemMode.IncludeDependencies : PackageItemMode.DoNotIncludeDependencies;
                if (btName != null) {
                    options.Include(new TypeRef(name, ns, new TypeRef(btName, btNs)), mode);
                }
                else {
                    options.Include(new TypeRef(name, ns), mode);
                }
            }

            var removals = package.Elements(this._ns + "rem");
            foreach (var remove in removals) {
                var name = (string)remove.Attribute("n");
                var ns = (string)remove.Attribute("ns");
                var btName = (string)remove.Attribute("btn");
                var btNs = (string)remove.Attribute("btns");
                // Removals default to leaving dependencies in place. They are only recorded here
                // and take effect in PackageItems after synchronization.
                bool includeDependencies = bool.Parse((string)remove.Attribute("includeDependencies") ?? "false");
                if (btName != null) {
                    this._itemsToRemove.Add(new TypeRef(name, ns, new TypeRef(btName, btNs)), includeDependencies);
                }
                else { this._itemsToRemove.Add(new TypeRef(name, ns), includeDependencies); }
            }

            var variables = package.Elements(this._ns + "vars");
            foreach (var variable in variables) {
                var name = (string)variable.Attribute("n");
                var ns = (string)variable.Attribute("ns");
                var description = (string)variable.Attribute("desc");
                var value = (string)variable.Attribute("value");
                var typeString = (string)variable.Attribute("type");
                // Precondition: type must exactly name a DataType member; Enum.Parse is
                // case-sensitive here and throws on an unknown or missing name.
                var type = (DataType)Enum.Parse(typeof(DataType), typeString);
                var newVar = new Variable(name, ns, new TypeRef(type), new ValueRef(type, value));
                if (!string.IsNullOrEmpty(description)) {
                    newVar.Description = description;
                }

                var tupleData = new List<Tuple<string, string>>();
                foreach (var item in variable.Elements()) {
                    var itemName = (string)item.Attribute("n");
                    var itemNs = (string)item.Attribute("ns");
                    tupleData.Add(new Tuple<string, string>(itemName, itemNs));
                }

                // A variable with no child elements naming target properties is discarded and
                // never added to the model.
                if (tupleData.Any()) {
                    this._variables.Add(newVar, tupleData);
                }
            }

            return options;
        }

        /// <summary>
        /// Packages a set of items from a specified <see cref="PackageItemOptions"/> object.
        /// </summary>
        /// <param name="options">The options that defines which item are packages.</param>
        /// <returns>True in case packaging succeeds, otherwise false.</returns>
        public bool PackageItems(PackageItemOptions options) {
            // On failure, each validation message goes to ValidationLog and no removals or
            // variables are applied.
            var Results = this._session.PackageItems(options);
            if (!Results.ItemsPackaged) {
                foreach (ValidationResult validationResult in Results.ValidationResults) { this.ValidationLog(validationResult.Message); }
                return false; // Packaging failed
            }

            this._session.Synchronize();

            // The packaged item(s) are only available in the model after a synchronization.
            this._model = (Model)this._session.Model;

            // Remove any items that have been marked for removal
            foreach (KeyValuePair<TypeRef, bool> itr in this._itemsToRemove) {
                var remove = itr.Key;
                var withDependencies = itr.Value;

                // An item counts as a category if it inherits from Category or its namespace
                // contains the categories URN, ignoring case. It still falls through to the
                // general removal below.
                if (remove.IsInheritedFrom("Category", "urn:SourceCode/Category") || remove.Namespace.IndexOf("urn:SourceCode/Categories", StringComparison.OrdinalIgnoreCase) > -1) {
                    this.RemoveCategories(null, remove);
                }

                // RemoveItem runs only when the synchronized model actually contains the item.
                var item = this._model.FindItems(QueryItemOptions.Create(remove)).Result.OfType<TypeRef>();
                if (item != null && item.Any())
                this.RemoveItem(remove, withDependencies);
            }

            // Each variable becomes a model member, and every property that matches one of its
            // name and namespace pairs receives the variable's reference as its value.
            foreach (KeyValuePair<Variable, List<Tuple<string, string>>> kvp in this._variables) {
                this._model.Members.Add(kvp.Key);
                foreach (var item in kvp.Value) {
                    var tRef = kvp.Key.GetReference();
                    foreach (var prop in this._model.GetModelItemsByName<Property>(item.Item1, item.Item2)) {
                        prop.Value = tRef;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Removes a category and its contents from the model, recursing into child categories. The
        /// category is matched by exact name and a namespace containing the reference's namespace.
        /// For a path-like name it retries with the same last-segment and Path-atom scheme used
        /// during parsing.
        /// </summary>
        private void RemoveCategories(ComplexType categoryCt, TypeRef categoryRef) {
            var category = this._model.Members.FindItems<ComplexType>(x => x.Name.Equals(categoryRef.Name) && x.Namespace.IndexOf(categoryRef.Namespace) != -1).FirstOrDefault();
            if (category == null && categoryRef.Name.IndexOf("/") > -1) {
                string[] categoryNameSplit = categoryRef.Name.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                string lastCategory = categoryNameSplit[categoryNameSplit.Length - 1];
                StringBuilder path = new StringBuilder().Append("/");
                for (int i = 0; i < categoryNameSplit.Length - 1; i++) { path.Append(categoryNameSplit[i] + "/"); }

                var catRefToFind = new TypeRef($"{lastCategory}", (new FormalNamespace("urn:SourceCode/Categories", lastCategory, new FormalNamespaceAtom("Path", path.ToString()))).ToString());
                category = this._model.Members.FindItems<ComplexType>(x => x.Name.Equals(lastCategory) && x.Namespace.IndexOf(catRefToFind.Namespace) != -1).FirstOrDefault();
            }

            // A missing category is reported to the host and skipped rather than treated as an
            // error.
            if (category == null) {
                this.WriteHost($"Could not find category {categoryRef.Name} to remove.");
                return;
            }

            // Any exception goes to ErrorLog instead of propagating. Members removed before the
            // failure stay removed.
            try {
                foreach (TypeRef reference in category.References.OfType<TypeRef>()) {
                    var itemToRemove = this._model.GetModelItemsByName<ComplexType>(reference.Name, reference.Namespace).FirstOrDefault();
                    if (itemToRemove != null) {
                        // Child categories are emptied recursively. Other referenced items are
                        // removed directly, and references with no matching model item are
                        // ignored.
                        if (reference.IsInheritedFrom("Category", "urn:SourceCode/Category")) {
                            this.RemoveCategories(itemToRemove, reference);
                        }
                        else {
                            this._model.Members.Remove(itemToRemove);
                            this.WriteHost($"Removing: {itemToRemove.Name} : {reference.Namespace}");
                        }
                    }
                }

                // The category itself is removed only after its contents.
                this._model.Members.Remove(category);
                this.WriteHost($"Removing: {category.Name} : {category.Namespace}");
            }
            catch (Exception e) {
                this.ErrorLog(e);
            }
        }

        // Writes a message to the host, passing the text as an argument rather than as script.
        private void WriteHost(string message) {
            this._pkg.InvokeCommand.InvokeScript(false, global::System.Management.Automation.ScriptBlock.Create("Write-Host $args[0]"), null, message);
        }

        /// <summary>
        /// Packages a single item from a PSTypeRef object.
        /// </summary>
        /// <param name="item">The item to package.</param>
        /// <param name="includeData">Should instance data be included.</param>
        public void PackageItem(PSTypeRef item, bool includeData) {
            // Looks the item up by name and namespace only, because the explicit conversion to
            // TypeRef drops BaseType.
            var complexType = (ComplexType)this._session.GetItem(GetItemOptions.Create((TypeRef)item)).Result;
            // The item is added only when it has the NotDeployable flag and is not already a model
            // member.
            if (complexType != null && complexType.Flags.Contains(ComplexTypeFlags.NotDeployable) && !this._model.Members.Contains(complexType)) {
                this._model.Members.Add(complexType);
                if (complexType.Definition != null) {
                    // The server-side definition stream is copied into the new member's
                    // definition; a null stream leaves the definition empty.
                    using (Stream mod = complexType.Definition.OpenWrite()) {
                        Stream stream = this._session.GetItemDefinition(complexType.GetReference());
                        if (stream != null) {
                            stream.CopyTo(mod);
                        }
                    }
                }
            }

            // Walks references only when dependencies are not excluded. References deriving from
            // SmartObjectData are followed only when includeData is true.
            if (!this._excludeDependencies) {
                foreach (var reference in ReferenceVisitor.GetReferences(complexType).OfType<TypeRef>()) {
                    if (!reference.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects") || includeData) {
                        var depItem = (ComplexType)this._session.GetItem(GetItemOptions.Create(reference)).Result;
                        // Recursion happens only for flagged dependencies not yet in the model.
                        // Since each call adds its item before visiting that item's references, a
                        // reference cycle stops once every item in it is present.
                        if (depItem != null && depItem.Flags.Contains(ComplexTypeFlags.NotDeployable) && !this._model.Members.Contains(depItem)) {
                            this.PackageItem((PSTypeRef)reference, includeData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes an item from a package.
        /// </summary>
        /// <param name="item">The item to remove from the package.</param>
        /// <param name="includeDependencies">Determines whether dependent items should also be removed.</param>
        private void RemoveItem(TypeRef item, bool includeDependencies) {
            // With includeDependencies, every referenced item present in the model is removed
            // first, even if other items also reference it. Each removed item then has its
            // category references relaxed.
            var getItem = this._model.GetItem(GetItemOptions.Create(item)).Result;
            var complexType = (ComplexType)getItem;
            try {
                if (complexType != null) {
                    if (includeDependencies) {
                        foreach (var reference in ReferenceVisitor.GetReferences(complexType).OfType<TypeRef>()) {
                            var depItem = (ComplexType)this._model.GetItem(GetItemOptions.Create(reference)).Result;
                            if (depItem != null) {
                                this._model.Members.Remove(depItem);
                                this.RemoveCategoryReferences(depItem);
                            }
                        }
                    }

                    this._model.Members.Remove(complexType);
                    this.RemoveCategoryReferences(complexType);
                }
            }
            catch { throw; }
        }

        // Removes all category references.
        private void RemoveCategoryReferences(ComplexType ct) {
            // Every TypeRef in the model that names this type and sits inside a category type is
            // marked not required.
            foreach (var typeref in this._model.GetModelItemsByName<TypeRef>(ct.Name, ct.Namespace).Where(x => x.GetParentOfType<ComplexType>().IsInheritedFrom("urn:SourceCode/Category"))) {
                typeref.Required = false;
            }
        }

        /// <summary>
        /// Saves the package to the file system.
        /// </summary>
        public void SavePackage() {
            // FileMode.Create overwrites an existing file at the output path.
            using (FileStream package = new FileStream(this._fileName, FileMode.Create, FileAccess.ReadWrite)) {
                this._model.Save(package);
            }
        }

        /// <summary>
        /// Closes the session.
        /// </summary>
        public void CloseSession() {
            // The session is closed by name before the session and manager are disposed. Both
            // fields are then null, so later calls that use them throw.
            this._manager.CloseSession(this._session.Name);
            this._session.Dispose();
            this._manager.Dispose();
            this._session = null;
            this._manager = null;
        }

        #endregion Public Methods
    }
}
