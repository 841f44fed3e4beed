/*
 * Plain node whose only content is the header string given at construction, applied as its Name on
 * each property resolution.
 */
namespace SourceCode.Management.Controls
{
    public class PropertyViewHeaderNode : ViewModelNode
    {
        private string _headerText;

        public PropertyViewHeaderNode(string headerText)
        {
            _headerText = headerText;
        }

        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            Name = _headerText;
        }
    }
}
