/*
 * Declares fixed reference identifiers for the tree control. Each static field pairs a shared
 * namespace string with a value name and passes both to its base class constructor. RefType has a
 * private constructor, so its five fields are the only RefType instances. RefAs has a public
 * constructor, so other code can create values beyond the listed ones.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public class RefType : SourceCode.Forms.Utilities.Design.ReferenceType
    {
        /// <summary>
        /// Shared by all five values, so only the value strings tell them apart.
        /// </summary>
        const string NAMESPACE = "SourceCode.Forms.Controls.Web.ControlPack.Properties.ReferenceTypes";

        RefType(string @namespace, string value)
            : base(@namespace, value)
        { }

        public static readonly RefType TreeDefinition   = new RefType(NAMESPACE, "TreeDefinition");
        public static readonly RefType TreeSource       = new RefType(NAMESPACE, "TreeSource");
        public static readonly RefType TreeParentSource = new RefType(NAMESPACE, "TreeParentSource");
        public static readonly RefType TreeSourceDisplayTemplate = new RefType(NAMESPACE, "TreeSourceDisplayTemplate");
        public static readonly RefType TreeSourceDisplayTemplateItem = new RefType(NAMESPACE, "TreeSourceDisplayTemplateItem");
    }

    public class RefAs : SourceCode.Forms.Utilities.Design.SFReferenceAs
    {
        /// <summary>
        /// Differs from the RefType namespace only in its last segment. A RefAs and a RefType with
        /// the same value string, such as TreeSource, therefore still carry different namespaces.
        /// </summary>
        const string NAMESPACE = "SourceCode.Forms.Controls.Web.ControlPack.Properties.ReferenceAs";
        public RefAs(string @namespace, string value)
            : base(@namespace, value)
        { }

        public static readonly RefAs TreeSource = new RefAs(NAMESPACE, "TreeSource");
        public static readonly RefAs TreeSourceParent = new RefAs(NAMESPACE, "TreeSourceParent");

        /// <summary>
        /// These three share one namespace and differ only by value string, like every field in
        /// this class.
        /// </summary>
        public static readonly RefAs TreeSourceIdProperty = new RefAs(NAMESPACE, "TreeSourceIdProperty");
        public static readonly RefAs TreeSourceValueProperty = new RefAs(NAMESPACE, "TreeSourceValueProperty");
        public static readonly RefAs TreeSourceParentProperty = new RefAs(NAMESPACE, "TreeSourceParentProperty");

        public static readonly RefAs TreeSourceMethod = new RefAs(NAMESPACE, "TreeSourceMethod");

        public static readonly RefAs TreeSourceIconProperty = new RefAs(NAMESPACE, "TreeSourceIconProperty");

        public static readonly RefAs TreeSourceDisplayTemplate = new RefAs(NAMESPACE, "TreeSourceDisplayTemplate");
        public static readonly RefAs TreeSourceDisplayTemplateItem = new RefAs(NAMESPACE, "TreeSourceDisplayTemplateItem");


        public static readonly RefAs TreeIconSourceId = new RefAs(NAMESPACE, "TreeIconSourceId");
        public static readonly RefAs TreeIconSource = new RefAs(NAMESPACE, "TreeIconSource");
        public static readonly RefAs TreeIconId = new RefAs(NAMESPACE, "TreeIconId");
        public static readonly RefAs TreeIconImage = new RefAs(NAMESPACE, "TreeIconImage");
        public static readonly RefAs TreeIconName = new RefAs(NAMESPACE, "TreeIconName");
        public static readonly RefAs TreeIconMethod = new RefAs(NAMESPACE, "TreeIconMethod");
    }
}
