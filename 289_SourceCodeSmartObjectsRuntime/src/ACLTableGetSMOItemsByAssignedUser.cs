using System;using System.Collections.Generic;namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates{    using System;     using System.Collections.Generic;        using System.Linq;    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]    public class ACLTableGetSMOItemsByAssignedUser : RuntimeTextTemplateBase    {        public override string TransformText()        {            this.Write(@"-- Check permissions
EXEC [Smartbox].[CheckSmartBoxDataPolicyRights]
	@UserFQN = @ExecutedBy,
    @ActionName = N'View',
    @ActionMask = 0x06002000;

EXEC sp_set_session_context '__k2_user_fqn', @ExecutedBy, @read_only = 1;

SELECT [IsSelected] = (CASE WHEN acl.[ID] IS NULL THEN 0 ELSE 1 END) 
");
			 foreach (var field in inputData.SecuredByObject.PrimaryKeyFields)			{ this.Write(", s.[");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Key));
            this.Write("]");
			} this.Write(" \r\n");
			 foreach (var display in inputData.SecuredByObject.DisplayFields)			{ this.Write(", s.[");
            this.Write(this.ToStringHelper.ToStringWithCulture(display));
            this.Write("]");
			} this.Write(" \r\nFROM [");
			 this.Write(this.ToStringHelper.ToStringWithCulture(inputData.SecuredByObject.Schema)); 
            this.Write("].[");
			 this.Write(this.ToStringHelper.ToStringWithCulture(inputData.SecuredByObject.Name)); 
            this.Write("] AS s\r\nLEFT JOIN [");
            this.Write(this.ToStringHelper.ToStringWithCulture(RlsSchema));
            this.Write("].");
            this.Write(this.ToStringHelper.ToStringWithCulture(GenerateValidObjectName(ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));
            this.Write(" AS acl\r\n\tON acl.[Identityid] = @IdentityID \r\n");
			 foreach (var field in inputData.SecuredByObject.PrimaryKeyFields)			{ this.Write(" AND acl.[FK");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Key));
            this.Write("] = s.[");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Key));
            this.Write("]");
			} 
            return this.GenerationEnvironment.ToString();
        }
        internal ACLTableGetSMOItemsByAssignedUser(PolicyDefinition policy) : base(policy)
        {
        }
    }
}
