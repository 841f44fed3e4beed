/*
 * Records one value referred to from a persistable object, with its kind, the object it came from
 * and, in the four-argument form, the XML node that holds it. Each constructor tries to read the
 * value as a GUID, and Guid stays null when the text does not parse.
 */
using SourceCode.PersistableObjects.Dom;
using System;

namespace SourceCode.Runtime.Services.SmartWizards
{
    public class SmartWizardReferredAssociation
    {
        public string Value { get; set; }

        public Guid? Guid { get; private set; }

        public SmartWizardReferredAssociationNature Nature { get; private set; }

        public PoObject RepresentativeObject { get; private set; }

        public System.Xml.Linq.XObject RepresentativeNode { get; private set; }

        public SmartWizardReferredAssociation() { }

        public SmartWizardReferredAssociation(SmartWizardReferredAssociationNature nature, PoObject representativeObject, string value)
        {
            RepresentativeObject = representativeObject;
            Nature = nature;
            Value = value;

            // Guid is set only in the constructors, so assigning Value later leaves Guid
            // unchanged.
            if (System.Guid.TryParse(value, out System.Guid guid))
                Guid = guid;
        }

        public SmartWizardReferredAssociation(SmartWizardReferredAssociationNature nature, PoObject representativeObject, System.Xml.Linq.XObject representativeNode, string value)
        {
            RepresentativeNode = representativeNode;
            RepresentativeObject = representativeObject;
            Nature = nature;
            Value = value;

            if (System.Guid.TryParse(value, out System.Guid guid))
                Guid = guid;
        }
    }
}
