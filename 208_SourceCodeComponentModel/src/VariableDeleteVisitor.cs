using System;
using System.Linq;
using SourceCode.ComponentModel.Services;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Deletes a variable from the model it belongs to (or else the model of the query context): every
    /// value that refers to it is cleared, then the variable is removed.
    /// </summary>
    public class VariableDeleteVisitor : IDisposable
    {
        private readonly IQueryContext _context;

        public VariableDeleteVisitor(IQueryContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }

        /// <summary>
        /// True once a delete has changed the model.
        /// </summary>
        public bool ModelChanged { get; private set; }

        public void DeleteVariable(Variable variable)
        {
            var model = variable.Model ?? (_context as Model) ?? ((_context as IModelContainer)?.Model as Model);
            if (model == null)
                return;
            foreach (var reference in model.GetItemReferences(variable).OfType<VariableRef>())
            {
                var container = reference.ParentItem as IValueContainer;
                if (container != null && ReferenceEquals(container.Value, reference))
                    container.Value = null;
            }
            if (model.Members.Remove(variable))
                ModelChanged = true;
        }

        public void Dispose()
        {
        }
    }
}
