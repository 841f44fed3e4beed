using System.CodeDom.Compiler;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates
{
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class ACLTableDeleteTemplate : RuntimeTextTemplateBase
    {
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            Write(@"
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

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("].[Policy] SET \r\n\t\t\t[__ModifiedUtc] = @Utc,\r\n\t\t\t[__ModifiedBy] = @UpdatedBy\r\n\t\tWHERE [ID] = @PolicyID;\r\n\r\n\t\tDELETE [");

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("].");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));

            Write("\r\n\t\tWHERE [IdentityID] IN \r\n\t\t(\r\n\t\t\tSELECT \r\n\t\t\t\ti.[ID] \r\n\t\t\tFROM @FQNList AS l \r\n\t\t\tINNER JOIN [Identity].[Identity] AS i \r\n\t\t\t\tON l.[FQN] = i.[FQN]\r\n\t\t\t\tAND l.[IdentityType] = i.[Type]\r\n\t\t)");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write(" AND [FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("] = @");

                Write(ToStringHelper.ToStringWithCulture(item.Key));
            }

            Write(@";

		IF @UseAmbientTran = 0 COMMIT;
	END TRY
	BEGIN CATCH
		IF (XACT_STATE() <> 0 AND @UseAmbientTran = 0) ROLLBACK;

		EXEC [Utility].[ErrorRethrow];
	END CATCH");
            return this.GenerationEnvironment.ToString();
        }

        internal ACLTableDeleteTemplate(PolicyDefinition policy) : base(policy) { }
    }
}
