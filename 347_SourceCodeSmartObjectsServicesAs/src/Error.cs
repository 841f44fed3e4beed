/*
 * Plain settable holder for an error's name, description, status, code and message.
 */
namespace SourceCode.SmartObjects.Services.AssureSign
{
    public class Error
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Status { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }
    }
}
