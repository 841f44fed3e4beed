using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel.Services;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// Validates the model of a container: every type, property, method and variable reference
	/// must resolve in the model itself, in the given query context or among the built-in types.
	/// Each one that does not is reported as an error with the matching "not found" code. With
	/// Compare, an item is looked up in the query context, the target, and the comparison result
	/// says whether it exists there.
	/// </summary>
	public class ValidationManager : IValidationManager, IDisposable
	{
		private IModelContainer _container;
		private IQueryContext _context;
		private ValidationOptions _options;
		private IValidationResults _results;
		private IComparisonResults _comparisonResults;
		private Func<bool> _inProgress;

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

		/// <summary>
		/// Comparisons are added to the given results, and made only while inProgress says the
		/// comparison still runs.
		/// </summary>
		public ValidationManager(IModelContainer container, IQueryContext context, ValidationOptions options, IValidationResults results, IComparisonResults comparisonResults, Func<bool> inProgress)
			: this(container, context, options, results)
		{
			_comparisonResults = comparisonResults;
			_inProgress = inProgress;
		}

		public IValidationResults ValidationResults
		{
			get { return _results; }
		}

		public IComparisonResults ComparisonResults
		{
			get { return _comparisonResults ?? (_comparisonResults = new ComparisonResults(_container)); }
		}

		/// <summary>
		/// Validates the references the item holds, and, with RecurseReferences, those of the model
		/// items they resolve to; with Compare, compares the item with the target.
		/// </summary>
		public IValidationResults Validate(ITypedItem item)
		{
			var model = _container.Model as Model;
			if ((_options & ValidationOptions.Validate) == ValidationOptions.Validate && model != null)
				ValidateReferences(model, item as ModelItemBase, new HashSet<uint>());

			if ((_options & ValidationOptions.Compare) == ValidationOptions.Compare && (_inProgress == null || _inProgress()))
				Compare(item);

			return _results;
		}

		private void ValidateReferences(Model model, ModelItemBase item, HashSet<uint> seen)
		{
			if (item == null || !seen.Add(item.Id))
				return;

			var references = item.GetDescendants<MemberRefBase>().ToList();
			if (item is MemberRefBase)
				references.Add((MemberRefBase)item);

			foreach (var reference in references)
			{
				int code = NotFoundCode(reference);
				if (code == 0)
					continue;

				if (!Resolves(model, reference))
					_results.Add(new ValidationResult(reference, code,
						string.Format(Resources.ErrorMissingModelItem, reference.Name, reference.Namespace, model.Name),
						ValidationResultType.Error));
				else if ((_options & ValidationOptions.RecurseReferences) == ValidationOptions.RecurseReferences)
					ValidateReferences(model, model.GetModelItem<TypedItemBase>(reference), seen);
			}
		}

		private void Compare(ITypedItem item)
		{
			var reference = item is IReferableItem ? ((IReferableItem)item).GetReference() : item as TypedItemRefBase;
			var target = reference == null || _context == null ? null : _context.GetItem(GetItemOptions.Create(reference)).Result as ITypedItem;

			var result = target == null
				? new ComparisonResult(item.Id, ValidationResultType.DoesNotExist)
				: new ComparisonResult(item.Id, 0, null, ValidationResultType.Exists, ConflictType.Version, target);

			var existing = ComparisonResults[item.Id];
			if (existing != null)
				existing.Union(result);
			else
				ComparisonResults.Add(result);
		}

		private static int NotFoundCode(MemberRefBase reference)
		{
			switch (reference.ItemType)
			{
				case ItemTypes.TypeReference: return StandardValidationCodes.TypeNotFound;
				case ItemTypes.PropertyReference: return StandardValidationCodes.PropertyNotFound;
				case ItemTypes.MethodReference: return StandardValidationCodes.MethodNotFound;
				case ItemTypes.VariableReference: return StandardValidationCodes.VariableNotFound;
				default: return 0;
			}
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
				int code = NotFoundCode(reference);
				if (code == 0)
					continue;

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
