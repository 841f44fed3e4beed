using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Data;
using SourceCode.Framework;
using SourceCode.IO;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Security;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace SourceCode.Runtime.Services.Forms.Services
{
    using SourceCode.Xml;

    /// <summary>
    /// Service for reading and saving Images
    /// </summary>
    [RuntimeServiceExport]
    [HandlesType("Image", "urn:SourceCode/SmartForms", HandlesTypeFlags.DefaultMembers)]
    [HandlesType("urn:SourceCode/SmartForms/Image")]
    public class ImageService : BaseService, ISupportDefinition, ISupportDeployment
    {
        #region Declarations

        [Import(typeof(IImageFactory))]
        private IImageFactory _factory;

        /// <summary>
        /// Flag to detect redundant calls to Dispose method.
        /// </summary>
        private bool disposed;

        #endregion

        #region ctor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageService"/> class.
        /// </summary>
        public ImageService()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the definition of an item using the specified <paramref name="memberRef"/> instance.
        /// </summary>
        /// <param name="memberRef">The <see cref="MemberRefBase"/> instance for accessing the item.</param>
        /// <returns>The <see cref="Stream"/> containing the definition of the item.</returns>
        public override Stream GetItemDefinition(MemberRefBase memberRef)
        {
            if (this.disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (memberRef is null)
                throw new ArgumentNullException(nameof(memberRef));

            // Only type references are supported; a member or other reference is rejected before
            // any cache lookup is attempted.
            if (!(memberRef is TypeRef typeRef))
                throw new InvalidCastException(nameof(memberRef));

            // Session data is read under the cache dispose lock so the image cache cannot be torn
            // down while the lookup runs.
            lock (Cache.DisposeLockObject)
            {
                var img = _formsSessionData.GetImage(typeRef.Name);
                if (img != null)
                    return img.ImageXml.ConvertToStream();
            }

            // When the session holds no image with this name, the definition is served by the base
            // service instead.
            return base.GetItemDefinition(memberRef);
        }

        /// <summary>
        /// Gets a complex type that exists in persisted storage using the specified options and includes optional reference information.
        /// </summary>
        /// <param name="options">The <see cref="GetItemOptions"/> to use when getting the complex type.</param>
        /// <param name="includeReferenceInfo">Flag to determine if reference information should be included.</param>
        /// <returns>A complex type that exists in persisted storage using the specified options and includes optional reference information.</returns>
        internal override GetItemResult GetComplexType(GetItemOptions options, bool includeReferenceInfo)
        {
            if (this.disposed)
                throw new ObjectDisposedException(GetType().FullName);

            var typeRef = (TypeRef)options.Item ?? throw new ObjectNullException("typeRef");
            // The base result is built first and then passed by reference, so the factory only
            // augments what the base service returned.
            var result = base.GetComplexType(options, includeReferenceInfo);

            lock (Cache.DisposeLockObject)
            {
                var img = _formsSessionData.GetImage(typeRef.Name);
                // The factory runs only for names present in session data; otherwise the base
                // result is returned unchanged.
                if (img != null)
                    _factory.Generate(img, options, ref result);
            }

            return result;
        }

        /// <summary>
        /// Finds complex types that exists in persisted storage using the specified options.
        /// </summary>
        /// <param name="options">The options to use when querying persisted storage.</param>
        /// <returns>A complex type that exists in persisted storage using the specified options.</returns>
        internal override IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options)
        {
            if (this.disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!(options.Item is TypeRef itemRef))
                throw new ArgumentNullException(nameof(itemRef));

            // The context is disposed when enumeration ends, so wildcard matching below must stay
            // inside this iterator body.
            using var context = Wildcard.OpenContext(WildcardOptions.CaseInsensitive
                                                   | WildcardOptions.MatchType
                                                   | WildcardOptions.MatchNamespace
                                                   | WildcardOptions.MatchItem);

            var itemNamespace = FormalNamespace.Parse(itemRef.Namespace);
            // A missing base type becomes "*" for both namespace and name, so it matches the Image
            // base type below.
            var itemBase = itemRef.BaseType ?? new TypeRef("*", "*");

            if (Wildcard.Create(itemNamespace.RootNamespace).IsMatch("urn:SourceCode/SmartForms/Image")
             && Wildcard.Create(itemBase.Namespace).IsMatch("urn:SourceCode/SmartForms")
             && Wildcard.Create(itemBase.Name).IsMatch("Image"))
            {
                // Name filtering is left to the session data lookup; the query name is passed as
                // given, wildcards included.
                var imgs = _formsSessionData.GetImages(name: itemRef.Name);
                if (imgs != null)
                {
                    foreach (var img in imgs)
                        yield return img.GetTypeRef();
                }
            }
        }

        /// <inheritdoc/>
        public override void Deploy(IDeploymentContext context)
        {
            if (this.disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // Base deployment runs before the image is saved and outside the try block, so its
            // exceptions propagate instead of becoming a failure result.
            base.Deploy(context);

            try
            {
                if (context.Item is ComplexType type)
                {
                    if (type.Definition != null)
                    {
                        using var stream = type.Definition.OpenRead();
                        var xml = stream.ConvertToString();

                        // An empty definition saves nothing yet still reports success.
                        if (!string.IsNullOrEmpty(xml))
                        {
                            using var img = new Image()
                            {
                                Name = type.Name,
                                ImageXml = xml
                            };

                            if (img != null)
                            {
                                // Changes from the deployed type are applied to the image before
                                // it is persisted.
                                _factory.ApplyChanges(type, img);

                                _formsSessionData.SaveImage(img);
                            }
                        }
                    }
                }

                context.Result = new DeploymentResult(DeploymentResultStatus.Success);
            }
            catch (Exception ex)
            {
                // Any failure is reported through the context result and logged rather than thrown
                // to the caller.
                context.Result = new DeploymentResult(DeploymentResultStatus.Failure, ex.Message, ex);

                _logger.LogExceptionInfo(30003, ex);
            }
        }

        /// <inheritdoc/>
        internal override FileItem GenerateComplexTypeDefinition(ComplexType ct, Stream stream)
        {
            if (this.disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (ct is null)
                throw new ArgumentNullException(nameof(ct));

            if (stream is null)
                throw new ArgumentNullException(nameof(stream));

            // For a type named "Logo" the namespace becomes the type namespace, then "logo", then
            // "FileDefinitions", with the name lower-cased in both places.
            var ns = new FormalNamespace(
                new FormalNamespace(ct.Namespace, ct.Name.ToLower()), "FileDefinitions");

            // The file hash is computed by reading the supplied stream, so the stream's position
            // moves as it is consumed.
            return new FileItem(
                ct.Name.ToLower(), ns.ToString(), SHACalculator.ComputeSHA(stream));
        }

        #endregion

        #region Overrides

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls skip clearing the factory, while the base dispose still runs every
            // time.
            if (!this.disposed)
            {
                _factory = null;

                this.disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc/>
        public override void ExpireAll()
        {
            base.ExpireAll();

            // Both the base caches and the session image cache are cleared so no stale image
            // survives a full expiry.
            _formsSessionCache.Image.Clear();
        }

        /// <inheritdoc/>
        public override void ExpireItem(ITypedItem item)
        {
            base.ExpireItem(item);

            // A null item still reaches the base expiry but is skipped here; the image cache is
            // keyed by item name.
            if (item is object)
                _formsSessionCache.Image.Remove(item.Name);
        }

        #endregion
    }
}
