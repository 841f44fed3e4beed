using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Find and replacer visitor specialization.
    /// </summary>
	public class FindAndReplaceVisitor : VisitorBase
	{
        bool _replaceAllReferencesMatching;
        ITypedItem _oldItem;
        ITypedItem _newItem;
		List< ITypedItem > _itemsReplaced;
        IModel _model;

        /// <summary>
        /// Initializes a new instance of <see cref="FindAndReplaceVisitor"/>
        /// </summary>
        public FindAndReplaceVisitor()
        {
            this._itemsReplaced = new List< ITypedItem >();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FindAndReplaceVisitor"/>
        /// </summary>
        /// <param name="model">Model.</param>
        /// <param name="replaceAllReferencesMatching">Specifies whether to search and replace references matching old and new item names in all model types.</param>
        public FindAndReplaceVisitor(IModel model, bool replaceAllReferencesMatching)
            : this()
        {
            this._model = model;
            this._replaceAllReferencesMatching = replaceAllReferencesMatching;
        }

        /// <summary>
        /// The items replaced by the find and replacer
        /// </summary>
        public List< ITypedItem > ItemsReplaced { get { return this._itemsReplaced; } }

	    /// <summary>
	    /// Work is done on reference forms: referable items give their reference, references are
	    /// cloned, and anything else yields null.
	    /// </summary>
	    private ITypedItem GetReferenceByType(ITypedItem itemBeingReplaced)
	    {
            if (itemBeingReplaced is IReferableItem)
	        {
                return ((IReferableItem)itemBeingReplaced).GetReference();
	        }
            if(itemBeingReplaced is TypedItemRefBase)
            {
                return ((TypedItemRefBase)itemBeingReplaced).CreateClone();
            }
            return null;
	    }

		protected override void OnVisit(ParameterRef item)
		{
            // Matching uses ComparisonComparer.Default; on a match the visited reference is
            // updated in place and recorded.
            if (_oldItem is ParameterRef &&  ComparisonComparer.Default.Equals((ParameterRef)this._oldItem, item))
             {
                 ParameterRef newItem = (ParameterRef)_newItem;
                 item.Name = newItem.Name;
                 item.ReturnType = newItem.ReturnType;
                 item.Required = newItem.Required;
                 item.Value = newItem.Value;
                 this._itemsReplaced.Add(item);
             }

            base.OnVisit(item);
		}

		protected override void OnVisit(MethodRef item)
		{
		    if (_oldItem is MethodRef && ComparisonComparer.Default.Equals((MethodRef) this._oldItem, item))
			{
                MethodRef newItem = (MethodRef)_newItem;
				item.Name = newItem.Name;
				item.DisplayName = newItem.DisplayName;
				item.Namespace = newItem.Namespace;
                this._itemsReplaced.Add(item);
            }

			base.OnVisit(item);
		}

		protected override void OnVisit(PropertyRef item)
		{
            if (_oldItem is PropertyRef && ComparisonComparer.Default.Equals((PropertyRef)this._oldItem, item))
			{
                PropertyRef newItem = (PropertyRef)_newItem;
				item.Name = newItem.Name;
				item.DisplayName = newItem.DisplayName;
				item.Namespace = newItem.Namespace;
				item.Value = newItem.Value;
				item.ReturnType = newItem.ReturnType;
                this._itemsReplaced.Add(item);
			}

			base.OnVisit(item);
		}

		protected override void OnVisit(VariableRef item)
		{
            if (_oldItem is VariableRef && ComparisonComparer.Default.Equals((VariableRef)this._oldItem, item))
			{
                VariableRef newItem = (VariableRef)_newItem;
				item.Name = newItem.Name;
				item.DisplayName = newItem.DisplayName;
				item.Namespace = newItem.Namespace;
				item.Value = newItem.Value;
                this._itemsReplaced.Add(item);
			}

			base.OnVisit(item);
		}

		/// <summary>
		/// Reserved.
		/// </summary>
		/// <param name="item">Item visited.</param>
		protected override void OnVisit(TypeRef item)
		{
            // The old name is captured before the visit changes anything, because the nested
            // visitor needs the name as it was before the rename.
            StringBuilder oldName = new StringBuilder(this._oldItem.Name);
            if (_oldItem is TypeRef && ComparisonComparer.Default.Equals((TypeRef)this._oldItem, item))
            {
                item.Name = ((TypeRef)_newItem).Name;
                item.Namespace = ((TypeRef)_newItem).Namespace;
                item.DisplayName = ((TypeRef)_newItem).DisplayName;
                this._itemsReplaced.Add(item);

                //Here we scope and begin parsing all references in the complex type that might be affected by the rename
                if (item.ParentItem is RefBase)
                {
                    ModelItemBase modelItem = item;
                    // Climbs to the outermost reference ancestor, so the namespace fix-up covers
                    // the whole enclosing complex type.
                    for (ModelItemBase tempItem = item.ParentItem; tempItem is RefBase; tempItem = tempItem.ParentItem)
                        modelItem = tempItem;

                    using (MemberRefBaseNamespaceAllignmentVisitor visitor = new MemberRefBaseNamespaceAllignmentVisitor(this._oldItem.Namespace, oldName.ToString(), this._newItem.Name))
                    {
                        // The using block disposes the nested visitor as soon as its pass over the
                        // complex type has finished.
                        visitor.Begin(modelItem.GetRootParentOfType<ComplexType>());
                    }
                }
            }

            base.OnVisit(item);
		}

		/// <summary>
		/// Reserved.
		/// </summary>
		/// <param name="oldItem">Old item.</param>
		/// <param name="newItem">New item.</param>
		public void FindAndReplace(ITypedItem oldItem, ITypedItem newItem)
		{
            // Both items become references before the visit; if either is neither referable nor a
            // reference it becomes null and OnVisit(TypeRef) fails on the old one.
            this._newItem = GetReferenceByType(newItem);
            this._oldItem = GetReferenceByType(oldItem);
            
            //To improve performance, limit the scope of the visitor to the current Complex Type/Object so we arent searching the entire object model for something that can typically be found within the current complex type
		    ComplexType scopedComplexType = oldItem.GetRootParentOfType<ComplexType>();

            // Member items are searched across the whole model; member references are searched
            // across it only when all matching references are to be replaced, and otherwise only
            // within their own complex type.
            if (oldItem is MemberItemBase)
            {
                base.Begin(this._model);
            }
            else if (oldItem is MemberRefBase && this._replaceAllReferencesMatching)
            {
                base.Begin(this._model);
            }
            else if (oldItem is MemberRefBase && scopedComplexType != null)
            {
                base.Begin(scopedComplexType);
            }
            else if(oldItem is ParameterRef)
                base.Begin(oldItem);
		}
        
	}
}
