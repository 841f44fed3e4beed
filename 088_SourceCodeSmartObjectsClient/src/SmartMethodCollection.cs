using System;
using SourceCode.SmartObjects.Client.BaseClasses;
using System.Security.Permissions;

namespace SourceCode.SmartObjects.Client
{///<summary>
    ///The SmartMethodCollection is used to hold a collection of SmartMethod objects.
    ///</summary> 
    ///<seealso cref="SmartMethod">SmartObject.SmartMethod Class</seealso>
    [Serializable()]
    public class SmartMethodCollection : ReadOnlyContainerCollectionBase<SmartObject,SmartMethod>
    {
        #region " Constructors "
        ///<summary>
        ///The constructor for the SmartMethodCollection class.  Requires the parent SmartObject.
        ///</summary> 
        ///<param name="smartObject">The SmartObject that this collection will be a member of. </param>
        public SmartMethodCollection(SmartObject smartObject) : base(smartObject) { }
        #endregion
        #region " Methods "
        /// <summary>
        /// Name match ignores case, as in GetItemIndexByName.
        /// </summary>
        public Boolean Contains(String methodName)
        {
            if (this.GetItemIndexByName(methodName) == -1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Hides the base Add so only this assembly can add methods; callers outside see the
        /// collection as read-only.
        /// </summary>
        new internal int Add(SmartMethod smartMethod)
        {
            return base.Add(smartMethod);
        }

        internal int GetIndexByName(String name)
        {
            return this.GetItemIndexByName(name);
        }

        /// <summary>
        /// Linear scan returning the first method whose name matches ignoring case, or -1 when none
        /// does.
        /// </summary>
        protected override Int32 GetItemIndexByName(String name)
        {
            int index = -1;
            for (int indexIter = 0; indexIter < InnerList.Count; indexIter++)
            {
                if (String.Compare(((SmartMethod)InnerList[indexIter]).Name, name, true) == 0)
                {
                    index = indexIter;
                    break;
                }
            }
            return index;
        }
        #endregion
    }
}
