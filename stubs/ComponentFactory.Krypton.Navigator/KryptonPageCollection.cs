// Stand-in for the Krypton Navigator, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Navigator
{
    /// <summary>The navigator's pages, in order, found by index or by their text.</summary>
    public class KryptonPageCollection : System.Collections.ObjectModel.Collection<KryptonPage>
    {
        public KryptonPage this[string name]
        {
            get
            {
                foreach (KryptonPage page in this)
                if (page.Text == name || page.Name == name) return page;
                return null;
            }
        }
        public void AddRange(KryptonPage[] pages) { foreach (KryptonPage page in pages) Add(page); }
        internal event EventHandler Changed;
        protected override void InsertItem(int index, KryptonPage item) { base.InsertItem(index, item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }
        private void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
    }
}
