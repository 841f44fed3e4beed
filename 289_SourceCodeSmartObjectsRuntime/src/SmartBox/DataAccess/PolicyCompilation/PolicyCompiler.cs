/*
 * Builds the ordered SQL batch lists for creating a policy, setting or clearing what secures it,
 * extending it to child objects, and including or excluding the secured object. It also builds
 * single statements that read and change the ACL table. Batch methods pair one predicate function
 * per object with policy and generated-entity templates, always emitting the predicates before the
 * policy template. The single-statement methods each wrap one template around the given policy.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.DataManipulationTemplates;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.PolicyTemplates;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.PredicatesTemplates;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates;

// ReSharper disable once CheckNamespace
namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation
{
    /// <summary>
    /// Writes a policy's SQL from the templates. A batch list holds one batch an item, in the
    /// order they run: a parent's predicate function is created before the functions that call it.
    /// </summary>
    internal class PolicyCompiler : IPolicyCompiler
    {
        public IList<string> GenerateCreatePolicy(PolicyDefinition policy)
        {
            // Creation covers the secured object alone: its predicate has no parent object, and
            // the policy and entity-info batches list only that object.
            var securedObject = new List<PolicyObject> { policy.SecuredObject };
            return new List<string>
            {
                new CreateNewPolicyTemplate(policy).TransformText(),
                new SubordinateLevelPredicateTemplate(policy, policy.SecuredObject, null, true).TransformText(),
                new PolicyTemplate(policy, securedObject, true).TransformText(),
                new InsertGeneratedEntityInfo(policy, securedObject, false).TransformText()
            };
        }

        public IList<string> GenerateSetSecuredBy(PolicyDefinition policy, bool isSecuredObjectInPolicy = true)
        {
            var batches = new List<string> { new RemoveFilterFromPolicy(policy).TransformText() };
            // The ACL table batch is emitted only when the secured-by object is a different
            // SmartObject; securing an object by itself adds no table.
            if (policy.SecuredByObject.SmartObjectGuid != policy.SecuredObject.SmartObjectGuid)
            {
                batches.Add(new ACLTableTemplate(policy).TransformText());
            }

            // The chain runs from the secured object to the secured-by object; each object's
            // predicate calls the one of the object after it.
            var chain = policy.SmartObjectsInChain;
            // Walking backwards makes each callee exist first: for chain [A, B, C], i = 2 emits C
            // with no next object, then B with C, then A with B.
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                batches.Add(new SubordinateLevelPredicateTemplate(policy, chain[i], i + 1 < chain.Count ? chain[i + 1] : null).TransformText());
            }

            // When the secured object is left out of the policy, only the policy template is
            // skipped; the entity insert still runs and receives the flag.
            if (isSecuredObjectInPolicy)
            {
                batches.Add(new PolicyTemplate(policy, new List<PolicyObject> { policy.SecuredObject }).TransformText());
            }
            batches.Add(new InsertInPolicyGeneratedEntitiesTemplate(policy, isSecuredObjectInPolicy).TransformText());
            return batches;
        }

        /// <summary>
        /// Same shape as creation, but the old filter is removed first, and no ACL table or chain
        /// is built.
        /// </summary>
        public IList<string> GenerateForSetSecuredByToNone(PolicyDefinition policy, bool isSecuredObjectInPolicy = true)
        {
            var securedObject = new List<PolicyObject> { policy.SecuredObject };
            var batches = new List<string>
            {
                new RemoveFilterFromPolicy(policy).TransformText(),
                new SubordinateLevelPredicateTemplate(policy, policy.SecuredObject, null, true).TransformText()
            };

            if (isSecuredObjectInPolicy)
            {
                batches.Add(new PolicyTemplate(policy, securedObject, true).TransformText());
            }
            batches.Add(new InsertGeneratedEntityInfo(policy, securedObject, false).TransformText());
            return batches;
        }

        public IList<string> GenerateSetExtendedTo(PolicyDefinition policy, bool isEnabled = true)
        {
            // Each object the policy is extended to takes its parent's predicate, parents first.
            var extendedTo = new List<PolicyObject>();
            var batches = new List<string>();
            AddExtendedTo(policy, policy.SecuredObject, extendedTo, batches);

            if (isEnabled)
            {
                // Inserted at index 0 after the recursion, so this status batch runs before every
                // child predicate; the closing status batch runs last.
                batches.Insert(0, new SetPolicyStatusTemplate(policy, policy.SecuredObject).TransformText());
            }
            // With no child marked extended, the predicates are still emitted but no policy or
            // entity-info batch is.
            if (extendedTo.Count > 0)
            {
                batches.Add(new PolicyTemplate(policy, extendedTo).TransformText());
                batches.Add(new InsertGeneratedEntityInfo(policy, extendedTo, true).TransformText());
            }
            if (isEnabled)
            {
                batches.Add(new SetPolicyStatusTemplate(policy, policy.SecuredObject, true).TransformText());
            }
            return batches;
        }

        public IList<string> GenerateIncludeExludeSecuredObjectInPolicy(PolicyDefinition policy, bool include)
        {
            // Returns a one-batch list for the secured object, passing include through to the
            // policy template.
            return new List<string> { new PolicyTemplate(policy, new List<PolicyObject> { policy.SecuredObject }, false, include).TransformText() };
        }

        /// <summary>
        /// These single-statement methods return one template's text rather than a batch list.
        /// </summary>
        public string GenerateGetSmartObjectItemsWithUserCount(PolicyDefinition policy)
        {
            return new ACLTableSelectAllTemplate(policy).TransformText();
        }

        public string GenerateGetAclUsersByKeys(PolicyDefinition policy)
        {
            return new AClTableGetAssignedUsersByKeysTemplate(policy).TransformText();
        }

        public string GenerateInsertUsers_view1(PolicyDefinition policy)
        {
            return new ACLTableInsertTemplate(policy).TransformText();
        }

        public string GenerateDeleteUsers_view1(PolicyDefinition policy)
        {
            return new ACLTableDeleteTemplate(policy).TransformText();
        }

        public string GenerateGetUsersWithAssignedSMOItemsCount(PolicyDefinition policy)
        {
            return new ACLTableGetUsersWithAclItemsCount(policy).TransformText();
        }

        public string GenerateACLTableGetSMOItemsByAssignedUser(PolicyDefinition policy)
        {
            return new ACLTableGetSMOItemsByAssignedUser(policy).TransformText();
        }

        public string GenerateAClTableInsertUsers_View2(PolicyDefinition policy)
        {
            return new AClTableInsertUsers_View2(policy).TransformText();
        }

        public string GenerateACLTableDeleteUsers_View2(PolicyDefinition policy)
        {
            return new ACLTableDeleteUsers_View2(policy).TransformText();
        }

        /// <summary>
        /// The delete of the listed users with no item keys to match, so it takes them off every item.
        /// </summary>
        public string GenerateACLTableDeleteUsersWithAllData(PolicyDefinition policy)
        {
            // Every other property of the copy stays at its default, so the template sees only
            // these two GUIDs and no key fields.
            var allItems = new PolicyDefinition
            {
                PolicyGuid = policy.PolicyGuid,
                SecuredByObject = new PolicyObject
                {
                    SmartObjectGuid = policy.SecuredByObject.SmartObjectGuid,
                    PrimaryKeyFields = new Dictionary<string, PolicyObjectFieldType>()
                }
            };
            return new ACLTableDeleteTemplate(allItems).TransformText();
        }

        /// <summary>
        /// Pre-order walk: each child's predicate is added before its descendants', so a parent's
        /// predicate always comes first. For S with children X (whose child is Y) and Z, the
        /// batches run X/S, Y/X, Z/S, and extendedTo keeps that same order. A null
        /// ImmediateChildren counts as none.
        /// </summary>
        private static void AddExtendedTo(PolicyDefinition policy, PolicyObject parent, List<PolicyObject> extendedTo, List<string> batches)
        {
            foreach (var child in parent.ImmediateChildren ?? Enumerable.Empty<PolicyObject>())
            {
                batches.Add(new SubordinateLevelPredicateTemplate(policy, child, parent).TransformText());
                if (child.IsExtendedTo)
                {
                    extendedTo.Add(child);
                }
                AddExtendedTo(policy, child, extendedTo, batches);
            }
        }
    }
}
