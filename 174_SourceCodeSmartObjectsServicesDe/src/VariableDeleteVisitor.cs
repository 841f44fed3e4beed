using System;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using ModelVariable = SourceCode.ComponentModel.Variable;

namespace SourceCode.SmartObjects.Services.Deployment
{
    /// <summary>
    /// Deletes a variable from the session's model: every value that refers to it is cleared,
    /// then the variable is removed.
    /// </summary>
    internal class VariableDeleteVisitor
    {
        private readonly IQueryContext _context;

        public VariableDeleteVisitor(IQueryContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }

        public void DeleteVariable(ModelVariable variable)
        {
            var model = (variable.Model ?? (_context as IModelContainer)?.Model) as Model;
            if (model == null)
                return;
            foreach (var reference in model.GetItemReferences(variable).OfType<VariableRef>())
            {
                var container = reference.ParentItem as IValueContainer;
                if (container != null && ReferenceEquals(container.Value, reference))
                    container.Value = null;
            }
            model.Members.Remove(variable);
        }
    }
}
