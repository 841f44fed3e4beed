/*
 * Holds a set of typed caches for forms authoring and management data, exported through MEF as one
 * shared IFormsSessionCache. Each cache property creates its cache on first read and returns that
 * same instance afterwards, so every consumer that imports this part works with one set of caches.
 * Dispose releases each cache that was created, clears the fields and sets a flag. After that,
 * every property read throws ObjectDisposedException. The lookup cache is the only one that gets
 * an entry written when it is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Logging;

namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// CreationPolicy.Shared makes the MEF container hand the same instance to every importer of
    /// IFormsSessionCache, so entries written by one consumer are visible to the others.
    /// </summary>
    [Export(typeof(IFormsSessionCache))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FormsSessionCache : IFormsSessionCache, IDisposable
    {
        #region Fields

        /// <summary>
        /// Each backing field stays null until its property is first read; Dispose checks these for
        /// null so caches that were never touched are skipped.
        /// </summary>
        private ICache<Form> _authoringForm;

        private ICache<View> _authoringView;

        private ICache<IEnumerable<PropertyRef>> _smartObjectPropertiesRef;

        private ICache<FormInfo> _managementFormInfo;

        private ICache<ViewInfo> _managementViewInfo;

        private ICache<Image> _image;

        private ICache<ControlTypeExplorer> _controlTypeExplorer;

        private ICache<System.Tuple<Guid, FormsArtifactType>> _subItemLookup;

        #endregion

        #region CTor

        /// <summary>
        /// Nothing is allocated here; every cache is created lazily by its property getter.
        /// </summary>
        public FormsSessionCache()
        {
        }

        #endregion

        #region Public Properties

        public ICache<Form> AuthoringForm
        {
            get
            {
                // The disposed check comes before creation so a read after Dispose cannot build a
                // new cache that would never be released, since a second Dispose call does
                // nothing.
                if (disposed)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                // The first read constructs the cache, passing the property name as its argument;
                // later reads return the same object.
                if (_authoringForm == null)
                {
                    _authoringForm = new Cache<Form>("AuthoringForm");
                }
                return _authoringForm;
            }
        }

        /// <summary>
        /// Same pattern as AuthoringForm: throw if disposed, create once, then reuse.
        /// </summary>
        public ICache<View> AuthoringView
        {
            get
            {
                if (disposed)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                if (_authoringView == null)
                {
                    _authoringView = new Cache<View>("AuthoringView");
                }
                return _authoringView;
            }
        }

        public ICache<IEnumerable<PropertyRef>> SmartObjectPropertiesRef
        {
            get
            {
                if (disposed)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                if (_smartObjectPropertiesRef == null)
                {
                    _smartObjectPropertiesRef = new Cache<IEnumerable<PropertyRef>>("SmartObjectPropertiesRef");
                }
                return _smartObjectPropertiesRef;
            }
        }

        public ICache<FormInfo> ManagementFormInfo
        {
            get
            {
                if (disposed)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                if (_managementFormInfo == null)
                {
                    _managementFormInfo = new Cache<FormInfo>("ManagementFormInfo");
                }
                return _managementFormInfo;
            }
        }

        public ICache<ViewInfo> ManagementViewInfo
        {
            get
            {
                if (disposed)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                if (_managementViewInfo == null)
                {
                    _managementViewInfo = new Cache<ViewInfo>("ManagementViewInfo");
                }
                return _managementViewInfo;
            }
        }

        public ICache<Image> Image
        {
            get
            {
                if (disposed)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                if (_image == null)
                {
                    _image = new Cache<Image>("Image");
                }
                return _image;
            }
        }

        public ICache<ControlTypeExplorer> ControlTypeExplorer
        {
            get
            {
                if (disposed)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                if (_controlTypeExplorer == null)
                {
                    _controlTypeExplorer = new Cache<ControlTypeExplorer>("ControlTypeExplorer");
                }
                return _controlTypeExplorer;
            }
        }

        /// <summary>
        /// Follows the same throw-create-reuse pattern, with one extra step when the cache is first
        /// created.
        /// </summary>
        public ICache<System.Tuple<Guid, FormsArtifactType>> SubItemLookup
        {
            get
            {
                if (disposed)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                if (_subItemLookup == null)
                {
                    _subItemLookup = new Cache<System.Tuple<Guid, FormsArtifactType>>("SubItemLookup");
                    // The new lookup cache gets one entry keyed by its own name, a tuple of
                    // Guid.Empty and the default FormsArtifactType, so the first reader already
                    // finds that key present; the other getters add nothing on creation.
                    _subItemLookup["SubItemLookup"] = new System.Tuple<Guid, FormsArtifactType>(Guid.Empty, default(FormsArtifactType));
                }
                return _subItemLookup;
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Set only at the end of Dispose(bool); every property getter checks it before touching
        /// its field.
        /// </summary>
        private bool disposed = false;
        //Implement IDisposable.
        protected void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls do nothing, so no cache is disposed twice.
            if (!disposed)
            {
                // Only the disposing path calls Dispose on the caches; with false the fields are
                // still cleared and the flag is set, but the caches themselves are left alone.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (_authoringForm != null)
                    {
                        _authoringForm.Dispose();
                    }
                    if (_authoringView != null)
                    {
                        _authoringView.Dispose();
                    }
                    if (_smartObjectPropertiesRef != null)
                    {
                        _smartObjectPropertiesRef.Dispose();
                    }
                    if (_managementFormInfo != null)
                    {
                        _managementFormInfo.Dispose();
                    }
                    if (_managementViewInfo != null)
                    {
                        _managementViewInfo.Dispose();
                    }
                    if (_image != null)
                    {
                        _image.Dispose();
                    }
                    if (_controlTypeExplorer != null)
                    {
                        _controlTypeExplorer.Dispose();
                    }
                    if (_subItemLookup != null)
                    {
                        _subItemLookup.Dispose();
                    }
                }

                // The fields are cleared whether or not the caches were disposed above, so this
                // object no longer holds any reference to them.
                _authoringForm = null;
                _authoringView = null;
                _smartObjectPropertiesRef = null;
                _managementFormInfo = null;
                _managementViewInfo = null;
                _image = null;
                _controlTypeExplorer = null;
                _subItemLookup = null;

                // Note that this is not thread safe.
                // Another thread could start disposing the object
                // after the managed resources are disposed,
                // but before the disposed flag is set to true.
                // If thread safety is necessary, it must be
                // implemented by the client.

                disposed = true;
            }
        }

        /// <summary>
        /// Public entry point; it passes true so every created cache is disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to call a finalizer for this object once disposal has run.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
