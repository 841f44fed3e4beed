// Stand-in for a UDDI description text.
namespace Microsoft.Uddi
{
    public class Description
    {
        public string Text { get; set; }
    }
}
