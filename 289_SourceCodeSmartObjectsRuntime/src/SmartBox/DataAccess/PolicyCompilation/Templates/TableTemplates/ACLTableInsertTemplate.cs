using System.CodeDom.Compiler;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates
{

    /// <summary>
    /// Class to produce the template output
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class ACLTableInsertTemplate : RuntimeTextTemplateBase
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

            Write("].[Policy] SET \r\n\t\t\t[__ModifiedUtc] = @Utc,\r\n\t\t\t[__ModifiedBy] = @UpdatedBy\r\n\t\tWHERE [ID] = @PolicyID;\r\n\t\t\r\n\t\tINSERT INTO [");

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("].");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));

            Write(" (");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write("[FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("], ");
            }
            Write("[IdentityID], [__CreatedBy], [__ModifiedUtc], [__ModifiedBy])\r\n\t\tSELECT ");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write("@");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write(", ");
            }
            Write("i.[ID], @UpdatedBy, @Utc, @UpdatedBy \r\n\t\tFROM @FQNList AS l\r\n\t\tINNER JOIN [Identity].[Identity] AS i \r\n\t\t\tON l.[FQN] = i.[FQN]\r\n\t\t\tAND l.[IdentityType] = i.[Type];\r\n\t\t\r\n\t\tIF @UseAmbientTran = 0 COMMIT;\r\n\tEND TRY\r\n\tBEGIN CATCH\r\n\t\tIF (XACT_STATE() <> 0 AND @UseAmbientTran = 0) ROLLBACK;\r\n\r\n\t\tEXEC [Utility].[ErrorRethrow];\r\n\tEND CATCH");

            return this.GenerationEnvironment.ToString();
        }

        internal ACLTableInsertTemplate(PolicyDefinition policy) : base(policy) { }
    }
}
