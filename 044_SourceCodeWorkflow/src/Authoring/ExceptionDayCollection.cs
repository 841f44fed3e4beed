using System;
using System.Collections;

using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// List of ExceptionDays
    /// </summary>
    [Serializable]
    public sealed class ExceptionDayCollection : PersistableObjectCollectionBase<WorkingHours, ExceptionDay>
    {
        #region Constructors

        /// <summary>
        /// Only WorkingHours creates this collection, so every contained day has that parent.
        /// </summary>
        internal ExceptionDayCollection(WorkingHours parent) : base(parent) { }

        #endregion

        #region Methods

        /// <summary>
        /// Adds an object to the end of the Collection.
        /// </summary>
        /// <param name="item">The object to be added to the end of the Collection.</param>
        /// <returns>The <see cref="System.Int32"/> position into which the new element
        /// was inserted.</returns>
        /// 
        /// <exception cref="NotSupportedException">The underlying <see cref="IList"/>
        /// is read-only.</exception>
        /// <exception cref="ArgumentNullException"><i>item</i> is null.</exception>
        /// <exception cref="SourceCode.Framework.DuplicateNameException">An item with the same name already exists in this list.</exception>
        /// <example>
        ///		<para>The following example shows the declaration of a PersistableObjectCollection.  In
        ///		the example an Account object is created and then added to the PersistableObjectCollection.</para>
        ///		<note type="caution">The following example is shown with the assumption that the
        ///		collection class and the Account class are in the same namespace. In order to use
        ///		OnAdd in a different namespace than your collection, it will have to be overriden as
        ///		Protected instead of Private, and in your collection class, change the keyword private
        ///		to protected</note>
        ///		  <code lang="CS" escaped="true">
        ///			public class AccountCollection : PersistableObjectCollection		
        ///			{
        ///			}      
        ///
        ///			public class Account : PersistableObject	
        ///			{
        ///			}      
        ///			
        ///			//Code to populate collection
        ///			class StartApplication
        ///			{
        ///				[STAThread]
        ///				static void Main(string[] args)
        ///				{
        ///					try
        ///					{
        ///						//create the Account project
        ///						Account myAccount = new Account();
        ///						AccountCollection theAccounts  = new AccountCollection();
        ///
        ///						theAccounts.Add(myAccount);
        ///					}
        ///					catch (Exception e)
        ///					{
        ///						Console.WriteLine("Failed to add account to the persistable account collection.  Error: " + e.ToString());
        ///					}
        ///				}
        ///			}
        ///		  </code>
        /// </example>
        public int Add(ExceptionDay item)
        {
            // The base rejects null items and names that are already used, as listed in the
            // exceptions above.
            return base.Add(item);
        }

        /// <summary>
        /// Override to remove from collection
        /// </summary>
        /// <param name="item">the item to remove.</param>
        public override void Remove(ExceptionDay item)
        {
            base.Remove(item);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Lookup by name is internal and goes through GetItemIndexByName, so it is
        /// case-insensitive.
        /// </summary>
        internal ExceptionDay this[string name]
        {
            get { return base[name]; }
            set { base[name] = value; }
        }

        #endregion Properties

        #region Overrides

        #region CreateNonPublicInstance

        /// <summary>
        /// Internal method used by the deserialization code
        /// to create new instances of persistable objects.
        /// </summary>
        /// <param name="typeName">The typeName to create</param>
        /// <returns>a new instance of a PersistableObject</returns>
        protected override PersistableObject CreateNonPublicInstance(string typeName)
        {
            // The constructor of ExceptionDay sets IsPublicCreatable to false, so deserialization
            // has to create the instance here by type name; any other name falls through to the
            // base.
            if (typeName == nameof(ExceptionDay))
                return new ExceptionDay();

            return base.CreateNonPublicInstance(typeName);
        }

        #endregion CreateNonPublicInstance

        #region GetItemIndexByName

        /// <summary>
        /// Gets the index of an item with the specified name in
        /// the collection.  If it doesn't exist then the value
        /// of -1 is returned.
        /// </summary>
        /// <param name="name">The name of the item to
        /// check to see if it exists.</param>
        /// <returns>
        /// The index of the item with the matching name.  If it
        /// doesn't exist then the value of -1 is returned.
        /// </returns>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                // The comparison ignores case, so "Holiday" and "holiday" count as the same name,
                // and both Add and the indexer treat them as duplicates.
                if (string.Compare(((ExceptionDay)InnerList[i]).Name, name, true) == 0)
                    return i;
            }

            return -1;
        }

        #endregion GetItemIndexByName

        #endregion Overrides
    }
}
