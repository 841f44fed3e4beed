using System;
using System.Linq;
using SourceCode.ComponentModel.Services;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// Validates the model of a container: every type, property, method and variable reference
	/// must resolve in the model itself, in the given query context or among the built-in types.
	/// Each one that does not is reported as an error with the matching "not found" code.
	/// </summary>
	public class ValidationManager : IValidationManager, IDisposable
	{
		private IModelContainer _container;
		private IQueryContext _context;
		private ValidationOptions _options;
		private IValidationResults _results;

		public ValidationManager(IModelContainer container, IQueryContext context, ValidationOptions options)
			: this(container, context, options, null)
		{
		}

		public ValidationManager(IModelContainer container, IQueryContext context, ValidationOptions options, IValidationResults results)
		{
			if (container == null)
				throw new ArgumentNullException("container");

			_container = container;
			_context = context;
			_options = options;
			_results = results ?? new ValidationResults(container);
		}

		public IValidationResults ValidationResults
		{
			get { return _results; }
		}

		/// <summary>
		/// Validates the given model, or the container's model when the item is not one.
		/// </summary>
		public IValidationResults Validate(IQueryContext item)
		{
			if ((_options & ValidationOptions.Validate) != ValidationOptions.Validate)
				return _results;

			var model = item as Model ?? (item is IModelContainer ? ((IModelContainer)item).Model : _container.Model) as Model;
			if (model == null)
				return _results;

			foreach (var reference in model.GetDescendants<MemberRefBase>().ToList())
			{
				int code;
				switch (reference.ItemType)
				{
					case ItemTypes.TypeReference: code = StandardValidationCodes.TypeNotFound; break;
					case ItemTypes.PropertyReference: code = StandardValidationCodes.PropertyNotFound; break;
					case ItemTypes.MethodReference: code = StandardValidationCodes.MethodNotFound; break;
					case ItemTypes.VariableReference: code = StandardValidationCodes.VariableNotFound; break;
					default: continue;
				}

				if (!Resolves(model, reference))
				{
					_results.Add(new ValidationResult(reference, code,
						string.Format(Resources.ErrorMissingModelItem, reference.Name, reference.Namespace, model.Name),
						ValidationResultType.Error));
				}
			}
			return _results;
		}

		private bool Resolves(Model model, MemberRefBase reference)
		{
			var options = GetItemOptions.Create(reference);
			if (model.GetItem(options).Result != null)
				return true;
			if (_context != null && _context.GetItem(GetItemOptions.Create(reference)).Result != null)
				return true;
			return StandardQueryContext.Default.GetItem(GetItemOptions.Create(reference)).Result != null;
		}

		public void Dispose()
		{
			_container = null;
			_context = null;
		}
	}
}
