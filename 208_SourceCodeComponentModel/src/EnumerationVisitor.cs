/*
 * Lazily walks the model graph from a root item and yields every item reached that is assignable
 * to TResult. Find chooses the starting items: each entry of an IModelItemSet root, or else the
 * root alone. It passes each one to the INamedItem overload of OnFind, which yields the item if it
 * matches, then switches on ItemType to cast it and call that kind's overload. Those overloads
 * follow return, base and element types, parameters, members, references and property values, and
 * feed what they find back into OnFind. Every OnFind overload is protected virtual, so a subclass
 * can change how any one kind of item is walked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.ComponentModel
{
    class EnumerationVisitor<TResult>
        where TResult : INamedItem
    {
        /// <summary>
        /// Holds the single starting point, set once at construction. Find reads it on every
        /// enumeration, so each enumeration restarts the walk from the same root.
        /// </summary>
        INamedItem _rootItem;

        public EnumerationVisitor(INamedItem item)
        {
            // The check runs when the visitor is built, not when Find is enumerated, because the
            // constructor is not an iterator; Find can therefore rely on a non-null root.
            if (item == null)
                throw new ArgumentNullException("item");

            _rootItem = item;
        }

        /// <summary>
        /// This does not navigate
        /// </summary>
        protected virtual IEnumerable<TResult> OnFind(FileItemRef item)
        {
            // Adds no results of its own, so a file reference can only appear in the output
            // through the dispatcher's check on the item itself.
            yield break;
        }

        protected virtual IEnumerable<TResult> OnFind(VariableRef item)
        {
            if (item.ReturnType != null)
            {
                foreach (TResult result in OnFind(item.ReturnType))
                    yield return result;
            }
            // The target is followed only when it is typed; any other kind of target is skipped.
            if (item.Target is ITypedItem)
            {
                foreach (TResult result in OnFind((ITypedItem)item.Target))
                    yield return result;
            }
        }

        protected virtual IEnumerable<TResult> OnFind(ModelReference modelReference)
        {
            // The referenced model is not entered, so only the reference itself, through the
            // dispatcher, can become a result.
            yield break;
        }

        protected virtual IEnumerable<TResult> OnFind(MethodRef item)
        {
            if (item.ReturnType != null)
            {
                foreach (TResult result in OnFind(item.ReturnType))
                    yield return result;
            }
            // Parameter results follow the return type's results, in parameter order.
            foreach (var param in item.Parameters)
            {
                foreach (TResult result in OnFind(param))
                    yield return result;
            }
        }


        protected virtual IEnumerable<TResult> OnFind(ParameterRef item)
        {
            if (item.ReturnType != null)
            {
                foreach (TResult result in OnFind(item.ReturnType))
                    yield return result;
            }
        }

        protected virtual IEnumerable<TResult> OnFind(PropertyRef item)
        {
            if (item.ReturnType != null)
            {
                foreach (TResult result in OnFind(item.ReturnType))
                    yield return result;
            }
            // The target is tested as ITypedItem but passed as INamedItem. That sends it back
            // through the dispatcher, which can yield the target itself and then walk it by its
            // ItemType.
            if (item.Target is ITypedItem)
            {
                foreach (TResult result in OnFind((INamedItem)item.Target))
                    yield return result;
            }
            // The value is yielded directly when it matches. Casting through object lets this
            // compile whatever Value's declared type is.
            if (item.Value is TResult)
                yield return (TResult)(object)item.Value;
        }

        protected virtual IEnumerable<TResult> OnFind(ListOfTypeRef item)
        {
            if (item.ElementType != null)
            {
                foreach (TResult result in OnFind(item.ElementType))
                    yield return result;
            }
        }

        /// <summary>
        /// Only the base type is followed; nothing else on the type reference is visited here.
        /// </summary>
        protected virtual IEnumerable<TResult> OnFind(TypeRef item)
        {
            if (item.BaseType != null)
            {
                foreach (TResult result in OnFind(item.BaseType))
                    yield return result;
            }
        }

        protected virtual IEnumerable<TResult> OnFind(ComplexType item)
        {
            foreach (var member in item.Members)
            {
                foreach (TResult result in OnFind(member))
                    yield return result;
            }

            // Only references that are typed are walked. Every member is walked first, so member
            // results come before reference results.
            foreach (ITypedItem member in item.References.OfType<ITypedItem>())
            {
                foreach (TResult result in OnFind(member))
                    yield return result;
            }
        }

        protected virtual IEnumerable<TResult> OnFind(Method item)
        {
            // Order of results for a method: references first, then the return type, then each
            // parameter.
            foreach (RefBase member in item.References)
            {
                foreach (TResult result in OnFind(member))
                    yield return result;
            }

            if (item.ReturnType != null)
            {
                foreach (TResult result in OnFind(item.ReturnType))
                    yield return result;
            }

            foreach (var member in item.Parameters)
            {
                foreach (TResult result in OnFind(member))
                    yield return result;
            }
        }

        protected virtual IEnumerable<TResult> OnFind(Property item)
        {
            // A property yields its typed references, then its return type, then its value if that
            // value is itself a TResult.
            foreach (var member in item.References.OfType<ITypedItem>())
            {
                foreach (TResult result in OnFind(member))
                    yield return result;
            }

            if (item.ReturnType != null)
            {
                foreach (TResult result in OnFind(item.ReturnType))
                    yield return result;
            }

            if (item.Value is TResult)
                yield return (TResult)(object)item.Value;
        }

        protected virtual IEnumerable<TResult> OnFind(Variable item)
        {
            if (item.ReturnType != null)
            {
                foreach (TResult result in OnFind(item.ReturnType))
                    yield return result;
            }
        }

        protected virtual IEnumerable<TResult> OnFind(Parameter item)
        {
            if (item.ReturnType != null)
            {
                foreach (TResult result in OnFind(item.ReturnType))
                    yield return result;
            }
        }

        protected virtual IEnumerable<TResult> OnFind(Model item)
        {
            // Every member of a model is walked through the dispatcher, in member order.
            foreach (var member in item.Members)
            {
                foreach (TResult result in OnFind(member))
                    yield return result;
            }
        }

        /// <summary>
        /// Find is an iterator, so nothing is walked until the result is enumerated, and each new
        /// enumeration walks the graph again. Nothing records visited items, so an item reached by
        /// two paths can be returned more than once.
        /// </summary>
        public IEnumerable<TResult> Find()
        {
            // A set root is unwrapped one level. The set itself is never offered as a result; only
            // its entries are, each walked in the set's order.
            if (_rootItem is SourceCode.ComponentModel.Collections.IModelItemSet)
            {
                foreach (INamedItem typedItem in (SourceCode.ComponentModel.Collections.IModelItemSet)_rootItem)
                {
                    foreach (var referent in OnFind(typedItem))
                        yield return referent;
                }
            }
            else
            {
                foreach (var referent in OnFind(_rootItem))
                    yield return referent;
            }
        }

        protected virtual IEnumerable<TResult> OnFind(INamedItem item)
        {
            // Results come out in pre-order: a matching item is yielded before anything beneath
            // it. The walk continues past a match, so nested matches are returned too.
            if (item is TResult)
                yield return (TResult)item;

            switch (item.ItemType)
            {
                case ItemTypes.File:
                    // A file item is converted to FileItemRef and handed to that overload, which
                    // yields nothing further, so a file contributes at most itself.
                    foreach (TResult result in OnFind((FileItemRef)(FileItem)item))
                        yield return result;
                    break;
                case ItemTypes.Model:
                    foreach (TResult result in OnFind((Model)item))
                        yield return result;
                    break;
                case ItemTypes.PropertyReference:
                    foreach (TResult result in OnFind((PropertyRef)item))
                        yield return result;
                    break;
                case ItemTypes.MethodReference:
                    foreach (TResult result in OnFind((MethodRef)item))
                        yield return result;
                    break;
                case ItemTypes.ParameterReference:
                    foreach (TResult result in OnFind((ParameterRef)item))
                        yield return result;
                    break;
                case ItemTypes.ListOfTypeReference:
                    foreach (TResult result in OnFind((ListOfTypeRef)item))
                        yield return result;
                    break;
                case ItemTypes.TypeReference:
                    foreach (TResult result in OnFind((TypeRef)item))
                        yield return result;
                    break;
                case ItemTypes.ComplexType:
                    foreach (TResult result in OnFind((ComplexType)item))
                        yield return result;
                    break;
                case ItemTypes.Method:
                    foreach (TResult result in OnFind((Method)item))
                        yield return result;
                    break;
                case ItemTypes.Parameter:
                    foreach (TResult result in OnFind((Parameter)item))
                        yield return result;
                    break;
                case ItemTypes.Property:
                    foreach (TResult result in OnFind((Property)item))
                        yield return result;
                    break;
                case ItemTypes.FileReference:
                    foreach (TResult result in OnFind((FileItemRef)item))
                        yield return result;
                    break;
                case ItemTypes.Variable:
                    foreach (TResult result in OnFind((Variable)item))
                        yield return result;
                    break;
                case ItemTypes.VariableReference:
                    foreach (TResult result in OnFind((VariableRef)item))
                        yield return result;
                    break;
                case ItemTypes.ModelReference:
                    foreach (TResult result in OnFind((ModelReference)item))
                        yield return result;
                    break;
                // Any other item type ends the walk here, though the check above may already have
                // yielded the item.
                default:
                    break;

            }
        }
    }
}
