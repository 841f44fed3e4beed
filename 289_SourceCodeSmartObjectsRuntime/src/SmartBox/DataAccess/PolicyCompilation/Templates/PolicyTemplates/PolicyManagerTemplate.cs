/*
 * Text template classes that each build one T-SQL batch for a row-level security policy and return
 * the whole generation buffer from TransformText. Each one reads the policy definition given to
 * the base constructor through inputData. Policy and predicate names come from
 * GenerateValidObjectName, keyed on the secured object's GUID and, for predicates, also on the
 * GUID of the object the predicate serves. Together the classes create the policy in a disabled
 * state, switch its state, and record or delete rows in PolicyRlsGeneratedEntity that tie each
 * generated object to the policy GUID.
 */
namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.PolicyTemplates
{
    using SourceCode.SmartObjects.Authoring.PolicyCompilation;
    using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class to represent the SQL template to create policy.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class CreateNewPolicyTemplate : RuntimeTextTemplateBase
    {
        /// <summary>
        /// The output order is fixed: the ACL table script comes first, then CREATE SECURITY POLICY
        /// with STATE = OFF and SCHEMABINDING = OFF, then an INSERT that records the policy name
        /// under object type 2 against the policy GUID. The name is generated twice from the same
        /// GUID, so the CREATE and the INSERT refer to the same object.
        /// </summary>
        public override string TransformText()
        {
            // The nested template is built from the same policy definition, and its returned text
            // is written ahead of the policy statement so the table script comes first in the
            // batch.
            ACLTableTemplate aCLTable = new ACLTableTemplate(this.inputData);
            this.Write(this.ToStringHelper.ToStringWithCulture(aCLTable.TransformText()));
            // The policy is created disabled; SetPolicyStatusTemplate renders the ALTER that can
            // set STATE = ON.
            this.Write("\r\n\r\nCREATE SECURITY POLICY [");

            this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
            this.Write("].");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.SecurityPolicy, this.inputData.SecuredObject.SmartObjectGuid)));
            this.Write("\r\nWITH (STATE = OFF, SCHEMABINDING = OFF);\r\n\r\nINSERT INTO [");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
            // Brackets are added around ObjectSchema here, while ObjectName is the generated name
            // written exactly as it appears after the schema in the CREATE statement.
            this.Write("].[PolicyRlsGeneratedEntity]([ObjectSchema], [ObjectName], [ObjectType], [PolicyI" +
                    "D])\r\nVALUES(N\'[");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
            this.Write("]\', N\'");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.SecurityPolicy, this.inputData.SecuredObject.SmartObjectGuid)));
            this.Write("\', 2, \'");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.PolicyGuid));
            this.Write("\');");
            return this.GenerationEnvironment.ToString();
        }

        internal CreateNewPolicyTemplate(PolicyDefinition policy): base(policy)
        { }
    }

    /// <summary>
    /// Class to represent the SQL template to enable/disable policy.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class SetPolicyStatusTemplate : RuntimeTextTemplateBase
    {
        /// <summary>
        /// Fixed at construction: true renders STATE = ON, and false renders STATE = OFF.
        /// </summary>
        private readonly bool Enable;

        /// <summary>
        /// Emits one ALTER SECURITY POLICY statement for the policy named from the secured object's
        /// GUID, which is the same name CreateNewPolicyTemplate uses.
        /// </summary>
        public override string TransformText()
        {
            this.Write("\r\nALTER SECURITY POLICY [");

            this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
            this.Write("].");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.SecurityPolicy, this.inputData.SecuredObject.SmartObjectGuid)));
            this.Write(" WITH (STATE = ");
            if (Enable)
            {
                this.Write("ON");
            }
            else
            {
                this.Write("OFF");
            }

            this.Write(");");
            return this.GenerationEnvironment.ToString();
        }

        /// <summary>
        /// enable defaults to false, so a caller that omits it gets a statement that disables the
        /// policy.
        /// </summary>
        internal SetPolicyStatusTemplate(PolicyDefinition policy, PolicyObject securableSmartObject, bool enable = false) : base(policy)
        { 
            this.Enable = enable;
        }
    }
}

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.DataManipulationTemplates
{
    using SourceCode.SmartObjects.Authoring.PolicyCompilation;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class to represent the SQL template to remove the predicates from policy.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class RemoveFilterFromPolicy : RuntimeTextTemplateBase
    {
        /// <summary>
        /// Fills a table variable of type RlsPolicyGeneratedTypes with the single type code 5 and
        /// passes it, together with the policy GUID, to DeletePolicyEntities, so the procedure is
        /// handed only that code. Unlike the other templates, it uses the fixed [Smartbox] schema
        /// rather than RlsSchema. Code 5 is the same code the insert templates write for the
        /// in-policy table row when not extending.
        /// </summary>
        public override string TransformText()
        {
            this.Write("\r\nDECLARE @ObjectsTypesToDelete [Smartbox].[RlsPolicyGeneratedTypes];\r\nINSERT INTO @ObjectsTypesToDelete([ObjectType])\r\nVALUES(5);\r\n\r\nEXEC [Smartbox].[DeletePolicyEntities] \'");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.PolicyGuid));
            this.Write("\', @ObjectsTypesToDelete;");
            return this.GenerationEnvironment.ToString();
        }
        internal RemoveFilterFromPolicy(PolicyDefinition policy) : base(policy)
        {}
    }

    /// <summary>
    /// Class to represent the SQL template to insert policy entity info.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class InsertGeneratedEntityInfo : RuntimeTextTemplateBase
    {
        /// <summary>
        /// The objects to write rows for, taken in list order; an empty list produces only the
        /// leading line break.
        /// </summary>
        private List<PolicyObject> SecurableSmartObjects;
        /// <summary>
        /// Switches GetGeneratedObjectType to the extend-operation codes.
        /// </summary>
        private bool IsExtendOperation;
        /// <summary>
        /// When true, the predicate-function row is skipped and only the IsExtendedTo row can be
        /// written.
        /// </summary>
        private bool AddPredicateOnly;

        /// <summary>
        /// For each object it writes up to two INSERTs. The first records the predicate function
        /// generated for that object, unless AddPredicateOnly is set. The second records the
        /// object's own table, but only when IsExtendedTo is set. An object with AddPredicateOnly
        /// true and IsExtendedTo false adds only whitespace.
        /// </summary>
        public override string TransformText()
        {
            this.Write("\r\n");
            foreach(var securedSMO in this.SecurableSmartObjects)
            {
                if (!this.AddPredicateOnly)
                {
                    this.Write("\tINSERT INTO [");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                    this.Write("].[PolicyRlsGeneratedEntity]([ObjectSchema], [ObjectName], [ObjectType], [Pol" +
                            "icyID])\r\n\tVALUES(N\'[");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                    this.Write("]\', N\'");
                    // The name is keyed on the pair of the secured object's GUID and this object's
                    // GUID, the same pair PolicyFilterTemplate and
                    // SubordinateLevelPredicateTemplate use, so the row points at the function
                    // those templates create and reference.
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.SecurityPredicate, this.inputData.SecuredObject.SmartObjectGuid, securedSMO.SmartObjectGuid)));
                    this.Write("\', ");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.GetGeneratedObjectType(securedSMO, false)));
                    this.Write(", \'");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.PolicyGuid));
                    this.Write("\');\r\n");
                }
                this.Write("\t");
                // This row stores the object's real schema and table name, each in brackets,
                // instead of the RLS schema and a generated name.
                if (securedSMO.IsExtendedTo)
                {
                    this.Write("\tINSERT INTO [");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                    this.Write("].[PolicyRlsGeneratedEntity]([ObjectSchema], [ObjectName], [ObjectType], [Pol" +
                            "icyID])\r\n\tVALUES(N\'[");
                    this.Write(this.ToStringHelper.ToStringWithCulture(securedSMO.Schema));
                    this.Write("]\', N\'[");
                    this.Write(this.ToStringHelper.ToStringWithCulture(securedSMO.Name));
                    this.Write("]\', ");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.GetGeneratedObjectType(securedSMO, true)));
                    this.Write(", \'");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.PolicyGuid));
                    this.Write("\');\r\n\t");
                }
            }

            return this.GenerationEnvironment.ToString();
        }

        /// <summary>
        /// addPredicateOnly defaults to false, so by default both kinds of row can be written.
        /// </summary>
        internal InsertGeneratedEntityInfo(PolicyDefinition policy, List<PolicyObject> securableSmartObjects, bool isExtendOperation, bool addPredicateOnly = false) : base(policy)
        {
            this.AddPredicateOnly = addPredicateOnly;
            this.SecurableSmartObjects = securableSmartObjects;
            this.IsExtendOperation = isExtendOperation;
        }

        /// <summary>
        /// Resolves the correct type of pollocy entity to be stored in RLS policy entity table
        /// </summary>
        /// 
        /// <param name="securedSMO">Smart object identity.</param>
        /// <param name="isPredicateInPolicy">Generated Entity is a predicate function in polilcy or not.</param>
        /// <returns>Type of policy generated entity.</returns>
        internal string GetGeneratedObjectType(PolicyObject securedSMO, bool isPredicateInPolicy)
        {
            if (this.IsExtendOperation)
            {
                return isPredicateInPolicy ? "10" : "6";
            }
            else
            {
                // String == is an ordinal comparison, so names that differ only in case still
                // yield "4".
                return isPredicateInPolicy ? "5" : ((securedSMO.Name == this.inputData.SecuredByObject.Name) ? "3" : "4");
            }
        }
    }


    /// <summary>
    /// Class to represent the SQL template to insert policy entity info.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class InsertInPolicyGeneratedEntitiesTemplate : RuntimeTextTemplateBase
    {
        /// <summary>
        /// Set in the constructor to whether any object in the chain IsExtendedTo. It selects the
        /// type code and suppresses the final secured-object row.
        /// </summary>
        private bool isExtendOperation = false;
        /// <summary>
        /// When false, the closing INSERT for the secured object's own table is left out.
        /// </summary>
        private bool IsSecuredObjectInPolicy = true;

        /// <summary>
        /// Walks SmartObjectsInChain by index and writes a predicate-function row for every object.
        /// Objects flagged IsExtendedTo get a second row for their own table, always with code 10.
        /// After the loop, one more row for the secured object's table, with code 5, is written
        /// only when no chain object is extended and IsSecuredObjectInPolicy is true.
        /// </summary>
        public override string TransformText()
        {
            this.Write("\r\n");
            for (var i = 0; i < this.inputData.SmartObjectsInChain.Count; i++)
            {
                this.Write("\tINSERT INTO [");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                this.Write("].[PolicyRlsGeneratedEntity]([ObjectSchema], [ObjectName], [ObjectType], [Pol" +
                        "icyID])\r\n\tVALUES(N\'[");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                this.Write("]\', N\'");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.SecurityPredicate, this.inputData.SecuredObject.SmartObjectGuid, inputData.SmartObjectsInChain[i].SmartObjectGuid)));
                this.Write("\', ");
                // In extend mode every function row gets 6. Otherwise the object whose Name
                // matches SecuredByObject gets 3, and every other object gets 4.
                this.Write(this.ToStringHelper.ToStringWithCulture(this.GetGeneratedObjectType(this.inputData.SmartObjectsInChain[i])));
                this.Write(", \'");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.PolicyGuid));
                this.Write("\');\r\n\r\n\t");
                if (this.inputData.SmartObjectsInChain[i].IsExtendedTo)
                {
                    this.Write("\tINSERT INTO [");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                    this.Write("].[PolicyRlsGeneratedEntity]([ObjectSchema], [ObjectName], [ObjectType], [Pol" +
                            "icyID])\r\n\tVALUES(N\'[");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.SmartObjectsInChain[i].Schema));
                    this.Write("]\', N\'[");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.SmartObjectsInChain[i].Name));
                    this.Write("]\', 10, \'");
                    this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.PolicyGuid));
                    this.Write("\');\t\t\r\n\t");
                }
            }
            this.Write("\r\n");

            if (!this.isExtendOperation && this.IsSecuredObjectInPolicy)
            {
                this.Write("INSERT INTO [");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
                this.Write("].[PolicyRlsGeneratedEntity]([ObjectSchema], [ObjectName], [ObjectType], [Pol" +
                        "icyID])\r\nVALUES(N\'[");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.SecuredObject.Schema));
                this.Write("]\', N\'[");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.SecuredObject.Name));
                this.Write("]\', 5, \'");
                this.Write(this.ToStringHelper.ToStringWithCulture(this.inputData.PolicyGuid));
                this.Write("\');\r\n");
            }

            return this.GenerationEnvironment.ToString();
        }

        internal InsertInPolicyGeneratedEntitiesTemplate(PolicyDefinition policy, bool isSecuredObjectInPolicy = true) : base(policy)
        {
            this.IsSecuredObjectInPolicy = isSecuredObjectInPolicy;
            // Computed once from the chain at construction; an empty chain gives false, so only
            // the non-extend codes are used.
            isExtendOperation = policy.SmartObjectsInChain.Any(p => p.IsExtendedTo);
        }

        /// <summary>
        /// Resolves the correct type of pollocy entity to be stored in RLS policy entity table
        /// </summary>
        /// 
        /// <param name="securedSMO">Smart object identity.</param>
        /// <returns>Type of policy generated entity.</returns>
        internal string GetGeneratedObjectType(PolicyObject securedSMO)
        {
            if (this.isExtendOperation)
            {
                return "6";
            }
            else
            {
                // The match is by Name alone, using ordinal equality, so "3" is returned for every
                // chain object sharing SecuredByObject's name.
                return (securedSMO.Name == this.inputData.SecuredByObject.Name) ? "3" : "4";
            }
        }
    }

}
