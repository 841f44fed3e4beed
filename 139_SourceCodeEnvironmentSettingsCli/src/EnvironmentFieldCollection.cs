namespace SourceCode.EnvironmentSettings.Client
{
    /// <summary>
    /// A collection of EnvironmentFields.
    /// </summary>
    [System.Serializable]
    public class EnvironmentFieldCollection : EnvironmentContainerCollection<EnvironmentContainerObject, EnvironmentField>
    {
        /// <summary>
        /// Creates an instance of an EnvironmentFieldCollection that is a child of an EnvironmentInstance object.
        /// </summary>
        /// <param name="instance">The parent object for the new collection.</param>
        public EnvironmentFieldCollection(EnvironmentInstance instance)
            : base(instance)
        { }

        /// <summary>
        /// Creates an instance of an EnvironmentFieldCollection that is a child of an EnvironmentTemplate object.
        /// </summary>
        /// <param name="template">The parent object for the new collection.</param>
        public EnvironmentFieldCollection(EnvironmentTemplate template)
            : base(template)
        { }

        #region Indexers

        /// <summary>
        /// An indexer identifying an element in the collection by its friendly name.
        /// </summary>
        public override EnvironmentField this[string FieldId]
        {
            get
            {
                return this.GetItemById(FieldId);
            }
            set
            {
                // The setter only looks the field up and discards both the result and the assigned
                // value, so assigning through this indexer leaves the collection unchanged.
                this.GetItemById(FieldId);
            }
        }

        /// <summary>
        /// An indexer identifying an element in the collection, by its ordinal index.
        /// </summary>
        public override EnvironmentField this[int index]
        {
            get
            {
                return base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the EnvironmentTemplate object that is the parent of this instance.
        /// </summary>
        public EnvironmentTemplate FieldCollectionTemplate
        {
            get
            {
                // A template-parented collection returns its parent directly, while an
                // instance-parented one reaches the template through the instance; any other
                // parent yields null.
                if (this.Parent is EnvironmentTemplate)
                    return this.Parent as EnvironmentTemplate;

                if (this.Parent is EnvironmentInstance)
                    return (this.Parent as EnvironmentInstance).EnvironmentTemplate;

                return null;
            }
        }


        /// <summary>
        /// Gets the EnvironmentInstance object that is the parent of this instance.
        /// </summary>
        public EnvironmentInstance FieldCollectionInstance
        {
            get
            {
                if (this.Parent is EnvironmentInstance)
                    return this.Parent as EnvironmentInstance;

                return null;
            }
        }
        #endregion


        /// <summary>
        /// Keeps at most one default per field type: a new non-default field becomes the default
        /// only when no existing field of the same FieldTypeId is already marked default. A field
        /// already marked default is left as is, so this step alone does not clear an existing
        /// default of that type.
        /// </summary>
        void EnforceDefaultField(EnvironmentField newField)
        {
            if (newField.IsDefaultField == true) return;
            bool defaultPresent = false;
            foreach (EnvironmentField eField in this)
            {
                if (eField.FieldTypeId.Equals(newField.FieldTypeId))
                {
                    if (eField.IsDefaultField)
                    {
                        defaultPresent = true;
                        break;
                    }
                }
            }
            // For example, adding the first field of a given type to an empty collection always
            // turns it into the default.
            if (defaultPresent == false)
                newField.IsDefaultField = true;
        }

        #region Public Methods

        /// <summary>
        /// Adds an EnvironmentField object to the collection.
        /// </summary>
        /// <param name="newField">The EnvironmentField object to add.</param>
        /// <returns>An integer indicating the index of the added element.</returns>
        ///<exception cref="System.Exception">Thrown when the NewField being added is a duplicate, or when the parent is neither an EnvironmentTemplate or an EnvironmentInstance.</exception>
        public override int Add(EnvironmentField newField)
        {
            try
            {
                //This is to ensure that you always have a default field. 
                //If not, then the new field is the default.
                EnforceDefaultField(newField);
                EnvironmentTemplate template = null;
                EnvironmentInstance instance = null;

                // The value is built from the field's custom properties before the duplicate
                // check, and template fields then overwrite it with an empty string, so only
                // instance fields keep it.
                newField.Value = newField.CreateValueFromCustomProperties();

                // Names are compared case-insensitively (see GetItemIndexByName), so "Url" and
                // "URL" count as duplicates.
                if (this.GetItemByName(newField.FieldName) != null)
                    throw new System.Exception(SourceCode.EnvironmentSettings.Client.Properties.Resources.errorDuplicateField);

                if (this.Parent is EnvironmentInstance)
                {
                    instance = this.Parent as EnvironmentInstance;
                    template = instance.EnvironmentTemplate;

                    // Permission is checked on the instance, not on its template, before anything
                    // is stamped or sent to the server.
                    if (!instance.IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify))
                        throw new System.Exception(SourceCode.EnvironmentSettings.Client.Properties.Resources.errorNotAuthorised);
                    newField.OwnerFullName = template.EnvironmentSettingsManager.CurrentUserName;
                    newField.CreatedBy = template.EnvironmentSettingsManager.CurrentUserName;
                    newField.CreateTime = System.DateTime.Now;
                    // The server is called before the local list changes, so if AddField throws,
                    // the collection stays as it was.
                    template.EnvironmentSettingsManager.EnvironmentSettingsServer.AddField(template, newField, instance.EnvironmentId);
                }
                else if (this.Parent is EnvironmentTemplate)
                {
                    template = this.Parent as EnvironmentTemplate;
                    newField.Value = string.Empty;

                    if (!template.IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify))
                        throw new System.Exception(SourceCode.EnvironmentSettings.Client.Properties.Resources.errorNotAuthorised);
                    newField.OwnerFullName = template.EnvironmentSettingsManager.CurrentUserName;
                    newField.CreatedBy = template.EnvironmentSettingsManager.CurrentUserName;
                    newField.CreateTime = System.DateTime.Now;
                    // Template-level fields carry an empty environment id, which is how the server
                    // call tells them apart from instance fields.
                    template.EnvironmentSettingsManager.EnvironmentSettingsServer.AddField(template, newField, string.Empty);
                }
                else
                {
                    throw new System.Exception(SourceCode.EnvironmentSettings.Client.Properties.Resources.assertFieldCollection);
                }
                // The internal overload does the actual insert and sets Container; its index is
                // taken before the second Sort, so it may no longer match the field's position
                // once this method returns.
                int i = this.Add(newField, true);
                this.Sort();
                return i;
            }
            catch (System.Exception exp)
            {
                // Rethrowing the caught variable resets the stack trace to this method.
                throw exp;
            }
        }

        /// <summary>
        /// Adds an EnvironmentField object to the collection.
        /// </summary>
        /// <param name="newField">The EnvironmentField object to add.</param>
        /// <param name="isInternal">The internal.</param>
        /// <returns>An integer indicating the index of the added element.</returns>
        internal int Add(EnvironmentField newField, bool isInternal)
        {

            // Only callers that pass true change the list; false returns -1 with no effect.
            if (isInternal)
            {
                newField.Container = this.Parent;
                var i = base.InnerList.Add(newField);
                // Sorting goes through the elements' IComparable, so every element must implement
                // it or Sort throws.
                base.InnerList.Sort();
                return i;
            }

            return -1;
        }

        /// <summary>
        /// Removes a member of the collection from the DB.
        /// </summary>
        /// <param name="field">The EnvironmentField object to delete.</param>
        /// <returns>A Boolean indicating whether the action executed successfully.</returns>
        ///<exception cref="System.Exception">Thrown when the parent is neither an EnvironmentTemplate or an EnvironmentInstance, or when an invalid index is sent in.</exception>
        private bool RemoveField(EnvironmentField field)
        {
            try
            {
                EnvironmentTemplate template = null;
                if (this.Parent is EnvironmentInstance)
                {
                    EnvironmentInstance parentInstance = this.Parent as EnvironmentInstance;
                    template = parentInstance.EnvironmentTemplate;
                    if (!parentInstance.IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify))
                        throw new System.Exception(SourceCode.EnvironmentSettings.Client.Properties.Resources.errorNotAuthorised);
                }
                else if (this.Parent is EnvironmentTemplate)
                {
                    template = this.Parent as EnvironmentTemplate;
                    if (!template.IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify))
                        throw new System.Exception(SourceCode.EnvironmentSettings.Client.Properties.Resources.errorNotAuthorised);
                }
                // The field leaves the local list before the server call and whether the server is
                // online is checked; while offline the removal is local only and is never sent.
                this.Remove(field, true);
                if (template != null)
                {
                    if (template.EnvironmentSettingsManager.EnvironmentSettingsServer.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                        template.EnvironmentSettingsManager.EnvironmentSettingsServer.RemoveField(field);
                }
                else
                {
                    // Reached only when the parent is neither a template nor an instance, after
                    // the field has already been dropped locally.
                    throw new System.Exception(SourceCode.EnvironmentSettings.Client.Properties.Resources.assertFieldCollection);
                }
                this.Sort();
                return true;
            }
            catch (System.Exception exp)
            {
                throw exp;
            }
        }


        /// <summary>
        /// Removes a member of the collection from the DB.
        /// </summary>
        /// <param name="item">The EnvironmentField object to delete.</param>
        public override void Remove(EnvironmentField item)
        {
            try
            {
                this.RemoveField(item);
            }
            catch (System.Exception exp)
            {
                throw exp;
            }
        }


        /// <summary>
        /// Removes the specified field.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="isInternal">The internal.</param>
        internal bool Remove(EnvironmentField field, bool isInternal)
        {
            if (isInternal)
            {
                field.Container = null;
                base.InnerList.Remove(field);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Removes an element of the collection, based on its Ordinal index, from the DB.
        /// </summary>
        /// <param name="index">An integer indicating the Ordinal position of the element to remove.</param>
        ///<exception cref="System.Exception">Thrown when the parent is neither an EnvironmentTemplate or an EnvironmentInstance, or when an invalid index is sent in.</exception>
        public override void RemoveAt(int index)
        {
            try
            {
                // Whether a bad index throws here or returns null depends on the base indexer;
                // only a null element reaches this ArgumentOutOfRangeException.
                if (this[index] == null)
                    throw new System.ArgumentOutOfRangeException("index");

                this.RemoveField(this[index]);
            }
            catch (System.Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Internal call to remove the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="isInternal">The internal.</param>
        internal void RemoveAt(int index, bool isInternal)
        {
            if (isInternal)
            {
                (base.InnerList[index] as EnvironmentObject).Container = null;
                base.InnerList.RemoveAt(index);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the ordinal index of an item in the collection based on its friendly name.
        /// </summary>
        /// <param name="fieldName">A string containing the friendly name of the field.</param>
        /// <returns>An integer indicating the ordinal index of the item.</returns>
        protected override int GetItemIndexByName(string fieldName)
        {
            // The counter is bumped before the match test so it holds the zero-based position of
            // the current element.
            int i = -1;
            foreach (EnvironmentField eField in this)
            {
                i++;
                if (eField.FieldName.Equals(fieldName, System.StringComparison.InvariantCultureIgnoreCase))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Gets an item from a collection based on its friendly Name.
        /// </summary>
        /// <param name="fieldName">A string containing the friendly name of the field.</param>
        /// <returns>The requested EnvironmentField</returns>
        public EnvironmentField GetItemByName(string fieldName)
        {
            int i = this.GetItemIndexByName(fieldName);
            if (i >= 0)
                return base[i];
            return null;
        }

        /// <summary>
        /// Gets an item from a collection based on its unique Identifier.
        /// </summary>
        /// <param name="fieldId">A string containing the unique Identifier of the field.</param>
        /// <returns>The requested EnvironmentField</returns>
        public EnvironmentField GetItemById(string fieldId)
        {
            foreach (EnvironmentField eField in this)
            {
                // Matching is case-insensitive, and a null FieldId on any element visited before a
                // match throws NullReferenceException.
                if (eField.FieldId.Equals(fieldId, System.StringComparison.InvariantCultureIgnoreCase))
                    return eField;
            }
            return null;
        }
        #endregion
    }
}
