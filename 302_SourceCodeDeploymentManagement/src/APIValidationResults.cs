/*
 * Holds a session's validation results as a serializable collection. Each Direct method sets
 * _internalCall around one Clear, Add or Remove, so the overridden item hooks run while the flag
 * is true. The finally blocks reset it even if the base call throws.
 */
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.ComponentModel;

namespace SourceCode.Deployment.Management
{
    [Serializable]
    internal class APIValidationResults : ValidationResults
    {
        /// <summary>
        /// NonSerialized, so a deserialized instance starts with the flag false.
        /// </summary>
        [NonSerialized]
        internal bool _internalCall;

        /// <summary>
        /// Serialization constructor, which restores state through the base constructor.
        /// </summary>
        private APIValidationResults(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The session is passed to the base as its IModelContainer.
        /// </summary>
        internal APIValidationResults( Session session ) : base( (IModelContainer)session ) 
        {
        }

        /// <summary>
        /// Like the other overrides, only forwards to the base; Collection's Clear, Add and Remove
        /// reach these hooks.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
        }

        protected override void SetItem(int index, ValidationResult item)
        {
            base.SetItem(index, item);
        }

        protected override void InsertItem(int index, ValidationResult item)
        {
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
        }

        internal void ClearItemsDirect()
        {
            try
            {
                _internalCall = true;
                ((Collection<ValidationResult>)this).Clear();
            }
            finally
            {
                _internalCall = false;
            }
        }

        internal void AddDirect(ValidationResult item)
        {
            try
            {
                // Collection.Add appends by calling InsertItem at index Count, e.g. index 3 in a
                // list of three.
                _internalCall = true;
                ((Collection<ValidationResult>)this).Add(item);
            }
            finally
            {
                _internalCall = false;
            }
        }

        internal void RemoveDirect(ValidationResult item)
        {
            try
            {
                // Collection.Remove finds the item with IndexOf and calls RemoveItem only when it
                // is found; otherwise nothing changes.
                _internalCall = true;
                ((Collection<ValidationResult>)this).Remove(item);
            }
            finally
            {
                _internalCall = false;
            }
        }
    }
}
