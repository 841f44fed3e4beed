/*
 * Bundles the inputs for packaging one item: the query context, model properties, item options and
 * package options, all required at construction. It also holds a ComplexType result that the
 * packaging step assigns. Dispose drops the references it holds, except the query context.
 */
namespace SourceCode.Deployment.Runtime
{
    using System;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Services;

    public class PackagingContext : IPackageContext, IDisposable
    {
        private IQueryContext _context;
        private IModelProperties _modelProperties;
        private ComplexType _result;
        private GetItemOptions _options;
        private PackageItemOptions _packageOptions;

        public PackagingContext(IQueryContext context, IModelProperties modelProperties, PackageItemOptions packageOptions, GetItemOptions options)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (modelProperties == null)
            {
                throw new ArgumentNullException("modelProperties");
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            if (packageOptions == null)
            {
                throw new ArgumentNullException("packageOptions");
            }
            // Packaging only accepts a TypeRef in options.Item. Any other item kind throws
            // ArgumentException once the null checks have passed.
            if (!(options.Item is TypeRef))
            {
                throw new ArgumentException("Options.Item must be a Type Reference to support packaging");
            }

            _context = context;
            _modelProperties = modelProperties;
            _options = options;
            _packageOptions = packageOptions;
        }

        public IModelProperties ModelProperties
        {
            get { return _modelProperties; }
        }

        /// <summary>
        /// Starts null and holds whatever the packaging step assigns; Dispose resets it to null.
        /// </summary>
        public ComplexType Result
        {
            get
            {
                return _result;
            }

            set
            {
                _result = value;
            }
        }

        public GetItemOptions Options
        {
            get
            {
                return _options;
            }
        }

        public PackageItemOptions PackageOptions
        {
            get
            {
                return _packageOptions;
            }
        }

        /// <summary>
        /// Query context used to populate the model
        /// </summary>
        public IQueryContext QueryContext
        {
            get { return _context; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted and nothing is disposed here; the fields are only
        /// nulled. _context is left set, so QueryContext still returns it after Dispose while the
        /// other properties return null.
        /// </summary>
        private void Dispose(bool disposing)
        {
            _modelProperties = null;
            _options = null;
            _result = null;
            _packageOptions = null;
        }
    }
}
