/*
 * Generates the XML Schema for one SmartObject method call made from an InfoPath form.
 * SmartObjectInput holds a Locals element and an InputProperties element, and SmartObjectReturn
 * holds ReturnProperties, which repeats without limit for list methods. Locals and the property
 * containers refer by name to global element declarations that are appended afterwards: six local
 * parameter elements, plus one nillable element per non-file SmartObject property. File and image
 * properties are instead declared inline as name/content groups.
 * CreateExecuteSOMethodIOParamsSchemaFile runs the whole build, resetting the schema and the
 * duplicate list on each call. It must not run after Dispose, which nulls the fields it reads.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;

namespace SourceCode.Workflow.Design.InfoPath
{
    /// <summary>
    /// Builds the Schema necessary for creating InfoPath and validating mappings against.
    /// </summary>
    public class SmartObjectMethodSchema : IDisposable
    {
        private InfoPathSOMethod _method = null;
        private PropertyReferenceCollection _soMethodInputProps = null;
        private PropertyReferenceCollection _soMethodReturnProps = null;
        private SmartPropertyCollection _soProperties = null;
        private FormTemplate.Solution _xsn = null;
        private FormTemplateObject _ftObj = null;
        private bool _isDisposed = false;

        /// <summary>
        /// Names of global property elements already written in the current build, so a property
        /// that appears in both the full property list and the input list is declared only once.
        /// </summary>
        private List<string> refElementsAdded = new List<string>();
        private XmlSchema _schema = new XmlSchema();

        #region Constructor

        /// <summary>
        /// Constructor class for all schema creation necessary for generating InfoPath and validating SmartObject mapping.
        /// </summary>
        /// <param name="xsn">File containing solution data and environment.</param>
        /// <param name="ftObj">MIFParam and wizard selections.</param>
        /// <param name="method">InfoPath schema method being built</param>
        /// <param name="soMethodInputProps">SmartObject method input properties</param>
        /// <param name="soMethodReturnProps">SmartObject method return properties</param>
        /// <param name="soProperties">All SmartObject properties</param>
        public SmartObjectMethodSchema(FormTemplate.Solution xsn, FormTemplateObject ftObj, InfoPathSOMethod method, PropertyReferenceCollection soMethodInputProps, PropertyReferenceCollection soMethodReturnProps, SmartPropertyCollection soProperties)
        {
            _xsn = xsn;
            _ftObj = ftObj;
            _method = method;
            _soMethodInputProps = soMethodInputProps;
            _soMethodReturnProps = soMethodReturnProps;
            _soProperties = soProperties;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Function that returns the parameter schema used in the creation of the Enter Data Action rule
        /// </summary>
        /// <returns>The parameter schema.</returns>
        public XmlSchema CreateExecuteSOMethodIOParamsSchemaFile()
        {
            // A fresh schema and a cleared name list let the same instance be built again without
            // carrying over items from an earlier call.
            _schema = new XmlSchema();

            refElementsAdded.Clear();

            addNamespaces();

            // The container elements go in first and the global declarations they refer to follow;
            // refs resolve by name, so this order only fixes where items appear in the output.
            _schema.Items.Add(getSmartObjectInput());
            _schema.Items.Add(getSmartObjectReturn());
            _schema.Items.Add(getLocals());
            _schema.Items.Add(getInputProperties());
            _schema.Items.Add(getReturnProperties());

            addLocalParameters();

            addSmartObjectProperties();

            return _schema;
        }

        #endregion Public Methods

        #region Private Methods

        private void addSmartObjectProperties()
        {
            // Every property of the SmartObject is declared first, then the method's input
            // properties, which the duplicate check in addRefElementForItem skips when the name
            // was already declared.
            foreach (SmartProperty item in _soProperties)
            {
                addRefElementForItem(item);
            }

            foreach (SmartProperty item in _soMethodInputProps)
            {
                addRefElementForItem(item);
            }
        }

        /// <summary>
        /// Adds the local parameter elements to the schema.
        /// </summary>
        private void addLocalParameters()
        {
            // Each row holds name, XSD type and value, and only the first two columns shape the
            // schema; the six rows yield global elements such as _soServer of xs:string and
            // _soIsListMethod of xs:boolean.
            string[,] localParams = GetSOLocalParameters(_method);
            for (int i = 0; i < localParams.GetLength(0); i++)
            {
                XmlSchemaElement field = new XmlSchemaElement();
                field.Name = localParams[i, 0];
                field.SchemaTypeName = new XmlQualifiedName(localParams[i, 1], FormTemplate.Utilities.XsdNamespace.Namespace);
                _schema.Items.Add(field);
            }
        }

        #region Top Level XSD Parameters

        private XmlSchemaElement getLocals()
        {
            XmlSchemaComplexType schemaComplexType = new XmlSchemaComplexType();
            XmlSchemaAll elementAll = new XmlSchemaAll();

            XmlSchemaElement parent = new XmlSchemaElement();
            parent.Name = "Locals";
            parent.SchemaType = schemaComplexType;
            schemaComplexType.Particle = elementAll;

            // These are the same six names addLocalParameters declares, referenced unqualified and
            // optional inside xs:all, so the Locals children may come in any order and each at
            // most once.
            string[,] localParams = GetSOLocalParameters(_method);
            for (int i = 0; i < localParams.GetLength(0); i++)
            {
                XmlSchemaElement field = new XmlSchemaElement();
                field.RefName = new XmlQualifiedName(localParams[i, 0]);
                field.MinOccurs = 0;
                field.MaxOccurs = 1;
                elementAll.Items.Add(field);
            }
            return parent;
        }

        private static XmlSchemaElement getInputPropertiesRef()
        {
            XmlSchemaElement parent = new XmlSchemaElement();
            parent.RefName = new XmlQualifiedName("InputProperties");
            parent.MinOccurs = 1;
            parent.MaxOccurs = 1;
            return parent;
        }

        private static XmlSchemaElement getLocalsReference()
        {
            XmlSchemaElement parent = new XmlSchemaElement();
            parent.RefName = new XmlQualifiedName("Locals");
            parent.MinOccurs = 1;
            parent.MaxOccurs = 1;
            return parent;
        }

        private XmlSchemaElement getInputProperties()
        {
            XmlSchemaComplexType schemaComplexType = new XmlSchemaComplexType();
            XmlSchemaAll elementAll = new XmlSchemaAll();

            XmlSchemaElement parent = new XmlSchemaElement();
            parent.Name = "InputProperties";
            parent.SchemaType = schemaComplexType;
            schemaComplexType.Particle = elementAll;

            foreach (SmartProperty soInputProp in _soMethodInputProps)
            {
                // File and image values are built inline as an optional group with a required
                // single name string and an optional, repeatable base64Binary content, instead of
                // a ref to a global element.
                if (soInputProp.Type == PropertyType.File || soInputProp.Type == PropertyType.Image)
                {
                    // AddGroup attaches only to schema or element parents, so with this
                    // XmlSchemaAll parent the explicit Items.Add below is what places the group.
                    XmlSchemaObject field = SchemaHelper.AddGroup(elementAll, soInputProp.Name, /*repeating*/false, /*required*/false, /*isRootElement*/false);
                    SchemaHelper.AddElementField(field, "name", "string", Repeating.No, Required.Yes, string.Empty);
                    SchemaHelper.AddElementField(field, "content", "base64Binary", Repeating.Yes, Required.No, string.Empty);
                    elementAll.Items.Add(field);
                }
                else
                {
                    // Other properties refer to the global element of the same name that
                    // addRefElementForItem declares, optional and at most once.
                    XmlSchemaElement field = new XmlSchemaElement();
                    field.RefName = new XmlQualifiedName(soInputProp.Name.ToString());
                    field.MinOccurs = 0;
                    field.MaxOccurs = 1;
                    elementAll.Items.Add(field);
                }
            }

            return parent;
        }

        private XmlSchemaElement getReturnProperties()
        {
            XmlSchemaComplexType schemaComplexType = new XmlSchemaComplexType();
            XmlSchemaAll elementAll = new XmlSchemaAll();

            XmlSchemaElement parent = new XmlSchemaElement();
            parent.Name = "ReturnProperties";
            parent.SchemaType = schemaComplexType;
            schemaComplexType.Particle = elementAll;

            foreach (SmartProperty soReturnProp in _soMethodReturnProps)
            {
                if (soReturnProp.Type == PropertyType.File || soReturnProp.Type == PropertyType.Image)
                {
                    XmlSchemaObject field = SchemaHelper.AddGroup(elementAll, soReturnProp.Name, /*repeating*/false, /*required*/false, /*isRootElement*/false);
                    SchemaHelper.AddElementField(field, "name", "string", Repeating.No, Required.Yes, string.Empty);
                    // Unlike the input side, the returned file content is required and occurs
                    // exactly once.
                    SchemaHelper.AddElementField(field, "content", "base64Binary", Repeating.No, Required.Yes, string.Empty);
                    elementAll.Items.Add(field);
                }
                else
                {
                    XmlSchemaElement field = new XmlSchemaElement();
                    field.RefName = new XmlQualifiedName(soReturnProp.Name.ToString());
                    field.MinOccurs = 0;
                    field.MaxOccurs = 1;
                    elementAll.Items.Add(field);
                }
            }

            return parent;
        }

        private void addNamespaces()
        {
            // Registers prefixes for the form's editable namespace, the dfs namespace, the service
            // namespace, the SOAP envelope and xsi; these only declare prefixes in the output and
            // add no schema items.
            _schema.Namespaces.Add(_xsn.MainDataSource.EditableNamespace.Name, _xsn.MainDataSource.EditableNamespace.Namespace);
            _schema.Namespaces.Add(FormTemplate.Utilities.DfsNamespace.Name, FormTemplate.Utilities.DfsNamespace.Namespace);
            _schema.Namespaces.Add(_ftObj.Service.Namespace.Name, _ftObj.Service.Namespace.Namespace);
            _schema.Namespaces.Add(FormTemplate.Utilities.SoapEnvelopeNamespace.Name, FormTemplate.Utilities.SoapEnvelopeNamespace.Namespace);
            _schema.Namespaces.Add(FormTemplate.Utilities.XsiNamespace.Name, FormTemplate.Utilities.XsiNamespace.Namespace);
        }

        private XmlSchemaElement getSmartObjectInput()
        {
            XmlSchemaComplexType schemaComplexType = new XmlSchemaComplexType();
            XmlSchemaSequence elementSequence = new XmlSchemaSequence();
            XmlSchemaElement parent = new XmlSchemaElement();
            parent.Name = "SmartObjectInput";
            parent.SchemaType = schemaComplexType;
            schemaComplexType.Particle = elementSequence;

            // SmartObjectInput is a sequence, so Locals must precede InputProperties, each exactly
            // once.
            elementSequence.Items.Add(getLocalsReference());
            XmlSchemaElement iReference = getInputPropertiesRef();
            elementSequence.Items.Add(iReference);

            return parent;
        }

        private XmlSchemaElement getSmartObjectReturn()
        {
            XmlSchemaElement parent = new XmlSchemaElement();
            XmlSchemaComplexType schemaComplexType = new XmlSchemaComplexType();
            XmlSchemaSequence elementSequence = new XmlSchemaSequence();
            parent.Name = "SmartObjectReturn";
            parent.SchemaType = schemaComplexType;
            schemaComplexType.Particle = elementSequence;

            XmlSchemaElement reference = new XmlSchemaElement();
            reference.RefName = new XmlQualifiedName("ReturnProperties");
            reference.MinOccurs = 1;
            // For a list method ReturnProperties may repeat without limit; otherwise it must occur
            // exactly once.
            if (_method.IsListMethod)
            {
                reference.MaxOccursString = "unbounded";
            }
            else
            {
                reference.MaxOccurs = 1;
            }
            elementSequence.Items.Add(reference);


            return parent;
        }

        #endregion Top Level XSD Parameters

        #region Element Mapping

        /// <summary>
        /// Add just object elements to be referenced
        /// </summary>
        private void addRefElementForItem(SmartProperty item)
        {
            XmlSchemaElement field = new XmlSchemaElement();
            field.Name = item.Name.ToString();

            // The name check runs before any type mapping; file and image names are never
            // recorded, so they pass this check every time and are dropped again below.
            if (refElementsAdded.Contains(field.Name)) return;

            string xmlType = "string";
            xmlType = getSchemaTypeFromPropertyType(item);
            // The "File" marker from getSchemaTypeFromPropertyType means no global element,
            // because file and image properties are declared inline as groups. Other properties
            // become nillable elements; for example, a DateTime property Created gives element
            // Created of type xs:dateTime with nillable true.
            if (xmlType != "File")
            {
                field.IsNillable = true;
                field.SchemaTypeName = new XmlQualifiedName(xmlType, FormTemplate.Utilities.XsdNamespace.Namespace);
                _schema.Items.Add(field);
                refElementsAdded.Add(field.Name);
            }
        }

        private static string getSchemaTypeFromPropertyType(SmartProperty item)
        {
            string xmlType = "";

            // Maps SmartObject property types to local XSD type names. File and Image map to the
            // non-XSD marker "File", Number and Autonumber share integer, and Text plus every
            // unlisted type fall back to string.
            switch (item.Type)
            {
                case PropertyType.File:
                    xmlType = "File";
                    break;

                case PropertyType.Image:
                    xmlType = "File";
                    break;

                case PropertyType.YesNo:
                    xmlType = "boolean";
                    break;

                case PropertyType.DateTime:
                    xmlType = "dateTime";
                    break;

                case PropertyType.Decimal:
                    xmlType = "decimal";
                    break;

                case PropertyType.Number:
                case PropertyType.Autonumber:
                    xmlType = "integer";
                    break;

                case PropertyType.Text:
                default:
                    xmlType = "string";
                    break;
            }

            return xmlType;
        }

        private string[,] GetSOLocalParameters(InfoPathSOMethod method)
        {
            // Six rows of name, XSD type and current value taken from the method. Both getLocals
            // and addLocalParameters call this, which keeps the two in step, so the method's
            // properties are read twice per build.
            string[,] localParams = new string[6, 3];
            localParams[0, 0] = "_soServer"; localParams[0, 1] = "string"; localParams[0, 2] = method.GetSmartObjectServerConnectionString();
            localParams[1, 0] = "_soPort"; localParams[1, 1] = "string"; localParams[1, 2] = method.Port.ToString();
            localParams[2, 0] = "_soGuid"; localParams[2, 1] = "string"; localParams[2, 2] = method.Guid;
            localParams[3, 0] = "_soName"; localParams[3, 1] = "string"; localParams[3, 2] = method.Name;
            localParams[4, 0] = "_soMethodName"; localParams[4, 1] = "string"; localParams[4, 2] = method.MethodName;
            localParams[5, 0] = "_soIsListMethod"; localParams[5, 1] = "boolean"; localParams[5, 2] = method.IsListMethod.ToString();
            return localParams;
        }

        #endregion Element Mapping

        #endregion Private Methods

        /// <summary>
        /// Finalizer of the SmartObjectMethodSchema class.
        /// </summary>
        ~SmartObjectMethodSchema()
        {
            // The finalizer and Dispose share the same field clearing; only Dispose guards against
            // a second run and suppresses finalization.
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes the SmartObjectMethodSchema class.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes of the class.
        /// </summary>
        /// <param name="disposing">True if called from Dispose, false if called from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only drops references and releases no unmanaged resources, so disposing and
            // finalizing do the same work.
            _ftObj = null;
            _method = null;
            _schema = null;
            _soMethodInputProps = null;
            _soMethodReturnProps = null;
            _soProperties = null;
            _xsn = null;
            refElementsAdded = null;
        }

        /// <summary>
        /// Gets the value indicating the class has been disposed of.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
    }
}
