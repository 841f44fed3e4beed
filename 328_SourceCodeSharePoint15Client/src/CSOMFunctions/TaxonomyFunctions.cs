namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client.Objects;
    using SourceCode.SharePoint15.Client.Shared;

    using Taxonomy = Microsoft.SharePoint.Client.Taxonomy;

    /// <summary>
    /// Reads the managed metadata of the site collection: its term stores, their term sets and
    /// the terms in them, each term with its label in the given language.
    /// </summary>
    public class TaxonomyFunctions
    {
        private static readonly Expression<Func<Taxonomy.Term, object>>[] TermRetrievals =
        {
            t => t.Id,
            t => t.Name,
            t => t.IsRoot,
            t => t.IsDeprecated,
            t => t.PathOfTerm,
            t => t.TermsCount,
            t => t.Labels,
            t => t.Parent.Id,
            t => t.Parent.Name,
            t => t.TermSet.Id,
            t => t.TermSet.Name,
            t => t.TermStore.Id,
            t => t.TermStore.Name
        };

        private Context _context;

        public TaxonomyFunctions()
        {
        }

        public TaxonomyFunctions(Context context)
        {
            _context = context;
        }

        private ClientContext ClientContext => _context.ClientContext;

        /// <summary>
        /// The term store with the name, or the first store when no name is given; null when
        /// there is none.
        /// </summary>
        public Taxonomy.TermStore GetTermStore(string termStoreName)
        {
            return GetTermStores(termStoreName).FirstOrDefault();
        }

        /// <summary>
        /// The term stores with the name, or all of them when no name is given.
        /// </summary>
        public IEnumerable<Taxonomy.TermStore> GetTermStores(string termStoreName)
        {
            var termStores = Taxonomy.TaxonomySession.GetTaxonomySession(ClientContext).TermStores;
            ClientContext.Load(termStores, stores => stores.Include(store => store.Id, store => store.Name));
            ClientContext.ExecuteQuery();

            return termStores.Where(store => string.IsNullOrEmpty(termStoreName) || store.Name.Equals(termStoreName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// The term with the id; an empty term (Guid.Empty id) when there is none, or when it is
        /// deprecated and excludeDeprecatedTerms is set.
        /// </summary>
        public Term GetTerm(Guid termId, int localeId, bool excludeDeprecatedTerms)
        {
            var term = Taxonomy.TaxonomySession.GetTaxonomySession(ClientContext).GetTerm(termId);
            ClientContext.Load(term, TermRetrievals);
            ClientContext.ExecuteQuery();

            return term.ServerObjectIsNull == true || (excludeDeprecatedTerms && term.IsDeprecated) ? default(Term) : ToTerm(term, localeId);
        }

        /// <summary>
        /// The top terms of the term set that match the properties.
        /// </summary>
        public IEnumerable<Term> GetChildTermsInTermSet(Guid termStoreId, int localeId, Guid termSetId, Dictionary<string, string> properties, bool excludeDeprecatedTerms)
        {
            return LoadTerms(GetTaxonomyTermSet(termStoreId, termSetId).Terms, localeId, properties, excludeDeprecatedTerms);
        }

        /// <summary>
        /// The terms right under the parent term that match the properties.
        /// </summary>
        public IEnumerable<Term> GetChildTermsInTerm(Guid termStoreId, int localeId, Guid termSetId, Guid parentTermId, Dictionary<string, string> properties, bool excludeDeprecatedTerms)
        {
            var parentTerm = GetTaxonomyTermStore(termStoreId).GetTermSet(termSetId).GetTerm(parentTermId);
            return LoadTerms(parentTerm.Terms, localeId, properties, excludeDeprecatedTerms);
        }

        /// <summary>
        /// The terms of the term set at every level that match the properties.
        /// </summary>
        public IEnumerable<Term> GetAllChildTermsInTermSet(Guid termStoreId, int localeId, Guid termSetId, Dictionary<string, string> properties, bool excludeDeprecatedTerms)
        {
            return LoadTerms(GetTaxonomyTermSet(termStoreId, termSetId).GetAllTerms(), localeId, properties, excludeDeprecatedTerms);
        }

        /// <summary>
        /// The plan step for the terms at every level of the plan's TermSetId, in its TermStoreId
        /// (the first store when none), that match its SearchProps, labelled in the web's language.
        /// </summary>
        public IEnumerable<Term> GetAllChildTermsInTermSet(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            _context = clientExecutionPlanContext.Context;

            Guid termStoreId = clientExecutionPlanContext.PropertyExistsInPlanData("TermStoreId") ? planData.TermStoreId : Guid.Empty;
            Guid termSetId = planData.TermSetId;
            List<QueryField> searchProperties = clientExecutionPlanContext.PropertyExistsInPlanData("SearchProps") ? planData.SearchProps : null;

            ClientContext.Load(ClientContext.Web, w => w.Language);
            var terms = GetTaxonomyTermSet(termStoreId, termSetId).GetAllTerms();
            ClientContext.Load(terms, all => all.Include(TermRetrievals));
            ClientContext.ExecuteQuery();

            int localeId = (int)ClientContext.Web.Language;
            return new CsomFilters().FilterTerms(terms, searchProperties).Select(term => ToTerm(term, localeId)).ToList();
        }

        /// <summary>
        /// The term set; an empty one (Guid.Empty id) when the store has none with the id.
        /// </summary>
        public TermSet GetTermSet(Guid termStoreId, int localeId, Guid termSetId)
        {
            var termSet = GetTaxonomyTermSet(termStoreId, termSetId);
            ClientContext.Load(termSet, TermSetRetrievals());
            ClientContext.ExecuteQuery();

            return termSet.ServerObjectIsNull == true ? default(TermSet) : ToTermSet(termSet);
        }

        /// <summary>
        /// The term sets of the store, narrowed by group (id or name) and term set (id or name)
        /// when those are given.
        /// </summary>
        public IEnumerable<TermSet> GetTermSets(Guid termStoreId, Guid termGroupId, string termGroupName, Guid termSetId, string termSetName)
        {
            var groups = GetTaxonomyTermStore(termStoreId).Groups;
            ClientContext.Load(groups, all => all.Include(group => group.Id, group => group.Name, group => group.TermSets.Include(TermSetRetrievals())));
            ClientContext.ExecuteQuery();

            return groups
                .Where(group => (termGroupId == Guid.Empty || group.Id == termGroupId) && (string.IsNullOrEmpty(termGroupName) || group.Name.Equals(termGroupName, StringComparison.OrdinalIgnoreCase)))
                .SelectMany(group => group.TermSets)
                .Where(termSet => (termSetId == Guid.Empty || termSet.Id == termSetId) && (string.IsNullOrEmpty(termSetName) || termSet.Name.Equals(termSetName, StringComparison.OrdinalIgnoreCase)))
                .Select(ToTermSet)
                .ToList();
        }

        private Taxonomy.TermStore GetTaxonomyTermStore(Guid termStoreId)
        {
            var termStores = Taxonomy.TaxonomySession.GetTaxonomySession(ClientContext).TermStores;
            if (termStoreId != Guid.Empty)
            {
                return termStores.GetById(termStoreId);
            }

            ClientContext.Load(termStores, stores => stores.Include(store => store.Id));
            ClientContext.ExecuteQuery();
            return termStores.First();
        }

        private Taxonomy.TermSet GetTaxonomyTermSet(Guid termStoreId, Guid termSetId)
        {
            return GetTaxonomyTermStore(termStoreId).GetTermSet(termSetId);
        }

        private IEnumerable<Term> LoadTerms(Taxonomy.TermCollection terms, int localeId, Dictionary<string, string> properties, bool excludeDeprecatedTerms)
        {
            ClientContext.Load(terms, all => all.Include(TermRetrievals));
            ClientContext.ExecuteQuery();

            return new CsomFilters().FilterTerms(terms.Where(term => !(excludeDeprecatedTerms && term.IsDeprecated)), properties)
                .Select(term => ToTerm(term, localeId))
                .ToList();
        }

        private static Expression<Func<Taxonomy.TermSet, object>>[] TermSetRetrievals()
        {
            return new Expression<Func<Taxonomy.TermSet, object>>[]
            {
                s => s.Id,
                s => s.Name,
                s => s.Description,
                s => s.Owner,
                s => s.Contact,
                s => s.IsOpenForTermCreation,
                s => s.IsAvailableForTagging,
                s => s.TermStore.Id,
                s => s.TermStore.Name
            };
        }

        /// <summary>
        /// The term with its default label in the language, or its name when it has none there.
        /// </summary>
        private static Term ToTerm(Taxonomy.Term term, int localeId)
        {
            var label = term.Labels.FirstOrDefault(l => l.Language == localeId && l.IsDefaultForLanguage)
                ?? term.Labels.FirstOrDefault(l => l.Language == localeId);
            bool isRoot = term.IsRoot;

            return new Term(term.Id, term.TermStore.Id, term.TermStore.Name, term.TermSet.Id, term.TermSet.Name,
                label?.Value ?? term.Name, label?.IsDefaultForLanguage ?? true, term.TermsCount > 0,
                isRoot ? string.Empty : term.Parent.Id.ToString(), isRoot ? string.Empty : term.Parent.Name, term.PathOfTerm);
        }

        /// <summary>
        /// A set open for new terms takes submissions from all users; a closed one only from its
        /// owners.
        /// </summary>
        private static TermSet ToTermSet(Taxonomy.TermSet termSet)
        {
            return new TermSet(termSet.Id, termSet.Name, termSet.TermStore.Id, termSet.TermStore.Name, termSet.Description,
                termSet.Owner, termSet.Contact, termSet.IsOpenForTermCreation ? "Open" : "Closed", termSet.IsAvailableForTagging);
        }
    }
}
