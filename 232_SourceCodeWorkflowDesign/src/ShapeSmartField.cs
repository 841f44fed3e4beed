/*
 * A shape item that records a smart field type and a user return type, both written on every save
 * and read back only when present.
 */
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;



namespace SourceCode.Workflow.Design
{
    public class ShapeSmartField : ShapeItemBase
    {
        public SmartFieldTypes SmartFieldType { get; set; }
        public UserSmartFieldReturnTypes UserSmartFieldReturnType { get; set; }
         
        public ShapeSmartField()
            : base()
        {
        }

        /// <summary>
        /// Passes the display name through SanitizeDisplayName before the base constructor sees it,
        /// along with the related object and internal id.
        /// </summary>
        public ShapeSmartField(string displayName, PersistableObject persitableObject, int internalId)
            : base(SanitizeDisplayName(displayName), persitableObject, internalId)
        {
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Written even at default enum values, so a saved field always carries both keys.
            content.SetProperty("SmartFieldType", SmartFieldType);
            content.SetProperty("UserSmartFieldReturnType", UserSmartFieldReturnType);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // A missing key leaves the enum at its current value.
            if (content.HasProperty("SmartFieldType"))
            {
                SmartFieldType = (SmartFieldTypes)content.GetPropertyAsEnum("SmartFieldType", typeof(SmartFieldTypes));
            }
            if (content.HasProperty("UserSmartFieldReturnType"))
            {
                UserSmartFieldReturnType = (UserSmartFieldReturnTypes)content.GetPropertyAsEnum("UserSmartFieldReturnType", typeof(UserSmartFieldReturnTypes));
            }

        }
    }
}
