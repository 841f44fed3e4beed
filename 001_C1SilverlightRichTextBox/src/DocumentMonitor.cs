using System;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Keeps the handlers the views attach to the document's elements, so they are detached when
    /// the views of those elements go, or all at once when the view manager leaves the document.
    /// </summary>
    internal class DocumentMonitor
    {
        private readonly C1Document _document;
        private readonly Dictionary<C1TextElement, List<Action>> _detach = new Dictionary<C1TextElement, List<Action>>();

        public DocumentMonitor(C1Document document)
        {
            _document = document;
        }

        public void AttachEvent(C1TextElement source, Action attach, Action detach)
        {
            attach();
            List<Action> detachers;
            if (!_detach.TryGetValue(source, out detachers))
            {
                _detach[source] = detachers = new List<Action>();
            }
            detachers.Add(detach);
        }

        public void CleanEvents(IEnumerable<C1TextElement> elements)
        {
            foreach (C1TextElement element in elements)
            {
                List<Action> detachers;
                if (_detach.TryGetValue(element, out detachers))
                {
                    detachers.ForEach(d => d());
                    _detach.Remove(element);
                }
            }
        }

        public void Clean()
        {
            CleanEvents(new List<C1TextElement>(_detach.Keys));
        }
    }
}
