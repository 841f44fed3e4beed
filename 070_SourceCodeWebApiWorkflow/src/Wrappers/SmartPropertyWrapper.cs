/*
 * Puts the SmartObjects client SmartProperty behind ISmartProperty. Metadata getters read through
 * to the wrapped property. Value and ValueBehaviour also write through, so a change made via the
 * wrapper lands on the underlying property and on anything else holding it. Clear, Clone,
 * DeepClone, Dispose and ToXml forward to the same object.
 */
using SourceCode.Web.Api.Workflow.Interfaces;
using System;
using System.Collections.Generic;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class SmartPropertyWrapper : ISmartProperty
    {
        /// <summary>
        /// Public and settable, so a caller can swap the wrapped property; every member below reads
        /// whichever instance is current at the time of the call.
        /// </summary>
        public SourceCode.SmartObjects.Client.SmartProperty SmartProperty { get; set; }

        public SmartPropertyWrapper(SourceCode.SmartObjects.Client.SmartProperty smartProperty)
        {
            SmartProperty = smartProperty;
        }

        public List<string> AssociationsTo => SmartProperty.AssociationsTo;

        public bool IsArray => SmartProperty.IsArray;

        public bool IsSystem => SmartProperty.IsSystem;

        public bool IsUnique => SmartProperty.IsUnique;

        public string JoinedSmartObjectGuid => SmartProperty.JoinedSmartObjectGuid;

        public string JoinedSmartObjectName => SmartProperty.JoinedSmartObjectName;

        public SourceCode.SmartObjects.Client.MetaData Metadata => SmartProperty.Metadata;

        public string Name => SmartProperty.Name;

        public string ResultName => SmartProperty.ResultName;

        public string ServiceObjectName => SmartProperty.ServiceObjectName;

        public SourceCode.SmartObjects.Client.SmartObject SmartObject => SmartProperty.SmartObject;

        public SourceCode.SmartObjects.Client.PropertyType Type => SmartProperty.Type;

        public string Value
        {
            get => SmartProperty.Value;
            // Assigns straight onto the wrapped SmartProperty; the wrapper keeps no copy of its
            // own.
            set => SmartProperty.Value = value;
        }

        public SourceCode.SmartObjects.Client.ValueBehaviour ValueBehaviour
        {
            get => SmartProperty.ValueBehaviour;
            set => SmartProperty.ValueBehaviour = value;
        }

        public void Clear()
        {
            SmartProperty.Clear();
        }

        /// <summary>
        /// Returns the library's SmartProperty rather than a new wrapper, so the clone has to be
        /// wrapped again to be used through ISmartProperty.
        /// </summary>
        public SourceCode.SmartObjects.Client.SmartProperty Clone()
        {
            return SmartProperty.Clone();
        }

        public object DeepClone()
        {
            return SmartProperty.DeepClone();
        }

        /// <summary>
        /// Disposes the wrapped property itself, so this wrapper and any other holder of that
        /// property should not use it afterwards.
        /// </summary>
        public void Dispose()
        {
            SmartProperty.Dispose();
        }

        public string ToXml()
        {
            return SmartProperty.ToXml();
        }
    }
}
