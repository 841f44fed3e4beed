using System;using System.Collections.Generic;namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates{    using System;     using System.Collections.Generic;        using System.Linq;    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]    public class ACLTableDeleteUsers_View2 : RuntimeTextTemplateBase    {        public override string TransformText()        {            this.Write(@"
	SET NOCOUNT ON;
	SET XACT_ABORT ON;
	DECLARE @Utc DATETIME2(7) = GETUTCDATE();

	DECLARE @UseAmbientTran INT = @@TRANCOUNT;
	BEGIN TRY
		IF @UseAmbientTran = 0 BEGIN TRANSACTION;

        -- Check permissions
        EXEC [Smartbox].[CheckSmartBoxDataPolicyRights]
            @UserFQN = @UpdatedBy,
            @ActionName = N'Update',
            @ActionMask = 0x10000000;

		UPDATE [");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
            this.Write("].[Policy] SET \r\n\t\t\t[__ModifiedUtc] = @Utc,\r\n\t\t\t[__ModifiedBy] = @UpdatedBy\r\n\t\tWH" +
                    "ERE [ID] = @PolicyID;\r\n\r\n\t\tDECLARE @TableFromJSON TABLE(IdentityID int");
             foreach (var field in inputData.SecuredByObject.PrimaryKeyFields)            { this.Write(", ");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Key));
            this.Write(" ");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Value.ResolvedType));
            }
            this.Write(")\r\n\r\n\t\tINSERT INTO @TableFromJSON(IdentityID ");
             foreach (var field in inputData.SecuredByObject.PrimaryKeyFields)            { this.Write(", ");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Key));
            }
            this.Write(")\r\n\t\tSELECT @IdentityID ");
             foreach (var field in inputData.SecuredByObject.PrimaryKeyFields)            { this.Write(", [");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Key));
            this.Write("]");
            }
            this.Write(" from OPENJSON(@JSON)\t\t\r\n\t\tWITH(");
        var onlyOnePK = 0; foreach (var field in inputData.SecuredByObject.PrimaryKeyFields) { if (onlyOnePK > 0) { this.Write(", "); }; this.Write("[");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Key));
            this.Write("] ");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Value.ResolvedType));
            this.Write(" '$.");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Key));
            this.Write("'"); onlyOnePK++; }
            this.Write(")\r\n\r\n\t\tDELETE t\r\n\t\tFROM [");
            this.Write(this.ToStringHelper.ToStringWithCulture(this.RlsSchema));
            this.Write("].");
            this.Write(this.ToStringHelper.ToStringWithCulture(GenerateValidObjectName(ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));
            this.Write(" t\r\n\t\tINNER JOIN @TableFromJSON AS j \r\n\t\tON t.[IdentityID] = @IdentityID\r\n\t\t");
            foreach (var field in inputData.SecuredByObject.PrimaryKeyFields)                { this.Write(" AND t.[FK");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Key));
            this.Write("] = j.[");
            this.Write(this.ToStringHelper.ToStringWithCulture(field.Key));
            this.Write("]");
            }
            this.Write("\r\n\t\tIF @UseAmbientTran = 0 COMMIT;\r\n\tEND TRY\r\n\tBEGIN CATCH\r\n\t\tIF (XACT_STATE() " +
                    "<> 0 AND @UseAmbientTran = 0) ROLLBACK;\r\n\r\n\t\tEXEC [Utility].[ErrorRethrow];\r\n\tEND " +
                    "CATCH");
            return this.GenerationEnvironment.ToString();
        }
        internal ACLTableDeleteUsers_View2(PolicyDefinition policy) : base(policy)
        {
        }
    }
}
