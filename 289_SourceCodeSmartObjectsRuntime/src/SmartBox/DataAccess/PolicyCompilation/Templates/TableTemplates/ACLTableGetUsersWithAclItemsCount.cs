using System.CodeDom.Compiler;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates
{
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class ACLTableGetUsersWithAclItemsCount : RuntimeTextTemplateBase
    {
        internal ACLTableGetUsersWithAclItemsCount(PolicyDefinition policy) : base(policy) { }
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            Write(@"-- Check permissions
EXEC [Smartbox].[CheckSmartBoxDataPolicyRights]
	@UserFQN = @ExecutedBy,
    @ActionName = N'View',
    @ActionMask = 0x06002000;

WITH AclTable_CTE AS
(
	SELECT [TotalAmountOfRowsAssigned] = COUNT(ID), [IdentityId] 
	FROM [");

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("].");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));

            Write("\r\n\tGROUP BY [IdentityId]\r\n)\r\nSELECT [TotalAmountOfRowsAssigned], [IdentityID], [FQN], [Name], [Type], [Label] \r\nFROM AclTable_CTE AS cte\r\nCROSS APPLY [Identity].[GetIdentityFromId](cte.[IdentityId])");
            return this.GenerationEnvironment.ToString();
        }
    }
}
