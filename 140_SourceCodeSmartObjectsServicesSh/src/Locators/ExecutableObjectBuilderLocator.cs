/*
 * Maps a SmartObject type key to a new executable-object builder bound to one operation context.
 * Locate turns the key into a string with ToString and matches it against fixed names. Each match
 * constructs a fresh builder with the context given to the constructor, so every builder this
 * locator hands out shares that one context. No builder is cached between calls, and an unmatched
 * key throws instead of falling back to a default.
 */
using System;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteCollection.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomy.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Builders;
using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Locators
{
    /// <summary>
    /// Executable Object Builder Locator
    /// </summary>
    internal class ExecutableObjectBuilderLocator : ILocator
    {
        /// <summary>
        /// Supplied once at construction and passed unchanged to every builder created by Locate;
        /// it is never replaced, so one locator instance serves exactly one context.
        /// </summary>
        private readonly IOperationContext _operationContext;

        internal ExecutableObjectBuilderLocator(IOperationContext operationContext)
        {
            _operationContext = operationContext;
        }

        /// <summary>
        /// Works on any object whose ToString yields one of the listed names, and a null smoType
        /// throws NullReferenceException at the ToString call before any match. The match is an
        /// exact, case-sensitive string comparison, so "listitem" reaches the default branch. The
        /// caller chooses T, and the final cast succeeds only when T is
        /// IExecutableObjectBuilder&lt;IExecutableObject&gt; or another type the chosen builder
        /// implements.
        /// </summary>
        public T Locate<T>(object smoType)
        {
            // Typed as the common builder interface so every branch can assign a different builder
            // kind and a single cast at the end serves all of them.
            IExecutableObjectBuilder<IExecutableObject> builderFactory;

            switch (smoType.ToString())
            {
                case "ListItem":
                    builderFactory = new ListItemExecutableObjectBuilder(_operationContext);
                    break;

                // Both keys share one builder, so single-choice and multi-choice types are not
                // told apart by this locator.
                case "Choice":
                case "MultiChoice":
                    builderFactory = new ChoiceExecutableObjectBuilder(_operationContext);
                    break;

                case "Lookup":
                    builderFactory = new LookupExecutableObjectBuilder(_operationContext);
                    break;

                case "UserGroupField":
                    builderFactory = new UserGroupFieldExecutableObjectBuilder(_operationContext);
                    break;

                case "List":
                    builderFactory = new ListExecutableObjectBuilder(_operationContext);
                    break;

                case "K2Application":
                    builderFactory = new K2AppExecutableObjectBuilder(_operationContext);
                    break;

                case "Library":
                    builderFactory = new LibraryExecutableObjectBuilder(_operationContext);
                    break;

                case "Document":
                    builderFactory = new DocumentExecutableObjectBuilder(_operationContext);
                    break;

                case "Site":
                    builderFactory = new SiteExecutableObjectBuilder(_operationContext);
                    break;

                case "DocumentSet":
                    builderFactory = new DocumentSetExecutableObjectBuilder(_operationContext);
                    break;

                case "ListTemplate":
                    builderFactory = new ListTemplateExecutableObjectBuilder(_operationContext);
                    break;

                case "SiteCollection":
                    builderFactory = new SiteCollectionExecutableObjectBuilder(_operationContext);
                    break;
                case "Taxonomy":
                    builderFactory = new TaxonomyExecutableObjectBuilder(_operationContext);
                    break;

                case "Events":
                    builderFactory = new EventExecutableObjectBuilder(_operationContext);
                    break;

                case "RecycleBin":
                    builderFactory = new RecycleBinExecutableObjectBuilder(_operationContext);
                    break;
                
                case "SiteTemplate":
                    builderFactory = new SiteTemplateExecutableObjectBuilder(_operationContext);
                    break;

                case "Group":
                    builderFactory = new GroupExecutableObjectBuilder(_operationContext);
                    break;

                case "TaxonomyField":
                    builderFactory = new TaxonomyFieldExecutableObjectBuilder(_operationContext);
                    break;

                case "User":
                    builderFactory = new UserExecutableObjectBuilder(_operationContext);
                    break;

                case "Role":
                    builderFactory = new RoleExecutableObjectBuilder(_operationContext);
                    break;

                // Unknown keys end in ArgumentOutOfRangeException carrying the resource message
                // formatted with smoType, so the caller can see which key had no builder; nothing
                // is returned in that case.
                default:
                    throw new ArgumentOutOfRangeException(smoType.ToString(), string.Format(Properties.Resources.error_ExecutableObjectBuilderNotFound, smoType));
            }

            // Returns the builder object itself, not anything produced by it, which differs from
            // ExecutionPlanLocator, where Create is called before returning.
            return (T) builderFactory;
        }
    }
}
