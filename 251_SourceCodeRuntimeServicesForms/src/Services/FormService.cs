/*
 * Runtime service for SmartForms forms. It supplies the form-specific factory, namespace, item
 * type name and base type to the shared form/view base service. Its cache-expiry overrides first
 * run the base behaviour, then clear form-related session caches: the SmartObject property
 * reference cache, authoring forms and management form info. Those caches are cleared either
 * entirely or for the entries whose name matches an expired item.
 */
namespace SourceCode.Runtime.Services.Forms.Services {
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    using SourceCode.ComponentModel;
    using SourceCode.Framework;
    using SourceCode.Logging;
    using SourceCode.Runtime.Services.Extensibility;

    using _Constants = Constants;
    using _Form = SourceCode.Forms.Authoring.Form;
    using _FormInfo = SourceCode.Forms.Management.FormInfo;

    [RuntimeServiceExport]
    [HandlesType("State", "urn:SourceCode/SmartForms")]
    [HandlesType("Form", "urn:SourceCode/SmartForms", HandlesTypeFlags.MemberAll)]
    [HandlesType("Rule", "urn:SourceCode/SmartForms")]
    [HandlesType("Control", "urn:SourceCode/SmartForms", HandlesTypeFlags.MemberAll)]
    [HandlesType("Action", "urn:SourceCode/SmartForms")]
    [HandlesType("Condition", "urn:SourceCode/SmartForms")]
    [HandlesType("Handler", "urn:SourceCode/SmartForms")]
    [HandlesType("Parameter", "urn:SourceCode/SmartForms")]
    [HandlesType("urn:SourceCode/SmartForms/Form")]
    public class FormService : BaseFormViewService<_Form, _FormInfo, IFormFactory>, IDisposable {
        /// <summary>
        /// Filled by composition import and exposed to the base class through Factory. Dispose sets
        /// it to null.
        /// </summary>
        [Import(typeof(IFormFactory))]
        private IFormFactory _factory;
        private bool disposed;

        internal override IFormFactory Factory {
            get { return _factory; }
        }


        internal override string InstanceNamespace {
            get { return "urn:SourceCode/SmartForms/Form"; }
        }

        internal override string InstanceItemType {
            get { return "Form"; }
        }

        internal override SourceCode.ComponentModel.TypeRef InstanceBaseType {
            get { return _Constants.BaseTypes.FormBaseType; }
        }

        /// <summary>
        /// The base caches are cleared first, then the three form-specific session caches are
        /// emptied completely.
        /// </summary>
        public override void ExpireAll() {
            base.ExpireAll();

            _formsSessionCache.SmartObjectPropertiesRef.Clear();
            _formsSessionCache.AuthoringForm.Clear();
            _formsSessionCache.ManagementFormInfo.Clear();
        }

        /// <summary>
        /// Removes the given item from the cache.
        /// </summary>
        public override void ExpireItem(ITypedItem item) {
            // The base expiry runs even when item is null. The form caches are touched only for a
            // non-null item.
            base.ExpireItem(item);

            if (item != null) {
                // The SmartObject property reference cache is cleared as a whole rather than per
                // item.
                _formsSessionCache.SmartObjectPropertiesRef.Clear();

                // Takes the Guid of the first authoring-form entry whose name matches. If there is
                // none, FirstOrDefault yields Guid.Empty and nothing is removed. Further entries
                // with the same name stay cached.
                Guid authoringFormGuid = _formsSessionCache
                        .AuthoringForm
                        .Where(af => af.Value.Name == item.Name)
                        .Select(af => af.Value.Guid)
                        .FirstOrDefault();

                // The entry is removed by the Guid's default string form.
                if (authoringFormGuid != Guid.Empty) _formsSessionCache.AuthoringForm.Remove(authoringFormGuid.ToString());

                Guid managementFormInfoGuid = _formsSessionCache
                        .ManagementFormInfo
                        .Where(af => af.Value.Name == item.Name)
                        .Select(af => af.Value.Guid)
                        .FirstOrDefault();

                // Same lookup and removal as for authoring forms, applied to the management form
                // info cache.
                if (managementFormInfoGuid != Guid.Empty) _formsSessionCache.ManagementFormInfo.Remove(managementFormInfoGuid.ToString());
            }
        }

        protected override void Dispose(bool disposing) {
            if (!disposed) {
                _factory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
