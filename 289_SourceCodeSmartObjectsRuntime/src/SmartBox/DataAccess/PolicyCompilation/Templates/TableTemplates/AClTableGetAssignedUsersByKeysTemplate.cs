using System.CodeDom.Compiler;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates
{
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class AClTableGetAssignedUsersByKeysTemplate : RuntimeTextTemplateBase
    {
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            Write(@"
SELECT i.[ID], i.[FQN], i.[Name], i.[Label], i.[Type], i.[enabled] 
FROM [");

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("].");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));

            Write(" AS acl\r\nINNER JOIN [Identity].[Identity] AS i \r\nON acl.[IdentityID] = i.[ID]\r\n");

            int count = 0;
            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                if (count == 0)
                {
                    Write(" WHERE ");
                }
                else
                {
                    Write(" AND ");
                }

                count = count + 1;

                Write("acl.[FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("] = @");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write(" \r\n");
            }
            return this.GenerationEnvironment.ToString();
        }

        internal AClTableGetAssignedUsersByKeysTemplate(PolicyDefinition policy) : base(policy) { }
    }
}
