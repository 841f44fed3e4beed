using System.CodeDom.Compiler;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates
{
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class AClTableInsertUsers_View2 : RuntimeTextTemplateBase
    {
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            Write(@"	SET NOCOUNT ON;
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

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("].[Policy] SET \r\n\t\t\t[__ModifiedUtc] = @Utc,\r\n\t\t\t[__ModifiedBy] = @UpdatedBy\r\n\t\tWHERE [ID] = @PolicyID;\r\n\r\n\t\tMERGE [");

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("].");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));

            Write(" AS [Target]\r\n\t\tUSING \r\n\t\t(\r\n\t\t\tSELECT \r\n\t\t\t\t\t@IdentityID,\r\n\t\t\t\t\t");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write("[");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("],");
            }
            Write("\t\t\t\t\t@UpdatedBy, \r\n\t\t\t\t\t@Utc, \r\n\t\t\t\t\t@UpdatedBy \r\n\t\t\tFROM OPENJSON(@JSON)\r\n\t\t\tWITH\r\n\t\t\t(\r\n\t\t\t\t");

            int count = 0;
            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                if (count > 0)
                {
                    Write(", ");
                }

                Write("[");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("] ");

                Write(ToStringHelper.ToStringWithCulture(item.Value.ResolvedType));

                Write(" '$.");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("'");

                count++;
            }
            Write("\t\t\t)\r\n\t\t)\r\n\t\tAS [Source]\r\n\t\t(\r\n\t\t\t[IdentityID],\r\n\t\t\t");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write(" [FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("],");
            }
            Write("\t\t\t[__CreatedBy],\r\n\t\t\t[__ModifiedUtc],\r\n\t\t\t[__ModifiedBy]\r\n\t\t)\r\n\t\tON \r\n\t\t(\r\n\t\t\t[Target].[IdentityID] = [Source].[IdentityID] \r\n\t\t\t");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write(" AND [Target].[FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("] = [Source].[FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("]");
            }
            Write("\t\t)\r\n\t\tWHEN MATCHED THEN\r\n\t\t\tUPDATE SET\r\n\t\t\t\t[Target].[__CreatedBy] = [source].[__CreatedBy],\r\n\t\t\t\t[Target].[__ModifiedUtc] = [source].[__ModifiedUtc],\r\n\t\t\t\t[Target].[__ModifiedBy] = [source].[__ModifiedBy]\r\n\t\tWHEN NOT MATCHED BY TARGET THEN\r\n\t\t\tINSERT \r\n\t\t\t(\r\n\t\t\t\t[IdentityID],\r\n\t\t\t\t");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write("[FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("],");
            }
            Write("\t\t\t\t[__CreatedBy],\r\n\t\t\t\t[__ModifiedUtc],\r\n\t\t\t\t[__ModifiedBy]\r\n\t\t\t)\r\n\t\t\tVALUES\r\n\t\t\t(\r\n\t\t\t\t[Source].[IdentityID],\r\n\t\t\t\t");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write("[Source].[FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("],");
            }
            Write("\t\t\t\t[Source].[__CreatedBy],\r\n\t\t\t\t[Source].[__ModifiedUtc],\r\n\t\t\t\t[Source].[__ModifiedBy]\r\n\t\t\t);\r\n\r\n\t\tIF @UseAmbientTran = 0 COMMIT;\r\n\tEND TRY\r\n\tBEGIN CATCH\r\n\t\tIF (XACT_STATE() <> 0 AND @UseAmbientTran = 0) ROLLBACK;\r\n\r\n\t\tEXEC [Utility].[ErrorRethrow];\r\n\tEND CATCH");

            return this.GenerationEnvironment.ToString();

        }

        internal AClTableInsertUsers_View2(PolicyDefinition policy) : base(policy) { }
    }
}
