/*
 * Templates that emit the T-SQL for the filter predicates of a row-level security policy.
 * PolicyTemplate writes one ALTER SECURITY POLICY statement and appends, for each included object,
 * the ADD or DROP FILTER PREDICATE clause rendered by a new PolicyFilterTemplate.
 * SubordinateLevelPredicateTemplate writes the inline table-valued function that such a predicate
 * calls; its parameters are the object's primary key columns. Predicate names come from
 * GenerateValidObjectName keyed on the secured object's GUID and the current object's GUID, so the
 * function created here matches the one referenced in ADD FILTER PREDICATE.
 */
using System;
using SourceCode.SmartObjects.Authoring.PolicyCompilation;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.PredicatesTemplates
{
    using System;

    /// <summary>
    /// Class to represent the template for Policy Filter Predicate execution.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class PolicyFilterTemplate : RuntimeTextTemplateBase
    {
        private readonly bool IsPolicyCreateOperation;
        /// <summary>
        /// True renders ADD FILTER PREDICATE with a function call; false renders DROP FILTER
        /// PREDICATE, which needs only the target table.
        /// </summary>
        private readonly bool AddPredicate;
        private readonly PolicyObject SecurableSmartObject;

        /// <summary>
        /// Both branches end with ON [schema].[name] for the securable object. The counter i serves
        /// only to place commas between arguments. Example: primary keys Id and Ver render ADD
        /// FILTER PREDICATE [rls].name([Id], [Ver]) followed by ON [s].[t].
        /// </summary>
        public override string TransformText()
        {
            var i = 0;
            if (this.AddPredicate)
            {
                this.Write("\tADD FILTER PREDICATE [");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                this.Write("].");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.SecurityPredicate, this.inputData.SecuredObject.SmartObjectGuid, this.SecurableSmartObject.SmartObjectGuid)));
                this.Write("(");
                // Arguments are the primary key names in the collection's enumeration order, which
                // must line up with the parameter order SubordinateLevelPredicateTemplate declares
                // from the same PrimaryKeyFields.
                foreach (var pk in this.SecurableSmartObject.PrimaryKeyFields)
                {
                    if (i > 0)
                    {
                        this.Write(", ");
                    }

                    this.Write("[");
                    this.Write(this.ToStringHelper.ToStringWithCulture(pk.Key));
                    this.Write("]");
                    i++;
                }
                
                this.Write(")\r\n");
            }
            else
            {
                this.Write("\tDROP FILTER PREDICATE \r\n");
            }

            this.Write("\tON [");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.SecurableSmartObject.Schema));
            this.Write("].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.SecurableSmartObject.Name));
            this.Write("]\r\n");
            return this.GenerationEnvironment.ToString();
        }

        internal PolicyFilterTemplate(PolicyDefinition policy, PolicyObject securableSmartObject, bool isPolicyCreateOperation = false, bool addPredicate = true) : base(policy)
        {
            this.IsPolicyCreateOperation = isPolicyCreateOperation;
            this.AddPredicate = addPredicate;
            this.SecurableSmartObject = securableSmartObject;
        }

        public override bool ValidateInput()
        {
            return base.ValidateInput();
        }
    }
}

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.PredicatesTemplates
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class to represent the template for Policy Filter execution for multiple smart objects.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class PolicyTemplate : RuntimeTextTemplateBase
    {
        private readonly bool IsPolicyCreateOperation;
        private readonly bool AddPredicate;
        /// <summary>
        /// The objects that get a predicate clause, taken in list order.
        /// </summary>
        private readonly List<PolicyObject> IncludedPolicyObjects;

        /// <summary>
        /// The header names the policy from the secured object's GUID alone, the same name
        /// CreateNewPolicyTemplate creates. " ," is written before every clause after the first, so
        /// two objects render as header, clause, " ," then clause. An empty list writes only the
        /// header line.
        /// </summary>
        public override string TransformText()
        {
            var i = 0;
            this.Write("ALTER SECURITY POLICY [");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
            this.Write("].");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.SecurityPolicy, this.inputData.SecuredObject.SmartObjectGuid)));
            this.Write("\r\n");
            
            foreach (var policyObject in this.IncludedPolicyObjects)
            {
                // A new instance is made for each object, carrying that object and the shared
                // create and add flags, and only its returned text is copied in.
                var policyFilterTemplate = new PolicyFilterTemplate(this.inputData, policyObject, this.IsPolicyCreateOperation, this.AddPredicate);
                if (i > 0)
                {
                    this.Write(" ,");
                }
                i++;
                this.Write(this.ToStringHelper.ToStringWithCulture(policyFilterTemplate.TransformText()));
                this.Write("\r\n");
            }

            return this.GenerationEnvironment.ToString();
        }

        internal PolicyTemplate(PolicyDefinition policy, List<PolicyObject> includedPolicyObjects, bool isPolicyCreateOperation = false, bool addPredicate = true) :base(policy)
        {
            this.AddPredicate = addPredicate;
            this.IsPolicyCreateOperation = isPolicyCreateOperation;
            this.IncludedPolicyObjects = includedPolicyObjects;
        }
    }
}

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.PredicatesTemplates
{
    using System;

    /// <summary>
    /// Class to represent the template for subordinate level Policy Filter Predicate implementation.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class SubordinateLevelPredicateTemplate : RuntimeTextTemplateBase
    {
        /// <summary>
        /// When true, the function body is just the global access check, whatever IsSecuredBy says.
        /// </summary>
        private readonly bool IsPolicyCreateOperation;
        /// <summary>
        /// The object this function is generated for; it supplies the name key and parameters, and
        /// in the delegating branch also the table and foreign keys.
        /// </summary>
        private readonly PolicyObject CurrentObject;
        /// <summary>
        /// Read only in the delegating branch, where it names the predicate function that is
        /// called.
        /// </summary>
        private readonly PolicyObject ParentObject;

        /// <summary>
        /// The body is chosen in this order. IsPolicyCreateOperation gives the global access check.
        /// Otherwise IsSecuredBy gives an identity and ACL join, combined with the global check.
        /// Otherwise the row is looked up in CurrentObject's table by primary key, and the parent's
        /// predicate function is cross-applied to its foreign key columns, so access follows the
        /// parent chain upward.
        /// </summary>
        public override string TransformText()
        {
            
            this.Write("\r\nCREATE FUNCTION [");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
            this.Write("].");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.SecurityPredicate, this.inputData.SecuredObject.SmartObjectGuid, this.CurrentObject.SmartObjectGuid)));
            this.Write("\t\r\n(\r\n");
            var i = 0;
            // Each primary key becomes a parameter @Key of its ResolvedType, and the comma goes
            // before every parameter after the first.
            foreach (var pk in this.CurrentObject.PrimaryKeyFields)
            {
                this.Write("\t");
                if (i > 0)
                {
                    this.Write(", ");
                }

                this.Write("@");
                this.Write(this.ToStringHelper.ToStringWithCulture(pk.Key));
                this.Write("\t\t");
                this.Write(this.ToStringHelper.ToStringWithCulture(pk.Value.ResolvedType));
                this.Write("\r\n");
                i++;
            }

            this.Write(")\r\nRETURNS TABLE\r\n--WITH SCHEMABINDING\r\nAS RETURN\r\n(\t\r\n");
            if (IsPolicyCreateOperation)
            {
                this.Write("\tSELECT [Permitted] FROM [");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                this.Write("].[GlobalAccessCheck]('");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.SmartBoxSmartObjectGuid));
                // The user is read from the session context value under that key, so the result
                // depends on that value being set for the session.
                this.Write("', CONVERT(NVARCHAR(448), SESSION_CONTEXT(N\'__k2_user_fqn\')))\r\n");
            }
            else
            {
                // Child Level, use extension column compounds
                if (this.CurrentObject.IsSecuredBy)
                {
                    // A row is granted when the current user, or a container returned by
                    // GetIdentityAndContainers for that identity, has an entry in
                    // SecuredByObject's ACL table whose FK-prefixed columns equal the parameters.
                    this.Write("\t\tSELECT [Permitted] = 1 \r\n\t\tFROM [Identity].[Identity] AS i\r\n\t\tCROSS APPLY [Identity].GetIdentityAndContainers(i.ID) AS f\r\n\t\tINNER JOIN [");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                    this.Write("].");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.AclTable, this.inputData.SecuredByObject.SmartObjectGuid)));
                    this.Write(" AS p\r\n\t\t\tON p.[IdentityID] = f.[ID]");
                    // ACL columns are named FK plus each primary key name; for example, key Id
                    // renders AND p.FKId = @Id.
                    foreach (var pk in this.CurrentObject.PrimaryKeyFields)
                    {
                        this.Write(" AND p.FK");
                        this.Write(this.ToStringHelper.ToStringWithCulture(pk.Key));
                        this.Write(" = @");
                        this.Write(this.ToStringHelper.ToStringWithCulture(pk.Key));
                    }

                    // UNION ALL adds the global access check, so a Permitted row from either path
                    // grants access.
                    this.Write("\t\t\t\r\n\t\tWHERE \r\n\t\t\ti.[FQN] = CONVERT(NVARCHAR(448), SESSION_CONTEXT(N\'__k2_user_fqn\'))\r\n\r\n\t\tUNION ALL\r\n\r\n\t\tSELECT [Permitted] \r\n\t\tFROM [");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                    this.Write("].[GlobalAccessCheck]('");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.SmartBoxSmartObjectGuid));
                    this.Write("', CONVERT(NVARCHAR(448), SESSION_CONTEXT(N\'__k2_user_fqn\')))\r\n\t");
                }
                else
                {
                    i = 0;
                    this.Write("\t\tSELECT [Permitted] = 1\r\n\t\tFROM [");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.CurrentObject.Schema));
                    this.Write("].[");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.CurrentObject.Name));
                    this.Write("] AS t\r\n\t\tCROSS APPLY [");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                    this.Write("].");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.SecurityPredicate, this.inputData.SecuredObject.SmartObjectGuid, this.ParentObject.SmartObjectGuid)));
                    this.Write("(");
                    // The parent's function is called with CurrentObject's foreign key columns in
                    // enumeration order, which must line up with the parent's primary key
                    // parameters.
                    foreach (var pk in this.CurrentObject.ForeignKeyFields)
                    {
                        if (i > 0)
                        {
                            this.Write(",");
                        }

                        this.Write(" t.[");
                        this.Write(this.ToStringHelper.ToStringWithCulture(pk.Key));
                        this.Write("]");
                        i++;
                    }

                    i = 0;
                    this.Write(")\r\n\t\t");
                    i = 0;
                    // The first key writes WHERE and each later key writes AND, which pins the row
                    // given by the parameters; with no primary keys, no WHERE is written.
                    foreach (var pk in this.CurrentObject.PrimaryKeyFields)
                    {
                        if (i > 0)
                        {
                            this.Write(" AND ");
                        }
                        else
                        {
                            this.Write("WHERE ");
                        }

                        this.Write("t.[");
                        this.Write(this.ToStringHelper.ToStringWithCulture(pk.Key));
                        this.Write("] = @");
                        this.Write(this.ToStringHelper.ToStringWithCulture(pk.Key));
                        i++;
                    }

                    this.Write("\t");
                }
            }
            // Closes the parenthesis opened after AS RETURN, in all three branches.
            this.Write(");");
            return this.GenerationEnvironment.ToString();
        }

        /// <summary>
        /// parentObject is read only when neither isPolicyCreateOperation nor
        /// CurrentObject.IsSecuredBy is true.
        /// </summary>
        internal SubordinateLevelPredicateTemplate(PolicyDefinition policy, PolicyObject policyObject, PolicyObject parentObject, bool isPolicyCreateOperation = false) : base(policy)
        {
            this.CurrentObject = policyObject;
            this.ParentObject = parentObject;
            this.IsPolicyCreateOperation = isPolicyCreateOperation;
        }

        public override bool ValidateInput()
        {
            return base.ValidateInput();
        }
    }
}
