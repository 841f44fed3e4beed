/*
 * Holds one association definition read from XML attributes and passes it on to the execution
 * layer as a BrokerAssociation. FromCollectionXml walks a node iterator and creates one instance
 * per node, filling each through FromXml, which reads every value from the attribute of the same
 * name on that node. ToBrokerAssociation then copies the values into a new BrokerAssociation. The
 * properties have public setters, so a value changed after FromXml and before ToBrokerAssociation
 * is the one that gets copied.
 */
using System;
using System.Xml.XPath;
using SourceCode.Forms.Runtime.Execution;

namespace SourceCode.Forms.Runtime.Server.Model
{
    class AssociationModel
    {
        /// <summary>
        /// The constructor is internal and does no work. Instances are meant to be filled by
        /// FromXml, as FromCollectionXml does, or through the property setters.
        /// </summary>
        internal AssociationModel()
        {

        }

        /// <summary>
        /// All string fields stay null until FromXml runs. After that they hold the attribute text,
        /// or an empty string when the attribute is absent, because XPathNavigator.GetAttribute
        /// returns an empty string for a missing attribute.
        /// </summary>
        private string _associationMethod;
        public string AssociationMethod
        {
            get => this._associationMethod;
            set => this._associationMethod = value;
        }

        private string _valueProperty;
        public string ValueProperty
        {
            get => this._valueProperty;
            set => this._valueProperty = value;
        }

        private string _displayTemplate;
        public string DisplayTemplate
        {
            get => this._displayTemplate;
            set => this._displayTemplate = value;
        }

        private string _associationSO;
        public string AssociationSO
        {
            get => this._associationSO;
            set => this._associationSO = value;
        }

        private string _associatedJoinProperty;
        public string AssociatedJoinProperty
        {
            get => this._associatedJoinProperty;
            set => this._associatedJoinProperty = value;
        }

        private string _displaySO;
        public string DisplaySO
        {
            get => this._displaySO;
            set => this._displaySO = value;
        }

        private string _displayMethod;
        public string DisplayMethod
        {
            get => this._displayMethod;
            set => this._displayMethod = value;
        }

        private string _displayJoinProperty;
        public string DisplayJoinProperty
        {
            get => this._displayJoinProperty;
            set => this._displayJoinProperty = value;
        }

        /// <summary>
        /// Set only from the IsComposite attribute, so it is false unless that attribute reads
        /// "True" in any letter case.
        /// </summary>
        private bool _isComposite;
        public bool IsComposite
        {
            get => this._isComposite;
            set => this._isComposite = value;
        }

        private string _parentControlID;
        public string ParentControlID
        {
            get => this._parentControlID;
            set => this._parentControlID = value;
        }

        private string _parentJoinProperty;
        public string ParentJoinProperty
        {
            get => this._parentJoinProperty;
            set => this._parentJoinProperty = value;
        }

        private string _childJoinProperty;
        public string ChildJoinProperty
        {
            get => this._childJoinProperty;
            set => this._childJoinProperty = value;
        }

        private string _contextID;
        public string ContextID
        {
            get => this._contextID;
            set => this._contextID = value;
        }

        private string _contextType;
        public string ContextType
        {
            get => this._contextType;
            set => this._contextType = value;
        }

        private string _originalProperty;
        public string OriginalProperty
        {
            get => this._originalProperty;
            set => this._originalProperty = value;
        }

        private string _originalContextID;
        public string OriginalContextID
        {
            get => this._originalContextID;
            set => this._originalContextID = value;
        }

        private string _originalContextType;
        public string OriginalContextType
        {
            get => this._originalContextType;
            set => this._originalContextType = value;
        }

        private string _sourceControlID;
        public string SourceControlID
        {
            get => this._sourceControlID;
            set => this._sourceControlID = value;
        }

        private string _controlID;
        public string ControlID
        {
            get => this._controlID;
            set => this._controlID = value;
        }

