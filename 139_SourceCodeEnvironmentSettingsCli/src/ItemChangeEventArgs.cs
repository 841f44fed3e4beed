#if NET40
using System;

namespace SourceCode.EnvironmentSettings.Client
{
    public class ItemChangeEventArgs : EventArgs
    {
        #region "Member Variables"

        private readonly EnvironmentObject _item;
        private readonly EnvironmentContainerObject _container;

        #endregion "Member Variables"

        public ItemChangeEventArgs(EnvironmentObject item, EnvironmentContainerObject container)
        {
            _item = item;
            _container = container;
        }

        public EnvironmentObject Item
        {
            get { return _item; }
        }

        public EnvironmentContainerObject Container
        {
            get { return _container; }
        }
    }
}
#endif
