using System.Collections.Generic;
using System.CodeDom.Compiler;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates.TableTemplates
{
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class ACLTableTemplate : RuntimeTextTemplateBase
    {
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            Write(@"
CREATE TABLE [");

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("].");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));

            Write("\r\n(\r\n\t[ID]\t\t\t\t\tINT IDENTITY(1, 1) NOT NULL,\r\n\t\t\t\t\t\t\tCONSTRAINT ");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.PrimaryKeyConstraint, inputData.SecuredByObject.SmartObjectGuid, "ID")));

            Write("\r\n\t\t\t\t\t\t\tPRIMARY KEY CLUSTERED ([ID]),\r\n\r\n\t");

            int count = 0;
            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                count++;
                Write("\t[FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("]\t\t");

                Write(ToStringHelper.ToStringWithCulture(item.Value.ResolvedType));

                Write(" NOT NULL,\t\t\t\t\t\t\t\r\n\t");
            }

            Write("\r\n\t[IdentityID]\t\t\tINT NOT NULL,\r\n\t[__CreatedUtc]\t\t\tDATETIME2(7) NOT NULL\r\n\t\t\t\t\t\t\t\tCONSTRAINT ");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.DefaultConstaint, inputData.SecuredByObject.SmartObjectGuid, "__CreatedUtc")));

            Write("\r\n\t\t\t\t\t\t\t\tDEFAULT(GETUTCDATE()),\r\n\t[__CreatedBy]\t\t\tNVARCHAR(448) NOT NULL,\r\n\t[__ModifiedUtc]\t\t\tDATETIME2(7) NOT NULL,\r\n\t[__ModifiedBy]\t\t\tNVARCHAR(448) NOT NULL,\r\n\t[__ModifiedVersion]\t\tROWVERSION NOT NULL,\r\n\t\t\t\t\t\t\tCONSTRAINT ");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.ForeignKeyConstaint, inputData.SecuredByObject.SmartObjectGuid, inputData.SecuredByObject.Schema, inputData.SecuredByObject.SmartObjectGuid)));

            Write("\r\n\t\t\t\t\t\t\tFOREIGN KEY (");

            count = 0;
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

            Write(")\r\n\t\t\t\t\t\t\tREFERENCES [");

            Write(ToStringHelper.ToStringWithCulture(inputData.SecuredByObject.Schema));

            Write("].[");

            Write(ToStringHelper.ToStringWithCulture(inputData.SecuredByObject.Name));

            Write("](");

            count = 0;
            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                if (count > 0)
                {
                    Write(", ");
                }

                Write("[");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("]");

                count++;
            }

            Write(")\r\n\t\t\t\t\t\t\tON UPDATE NO ACTION\r\n\t\t\t\t\t\t\tON DELETE NO ACTION\r\n");

            Write("\t\r\n);\r\n");

            var cols = new List<string>();
            cols.AddRange(inputData.SecuredByObject.PrimaryKeyFields.Keys);
            cols.Add("IdentityID");

            Write("\r\nCREATE UNIQUE NONCLUSTERED INDEX ");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.UniqueIndex, inputData.SecuredByObject.SmartObjectGuid, cols.ToArray())));

            Write("\r\n\tON [");

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("].");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));

            Write("(");

            foreach (var item in inputData.SecuredByObject.PrimaryKeyFields)
            {
                Write("[FK");

                Write(ToStringHelper.ToStringWithCulture(item.Key));

                Write("], ");
            }
            Write(" [IdentityID]);\r\n\r\nINSERT INTO [Smartbox].[PolicyRlsGeneratedEntity]([ObjectSchema], [ObjectName], [ObjectType], [PolicyID])\r\nVALUES(N'[");

            Write(ToStringHelper.ToStringWithCulture(RlsSchema));

            Write("]', N'");

            Write(ToStringHelper.ToStringWithCulture(GenerateValidObjectName(RuntimeTextTemplateBase.ArtifactTypes.AclTable, inputData.SecuredByObject.SmartObjectGuid)));

            Write("', 1, '");

            Write(ToStringHelper.ToStringWithCulture(inputData.PolicyGuid));

            Write("');\r\n");

            return this.GenerationEnvironment.ToString();
        }

        internal ACLTableTemplate(PolicyDefinition policy) : base(policy) { }
    }
}