        /// <summary>
        /// Overwrites every field from attributes on the current node. Values missing from the node
        /// become empty strings (or false), not the previous values. Attribute lookups use the
        /// empty namespace, so namespaced attributes are not found.
        /// </summary>
        internal void FromXml(XPathNavigator currentNode)
        {
            // Fails fast on a null node instead of letting the first GetAttribute call throw a
            // NullReferenceException.
            if (currentNode == null) throw new ArgumentNullException(nameof(currentNode));

            this._associationMethod = currentNode.GetAttribute("AssociationMethod", string.Empty);
            this._valueProperty = currentNode.GetAttribute("ValueProperty", string.Empty);
            this._displayTemplate = currentNode.GetAttribute("DisplayTemplate", string.Empty);

            this._associationSO = currentNode.GetAttribute("AssociationSO", string.Empty);
            this._associatedJoinProperty = currentNode.GetAttribute("AssociatedJoinProperty", string.Empty);

            this._displaySO = currentNode.GetAttribute("DisplaySO", string.Empty);
            this._displayMethod = currentNode.GetAttribute("DisplayMethod", string.Empty);
            this._displayJoinProperty = currentNode.GetAttribute("DisplayJoinProperty", string.Empty);

            // Matches the attribute against bool.TrueString, ignoring case. "true" and "TRUE" give
            // true, while "1", "yes", an empty string or a missing attribute give false.
            this._isComposite = string.Equals(currentNode.GetAttribute("IsComposite", string.Empty), bool.TrueString, StringComparison.InvariantCultureIgnoreCase);
            this._parentControlID = currentNode.GetAttribute("ParentControlID", string.Empty);
            this._parentJoinProperty = currentNode.GetAttribute("ParentJoinProperty", string.Empty);
            this._childJoinProperty = currentNode.GetAttribute("ChildJoinProperty", string.Empty);

            this._contextID = currentNode.GetAttribute("ContextID", string.Empty);
            this._contextType = currentNode.GetAttribute("ContextType", string.Empty);
            this._originalProperty = currentNode.GetAttribute("OriginalProperty", string.Empty);
            this._originalContextID = currentNode.GetAttribute("OriginalContextID", string.Empty);
            this._originalContextType = currentNode.GetAttribute("OriginalContextType", string.Empty);
            this._sourceControlID = currentNode.GetAttribute("SourceControlID", string.Empty);
            this._controlID = currentNode.GetAttribute("ControlID", string.Empty);
        }

        /// <summary>
        /// Builds one AssociationModel per node, in the iterator's order. An empty iterator yields
        /// an empty list, never null.
        /// </summary>
        internal static System.Collections.Generic.List<AssociationModel> FromCollectionXml(XPathNodeIterator nodeIterator)
        {
            // The list is created before the argument check, but a null iterator still throws
            // before anything is returned.
            var retval = new System.Collections.Generic.List<AssociationModel>();

            if (nodeIterator == null) throw new ArgumentNullException(nameof(nodeIterator));
            // Count does not advance the iterator, so the MoveNext loop below still starts at the
            // first node.
            if (nodeIterator.Count <= 0) return retval;

            while (nodeIterator.MoveNext())
            {
                var association = new AssociationModel();
                // Each node gets a fresh instance, so no values carry over from one node to the
                // next.
                association.FromXml(nodeIterator.Current);

                retval.Add(association);
            }

            return retval;
        }

        /// <summary>
        /// Copies each of the nineteen values one-to-one into a new BrokerAssociation. A property
        /// added to this class must also be added here, or it will not reach the execution layer.
        /// </summary>
        internal BrokerAssociation ToBrokerAssociation()
        {
            return new BrokerAssociation
            {
                ValueProperty = this.ValueProperty,
                DisplayTemplate = this.DisplayTemplate,

                AssociationMethod = this.AssociationMethod,
                AssociationSO = this.AssociationSO,
                AssociatedJoinProperty = this.AssociatedJoinProperty,

                DisplaySO = this.DisplaySO,
                DisplayJoinProperty = this.DisplayJoinProperty,
                DisplayMethod = this.DisplayMethod,

                IsComposite = this.IsComposite,
                ParentControlID = this.ParentControlID,
                ParentJoinProperty = this.ParentJoinProperty,
                ChildJoinProperty = this.ChildJoinProperty,

                ContextID = this.ContextID,
                ContextType = this.ContextType,
                OriginalProperty = this.OriginalProperty,
                OriginalContextID = this.OriginalContextID,
                OriginalContextType = this.OriginalContextType,
                SourceControlID = this.SourceControlID,
                ControlID = this.ControlID
            };
        }
    }
}
