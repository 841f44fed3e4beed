/*
 * Serves SmartForms control types to the runtime service layer: it finds them by wildcard name,
 * builds their complex-type descriptions, returns their stored definitions and deploys new ones.
 * GetItemDefinition writes a control type followed by its file info collection into one archive
 * buffer, and Deploy reads a definition back in that same order, so the two layouts must stay in
 * step. Lookups and deployment go through the shared session data, and the imported factory maps
 * between the stored control type and the model item. Expiring items clears the cached control
 * type explorer, and disposal drops the factory so that methods checking the disposed flag throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Management;
using SourceCode.Text.RegularExpressions;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.ComponentModel.Support;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Serialization;

namespace SourceCode.Runtime.Services.Forms.Services
{
    [RuntimeServiceExport]
    [HandlesType("Control", "urn:SourceCode/SmartForms", HandlesTypeFlags.Add|HandlesTypeFlags.Delete|HandlesTypeFlags.Deploy|HandlesTypeFlags.Update)]
    [HandlesType("urn:SourceCode/SmartForms/Control")]
    public class ControlService : BaseService, IDisposable, ISupportProductPlatform
    {
        #region Fields

        /// <summary>
        /// Filled by MEF composition through the Import attribute; it builds type results and
        /// applies deployed changes, and is set to null on disposal.
        /// </summary>
        [Import(typeof (IControlTypeInfoFactory))] 
        private IControlTypeInfoFactory _factory;
        /// <summary>
        /// Set by Dispose; the lookup and deploy methods test it first and throw
        /// ObjectDisposedException once it is true.
        /// </summary>
        private bool disposed;
        
        #endregion

        #region Constructors

        public ControlService()
        {
            
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the stored definition of the named control type as a stream, or defers to the
        /// base service when the session data has no such type.
        /// </summary>
        public override System.IO.Stream GetItemDefinition(MemberRefBase memberRef)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);
            if (memberRef == null)
                throw new ArgumentNullException("memberRef");

            var typeRef = (TypeRef)memberRef;
            if (typeRef == null)
                throw new InvalidCastException("memberRef");
            
            // The control type is looked up by the type reference's name alone; its namespace
            // plays no part here.
            var controlType = _formsSessionData.GetControlType(typeRef.Name);

            if (controlType != null)
            {
                // The control type is serialized first and the file infos second, the order Deploy
                // uses when it loads the same archive.
                var arx = FormsManager.CreateAx();
                controlType.Save(arx);
                arx.Update();
                
                var fileInfoCollection = _formsSessionData.GetControlTypeFileInfoCollection(controlType);
                // A missing collection is replaced by an empty one, so the archive still carries a
                // file info section for Deploy to load.
                if (fileInfoCollection == null)
                    fileInfoCollection = new FileInfoCollection();

                fileInfoCollection.Save(arx);

                // Copies the first arx.Position bytes of the archive's buffer into an array sized
                // to match, and that array becomes the returned stream.
                var buffer = new byte[arx.Position];
                Buffer.BlockCopy(arx.Buffer, 0, buffer, 0, arx.Position);
                return buffer.ConvertToStream();
                
            }
            
            return base.GetItemDefinition(memberRef);
        }

        internal override GetItemResult GetComplexType(GetItemOptions options, bool includeReferenceInfo)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            var typeRef = (TypeRef)options.Item;
            if (typeRef == null)
                throw new ObjectNullException("typeRef");
            
            // The base result is built first; the factory then adds the control's details to it
            // through the ref parameter, but only when the name matches a control type.
            var result = base.GetComplexType(options, includeReferenceInfo);

            var controlType = _formsSessionData.GetControlType(typeRef.Name);

            if (controlType != null)
            {
                _factory.Generate(controlType, options, ref result);
            }

            return result;
        }

        /// <summary>
        /// Lazily yields type references for control types whose names match the requested pattern;
        /// as an iterator, its disposed and argument checks run only when enumeration starts.
        /// </summary>
        internal override IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            var itemRef = (TypeRef)options.Item;
            if (itemRef == null)
                throw new ArgumentNullException("itemRef");

            using(Wildcard.OpenContext())
            {
                var itemNamespace = FormalNamespace.Parse(itemRef.Namespace);
                
                // With no base type given, both its namespace and name default to '*', so only the
                // root namespace and the name pattern narrow the search.
                var baseType = itemRef.BaseType ?? new TypeRef("*", "*");
                    
                // The request's root namespace and base type are used as wildcard patterns against
                // the fixed control strings; a base type left at '*' matches both of its fixed
                // strings.
                if (Wildcard.Create(itemNamespace.RootNamespace).IsMatch("urn:SourceCode/SmartForms/Control") && Wildcard.Create(baseType.Namespace).IsMatch("urn:SourceCode/SmartForms") && Wildcard.Create(baseType.Name).IsMatch("Control"))
                {
                    var controlTypes = _formsSessionData.GetControlTypes();
                    var wc = Wildcard.Create(itemRef.Name);
                    
                    if (controlTypes != null)
                    {
                        var result = from c in controlTypes where wc.IsMatch(c.Name) select c;

                        if (result != null)
                            foreach (var item in result)
                                yield return item.GetTypeRef();
                    }
                }
            }
        }

        /// <summary>
        /// The base deploy runs first; the system-deployable flag is then set from the model's
        /// deploy options, and the archived control type and file infos are loaded and passed to
        /// the factory and the session data.
        /// </summary>
        public override void Deploy(IDeploymentContext context)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            base.Deploy(context);
            
            try
            {
                var item = (ComplexType)context.Item;
                if (item != null && item.Definition != null)
                {
                    var deployOptions = item.Model.GetService<IDeployOptions>();
                    // Without deploy options the flag is cleared, so it is set only when
                    // DeployAsSystem is true.
                    if(deployOptions != null && deployOptions.DeployAsSystem)
                    {
                        item.Flags |= ComplexTypeFlags.SystemDeployable;
                    }else
                    {
                        item.Flags &= ~ComplexTypeFlags.SystemDeployable;
                    }

                    using (var stream = item.Definition.OpenRead())
                    {
                        var data = stream.ConvertToByteArray();
                        
                        if (data != null)
                        {
                            // Reads in the order GetItemDefinition writes: control type first,
                            // then the file info collection.
                            var arx = new ArchiveX(data);

                            var controlType = new ControlTypeInfo();
                            controlType.Load(arx);

                            var fileInfoCollection = new FileInfoCollection();
                            fileInfoCollection.Load(arx);

                            if (controlType != null)
                            {
                                _factory.ApplyChanges(item, controlType);
                                _formsSessionData.DeployControlType(controlType, fileInfoCollection);

                                // Success is recorded only after both the factory and the session
                                // deploy complete; a null item, definition or data leaves
                                // context.Result untouched here.
                                context.Result = new DeploymentResult(DeploymentResultStatus.Succeeded);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a wrong item type in the cast above, becomes a Failed
                // result carrying the message instead of being rethrown, and is logged under code
                // 30003.
                context.Result = new DeploymentResult(DeploymentResultStatus.Failed, ex.Message, ex);
                _logger.LogExceptionInfo(30003, ex);
            }
        }

        /// <summary>
        /// Adds to the base comparison: a user without control deployment rights gets a result
        /// carrying an error that names the item by its display name or, if that is empty, by its
        /// name.
        /// </summary>
        internal override void OnCompare(IComparisonContext context)
        {
            base.OnCompare(context);

            if (!_formsSessionData.HasControlDeploymentRights())
            {
                var item = ((ComplexType) context.Item);

                var displayName = item.DisplayName;
                if (string.IsNullOrEmpty(displayName))
                    displayName = context.Item.Name;

                context.Result = new ComparisonResult(((IModelItem)context.Item).Id, new Exception(string.Format(Runtime.Services.Forms.Properties.Resources.UserDoesntHaveDeployControlRights, displayName)));
            }
        }

        public override void ExpireAll()
        {
            base.ExpireAll();
            // After the base expiry, the whole control type explorer cache is cleared.
            _formsSessionCache.ControlTypeExplorer.Clear();
        }

        public override void ExpireItem(ITypedItem item)
        {
            base.ExpireItem(item);
            // Any non-null item clears the entire explorer cache, not only that item's entry.
            if (item != null)
                _formsSessionCache.ControlTypeExplorer.Clear();
        }

        #endregion

        #region IDispose

        /// <summary>
        /// The first call drops the factory and sets the flag; later calls only reach the base
        /// Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _factory = null;
                disposed = true;
            }
            base.Dispose(disposing);
        }

        #endregion



        #region ISupportProductPlatform Members

        /// <summary>
        /// Marks the item as an incompatible customization when the host version reports the Net40
        /// platform; other platforms and a null item leave the result unset.
        /// </summary>
        void ISupportProductPlatform.IsSupported(IProductPlatformContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var item = (ComplexType)context.Item;

            if (item != null)
            {
                using (ProductVersion productVersion = new SourceCode.ComponentModel.Support.ProductVersion(GetHostVersion()))
                {
                    if (productVersion.Platform == SourceCode.ComponentModel.Support.ProductPlatform.Net40)
                    {
                        context.Result = new ProductPlatformResult(item.Id, FormsValidationCodes.IncompatibleCustomization,
                            Runtime.Services.Forms.Properties.Resources.IncompatibleCustomizationMessage,
                            SourceCode.ComponentModel.Support.ProductPlatformResultStatus.Incompatible);
                    }
                }
            }
        }

        #endregion
    }
}
