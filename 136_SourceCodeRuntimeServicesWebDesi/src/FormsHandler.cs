/*
 * Carries one guid string, set at construction and reassignable later.
 */
namespace SourceCode.Runtime.Services.WebDesigner
{
    public class FormsHandler
    {
        public string Guid { get; set; }

        public FormsHandler(string guid)
        {
            Guid = guid;
        }
    }
}
