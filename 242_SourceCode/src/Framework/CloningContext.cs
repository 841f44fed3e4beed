using System;
using System.Collections.Generic;

namespace SourceCode.Framework
{
    /// <summary>
    /// Controls the operations that are performed when calling Clone(ie re-ids GUIDs, resolves references, how deep is a clone operation etc.
    /// </summary>
    public class CloningContext : IDisposable
    {
        /// <summary>
        /// Null means no scope is defined, so every object counts as in scope; a non-null list,
        /// even an empty one, restricts cloning to its members and their descendants.
        /// </summary>
        List<PersistableObject> objects;

        #region Constructor

        /// <summary>
        /// .ctor
        /// </summary>
        public CloningContext()
        {
        }
        #endregion

        #region SetClonedInstance

        /// <summary>
        /// Sets the cloned instance.
        /// </summary>
        /// <param name="originalGuid">The original GUID.</param>
        /// <param name="item">The item.</param>
        internal void SetClonedInstance(Guid originalGuid, PersistableObject item)
        {
            // The mapping table is created lazily, so lookups must tolerate a null dictionary
            // until the first clone is recorded.
            if(_cloneGuidMappings == null)
            {
                _cloneGuidMappings = new Dictionary<Guid, PersistableObject>();
            }
            // The indexer overwrites, so recording the same original GUID twice keeps only the
            // latest clone.
            _cloneGuidMappings[originalGuid] = item;
        }
        #endregion

        #region GetClonedInstance
        /// <summary>
        /// Gets the cloned instance.
        /// </summary>
        /// <param name="originalGuid">The original GUID.</param>
        /// <returns></returns>
        internal PersistableObject GetClonedInstance(Guid originalGuid)
        {
            // Out-of-scope GUIDs always yield null even when a mapping was recorded for them.
            if(IsObjectInScope(originalGuid) && _cloneGuidMappings != null && _cloneGuidMappings.ContainsKey(originalGuid))
            {
                return _cloneGuidMappings[originalGuid];
            }
            return null;
        }
        #endregion

        #region SetObjectsInScope

        /// <summary>
        /// Sets the scope of cloning.  If the scope is defined, only objects contained by the objects list will be cloned and references
        /// resolved.  If the scope is undefined(ie nil) then all contained objects and references are resolved.
        /// </summary>
        /// <param name="items">The root set of items that should be cloned and have references resolved.</param>
        public void SetObjectsInScope(ICollection<PersistableObject> items)
        {
            if(items != null)
            {
                // The caller's collection is copied, so later changes to it do not alter the
                // scope.
                objects = new List<PersistableObject>(items);
            }
            else
            {
                // Passing null clears the scope, which makes every object in scope again.
                if(objects != null)
                {
                    objects.Clear();
                }
                objects = null;
            }
        }

        /// <summary>
        /// True if scope has been set for cloning.
        /// </summary>
        public bool IsScopeDefined
        {
            get { return objects != null; }
        }

        /// <summary>
        /// Is object in scope.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        internal bool IsObjectInScope(PersistableObject item)
        {
            // With no scope defined, everything is in scope.
            if(objects == null)
            {
                return true;
            }
            foreach(PersistableObject io in objects)
            {
                if(io.Guid.Equals(item.Guid))
                {
                    return true;
                }
            }
            //climb up the hierarchy to find if any parent objects are in scope
            for(PersistableContainerObject container = item.Container; container != null; container = container.Container)
            {
                foreach(PersistableObject io in objects)
                {
                    if(io.Guid.Equals(container.Guid))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region IsObjectInScope
        /// <summary>
        /// Is object in scope.
        /// </summary>
        /// <param name="itemGuid">The item GUID.</param>
        /// <returns></returns>
        internal bool IsObjectInScope(Guid itemGuid)
        {
            // This overload only matches the scope roots by GUID; unlike the item overload it
            // cannot climb containers, so a child of a root is out of scope here.
            if(objects == null)
            {
                return true;
            }
            foreach(PersistableObject io in objects)
            {
                if(io.Guid.Equals(itemGuid))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region LookupClonedInstance

        /// <summary>
        /// Lookups the cloned instance.
        /// </summary>
        /// <param name="originalGuid">The original GUID.</param>
        /// <returns></returns>
        internal PersistableObject LookupClonedInstance(Guid originalGuid)
        {
            if(IsObjectInScope(originalGuid) && _cloneGuidMappings != null && _cloneGuidMappings.ContainsKey(originalGuid))
            {
                return _cloneGuidMappings[originalGuid];
            }
            return null;
        }

        /// <summary>
        /// Lookups the cloned instance.
        /// </summary>
        /// <param name="originalItem">The original item.</param>
        /// <returns></returns>
        internal PersistableObject LookupClonedInstance(PersistableObject originalItem)
        {
            // Because the GUID overload checks only roots, a non-root original returns null here
            // even if its ancestor is in scope.
            if(originalItem != null && IsObjectInScope(originalItem.Guid))
            {
                //no-cached clone, make an initial clone
                if(_cloneGuidMappings != null && _cloneGuidMappings.ContainsKey(originalItem.Guid))
                {
                    return _cloneGuidMappings[originalItem.Guid];
                }
                // No cached clone yet: a fresh clone is made, but it is not recorded in the
                // mapping table by this method.
                return originalItem.Clone<PersistableObject>();
            }
            return null;
        }
        #endregion

        #region _cloneGuidMappings

        /// <summary>
        /// starts recording clone changes
        /// </summary>
        private void StartRecordingCloneChanges()
        {
            if(_cloneGuidMappings == null)
            {
                _cloneGuidMappings = new Dictionary<Guid, PersistableObject>();
            }
        }

        /// <summary>
        /// stops recording clone changes
        /// </summary>
        private void StopRecordingCloneChanges()
        {
            // Clearing before nulling drops the cached original-to-clone links so a reused context
            // starts empty.
            if(_cloneGuidMappings != null)
            {
                _cloneGuidMappings.Clear();
            }
            _cloneGuidMappings = null;
        }

        /// <summary>
        /// clone guid mappings
        /// </summary>
        /// <remarks>
        /// this dictionary caches old mappings to new mappings
        /// </remarks>
        private Dictionary<Guid, PersistableObject> _cloneGuidMappings;
        #endregion

        #region Objects
        /// <summary>
        /// Objects in scope.
        /// </summary>
        public List<PersistableObject> Objects
        {
            get { return objects; }
        }
        #endregion

        #region Dispose pattern

        /// <summary>
        /// dispose pattern.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // The clone mappings are only dropped when a scope list exists; a context without a
            // scope keeps its mapping table after Dispose.
            if(objects != null)
            {
                objects.Clear();
                StopRecordingCloneChanges();
            }
            objects = null;
        }

        /// <summary>
        /// Implements IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
