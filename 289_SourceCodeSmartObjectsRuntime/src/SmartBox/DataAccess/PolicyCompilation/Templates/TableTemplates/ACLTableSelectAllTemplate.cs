using System.Collections.Generic;
using System.CodeDom.Compiler;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates
{
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class ACLTableSelectAllTemplate : RuntimeTextTemplateBase
    {
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            Write(@"
EXEC sp_set_session_context '__k2_user_fqn', @ExecutedBy, @read_only = 1;  

");

            int count = 0;
            Write(@"WITH AclTable_CTE AS
(
	SELECT 
		[TotalUsersAssigned] = COUNT(Identityid) ");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write(", [FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("]");
            }

            Write("\t\t\r\n\tFROM [");

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("].");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));

            Write("\r\n\tGROUP BY ");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                if (count > 0)
                {
                    Write(", ");
                }

                Write("[FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("]");

                count++;
            }
            Write(")\r\nSELECT \r\n\t[TotalUsersAssigned] = COALESCE(cte.[TotalUsersAssigned], 0)\r\n\t");

            foreach (KeyValuePair<string, PolicyObjectFieldType> keyItem in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write(", s.[");

                Write(ToStringHelper.ToStringWithCulture(keyItem.Key));

                Write("]");
            }
            Write("\t");

            foreach (var item in inputData.SecuredByObject.DisplayFields)
            {
                Write(", s.[");

                Write(ToStringHelper.ToStringWithCulture(item));

                Write("]");
            }
            Write(" \r\n\tFROM [");

            Write(ToStringHelper.ToStringWithCulture(inputData.SecuredByObject.Schema));

            Write("].[");

            Write(ToStringHelper.ToStringWithCulture(inputData.SecuredByObject.Name));

            Write("] AS s \r\n\tLEFT JOIN AclTable_CTE AS cte\r\n\t\tON ");

            count = 0;

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                if (count > 0)
                {
                    Write(" AND ");
                }

                Write("s.[");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("] = cte.[FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("]");

                count++;
            }

            return this.GenerationEnvironment.ToString();
        }

        internal ACLTableSelectAllTemplate(PolicyDefinition policy) : base(policy) { }
    }
}
