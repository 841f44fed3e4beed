// Stand-in for a selection parameter of an ERPConnect query.
namespace ERPConnect.Queries
{
    public class QuerySelectionParameter
    {
        private readonly RangeCollection _ranges = new RangeCollection();

        public string Name { get; set; }
        public string FieldName { get; set; }
        public string DescriptionText { get; set; }
        public string ABAPType { get; set; }
        public int Length { get; set; }
        public Kind Kind { get; set; }
        public RangeCollection Ranges { get { return _ranges; } }
    }
}
