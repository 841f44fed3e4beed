/*
 * A plain name and value pair for one login user setting.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public class LoginUserSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
