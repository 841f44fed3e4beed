namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields
{
    /// <summary>
    /// Value types of a smart field; the object model's enum of the same name.
    /// </summary>
    public enum ConfiguredSmartFieldTypes
    {
        @string = 1,
        number = 2,
        yesNo = 3,
        dateTime = 4,
        @object = 5,
        userEmail = 6,
        userSystemName = 7,
        @decimal = 9
    }
}
