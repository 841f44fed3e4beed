/*
 * Holds the result of a category delete: error message, detail text and exception trace.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
    public class CategoryInformation
    {
        public CategoryInformation()
        {
            // Starts at -1; the delete helper never sets Id.
            Id = -1;
        }

        public string ErrorMessage { get; set; }
        public string ErrorDetail { get; set; }

        public string ErrorTrace { get; set; }

        public int Id { get; set; }
    }
}
