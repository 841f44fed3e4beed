/*
 * Wraps an integer category id in a class. With no Equals override, instances compare by
 * reference.
 */
using SourceCode.Categories.Client.Properties;

namespace SourceCode.Categories.Client {
    public class CategoryId {

        private int _value;
        internal CategoryId(){ }
        internal CategoryId(int id) { Value = id; }

        public int Value {
            get { return _value; }
            internal set { _value = value; }
        }

    }
}
